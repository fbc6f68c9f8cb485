// Stand-in for Rebex.Net.Pop3ListFields (Rebex is paid and not to be used): what a message listing reads.
namespace Rebex.Net
{
    public enum Pop3ListFields
    {
        SequenceNumber,
        Fast
    }
}
