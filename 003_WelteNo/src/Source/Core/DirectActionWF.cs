using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    public abstract partial class DirectActionWF<T, V> : FenmeBex.Activities.Common.HWE2013.DirectActionWF<T, V>
            where T : WFActionInput, new()
            where V : WFActionOutput, new()
    {
        protected DirectActionWF(T input) : base(input)
        {
        }

        /// <summary>
        /// The workflow's site, with the action's TokenOrLoginPass (or TargetTokenOrLoginPass) input.
        /// </summary>
        protected SharePoint EnsureSharePoint()
        {
            // A null TokenOrLoginPass falls back to TargetTokenOrLoginPass. An empty string does
            // not fall back, since ?? only tests for null.
            return new SharePoint(this, InputText("TokenOrLoginPass") ?? InputText("TargetTokenOrLoginPass"), null);
        }

        /// <summary>
        /// The workflow's site, with the action's SourceTokenOrLoginPass input.
        /// </summary>
        protected SharePoint EnsureSecondarySharePoint()
        {
            return new SharePoint(this, InputText("SourceTokenOrLoginPass"), null);
        }

        /// <summary>
        /// The site at a URL, with the action's TokenOrLoginPass input.
        /// </summary>
        protected Task<SharePoint> CreateSPContext(string url)
        {
            return Task.FromResult(new SharePoint(this, InputText("TokenOrLoginPass"), url));
        }

        /// <summary>
        /// Reads a string property of the concrete action by name, through reflection. Returns null
        /// when the type has no such property or its value is not a string.
        /// </summary>
        private string InputText(string propertyName)
        {
            var property = GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(this) as string;
        }
    }
}
