using FenmeBex.Activities.Common;

namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// A document that cannot be copied or moved, with the reason's code (see <see cref="DocumentValidator"/>).
    /// </summary>
    public class CopyException : HweException
    {
        public CopyException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
