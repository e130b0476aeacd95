/*
 * A runnable group of checks that exposes its result, warning state, messages, title and a Windows
 * Forms PictureBox.
 */
namespace Garranix.Tools
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Interface <see cref="ISystemCheck"/>
    /// </summary>
    public interface ISystemCheck
    {
        bool Result { get; }
        IEnumerable<IMessage> Messages { get; set; }
        PictureBox PictureBox { get; set; }
        string Title { get; }

        bool RunChecks();
        bool Warning { get; }
    }
}
