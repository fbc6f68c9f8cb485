// Stand-in for Rebex.Net.Pop3MessageInfo (Rebex is paid and not to be used): a message in a POP3 mailbox.
namespace Rebex.Net
{
    public class Pop3MessageInfo
    {
        internal Pop3MessageInfo(int sequenceNumber, long length)
        {
            SequenceNumber = sequenceNumber;
            Length = length;
        }

        public int SequenceNumber { get; private set; }

        /// <summary>
        /// Bytes; -1 where not read.
        /// </summary>
        public long Length { get; private set; }
    }
}
