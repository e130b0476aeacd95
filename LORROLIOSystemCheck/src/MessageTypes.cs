/*
 * Message severities are distinct bit flags, so they can be combined with OR. IMessage pairs one
 * severity with its text.
 */
namespace Garranix.Tools
{
    using System;

    [Flags]
    public enum MessageType
    {
        Info = 0x1,
        Warning = 0x2,
        Failure = 0x4
    }

    #region IMessage

    public interface IMessage
    {
        MessageType MessageType
        {
            get;
            set;
        }

        string Message
        {
            get;
            set;
        }
    }

    #endregion
}
