/*
 * Turns an HPContainer into its decrypted form; DirectActionWF supplies none.
 */
using FenmeBex.Activities.DTO;

namespace FenmeBex.Activities.Common.Security
{
    public interface IWFActionDecription
    {
        HPContainer DecryptContainer(HPContainer container);
    }
}
