/*
 * Records which Active Directory forest the other actions target. SetADOptions copies the forest
 * kind and name from its input, packs them into an ADOptions object, persists it with
 * SaveStoreProperties and logs the change. The other actions read a store property of the same
 * type to build their LDAP paths.
 */
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common;

namespace WelteNo
{
    public class ADOptions
    {
        public ForestOptionKind Forest { get; set; }
        public string ForestName { get; set; }
        /// <summary>
        /// Computed on every read from the current Forest and ForestName, so changing either
        /// property changes the result.
        /// </summary>
        public string AuthDomainFqdn => CommonUtils.GetDomainFqdn(Forest, ForestName);
    }

    public class SetADOptionsInput : WFActionInput
    {
        public ForestOptionKind ForestOption { get; set; }
        public string ForestName { get; set; }
    }

    public class SetADOptionsOutput : WFActionOutput
    {
        public SetADOptionsOutput()
            : base()
        {
        }
    }

    [WFAction(ID = "{8BB60628-4D9F-4664-BF4C-1B7C407D9C58}")]
    public class SetADOptions : DirectActionWF<SetADOptionsInput, SetADOptionsOutput>
    {
        public ForestOptionKind Forest { get; set; }
        public string ForestName { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public SetADOptions(SetADOptionsInput input) : base(input)
        {
            this.ForestName = input.ForestName;
            this.Forest = input.ForestOption;
        }

        protected override async Task<SetADOptionsOutput> ActionBody()
        {
            this.ADOptions = new ADOptions
            {
                Forest = Forest,
                ForestName = ForestName,
            };

            // Called after ADOptions is replaced, so the saved state holds the new forest
            // settings.
            SaveStoreProperties();

            WriteToLog("Active Directory options have been changed.");
            return new SetADOptionsOutput { Succeded = true };
        }
    }
}
