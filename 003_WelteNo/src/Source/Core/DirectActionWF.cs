using FenmeBex.Activities.Common;

namespace WelteNo
{
    public abstract class DirectActionWF<T, V> : FenmeBex.Activities.Common.HWE2013.DirectActionWF<T, V>
            where T : WFActionInput, new()
            where V : WFActionOutput, new()
    {
        protected DirectActionWF(T input) : base(input)
        {
        }
    }
}
