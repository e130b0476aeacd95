/*
 * A single check gives a title, a failure message and a Deny flag, and RunSingleCheck returns a
 * bool.
 */
namespace Garranix.Tools
{
    public interface ICheck
    {
        string FailureMessage
        {
            get;
        }

        bool Deny
        {
            get;
        }

        bool RunSingleCheck();

        string Title { get; }
    }
}
