/*
 * Wraps one CheckList as an ISystemCheck. RunChecks evaluates the list through Utils.RunCheck and
 * stores the outcome in Result and Messages, which stay unset until RunChecks is called.
 */
using System.Linq;

namespace Garranix.Tools.Checks
{
using Garranix.Classes;

using Garranix.Tools.Checks;
using System.Windows.Forms;

public class SystemCheck<T> : ISystemCheck where T : ICheck
    {
        private CheckList<T> _checks;


        public bool Result { get; set; }

        public System.Collections.Generic.IEnumerable<IMessage> Messages { get; set; }

        public PictureBox PictureBox { get; set; }

        /// <summary>
        /// Taken from the first check, so an empty list makes this throw.
        /// </summary>
        public string Title { get
        { return _checks.Elements.First().Title; }
        }

        public SystemCheck(CheckList<T> checks)
        {
            _checks = checks;
        }

        public bool RunChecks()
        {
            System.Collections.Generic.List<IMessage> messages;
            Result = Utils.RunCheck(_checks, out messages);
            Messages = messages;
            return Result;
        }

        public bool Warning
        {
            get {
                // A null list reads as not warning-only.
                if (_checks!=null)
                    return _checks.OnlyWarn;
                return false;
                }
        }

    }
}
