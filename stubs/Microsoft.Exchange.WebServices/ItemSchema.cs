// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the properties of every item.
namespace Microsoft.Exchange.WebServices.Data
{
    public static class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
        public static readonly PropertyDefinition IsReminderSet = new PropertyDefinition("IsReminderSet");
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = new PropertyDefinition("ReminderMinutesBeforeStart");
        public static readonly PropertyDefinition ReminderDueBy = new PropertyDefinition("ReminderDueBy");
    }
}
