/*
 * Declares three cases, Never, OneFailed and AllFailed; Never has the underlying value 0.
 */
namespace Garranix.Tools
{
    public enum FailWhen
    {
        Never,
        OneFailed,
        AllFailed
    }
}
