// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the properties of a calendar item.
namespace Microsoft.Exchange.WebServices.Data
{
    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start");
        public static readonly PropertyDefinition End = new PropertyDefinition("End");
        public static readonly PropertyDefinition TimeZone = new PropertyDefinition("TimeZone");
        public static readonly PropertyDefinition AllowNewTimeProposal = new PropertyDefinition("AllowNewTimeProposal");
    }
}
