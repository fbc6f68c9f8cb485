// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// an item of a mailbox, its properties kept by name (the names the schemas give) as the in-memory Exchange stores them.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Item
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        internal Item(ExchangeService service, string itemClass)
        {
            Service = service;
            Values["ItemClass"] = itemClass;
        }

        public ExchangeService Service { get; private set; }

        public ItemId Id
        {
            get { return Values.ContainsKey("Id") ? new ItemId((string)Values["Id"]) : null; }
        }

        public string Subject { get { return Get<string>("Subject"); } set { Values["Subject"] = value; } }
        public MessageBody Body { get { return Get<MessageBody>("Body") ?? new MessageBody(BodyType.Text, string.Empty); } set { Values["Body"] = value; } }
        public Importance Importance { get { return Values.ContainsKey("Importance") ? Get<Importance>("Importance") : Importance.Normal; } set { Values["Importance"] = value; } }
        public bool IsReminderSet { get { return Get<bool>("IsReminderSet"); } set { Values["IsReminderSet"] = value; } }
        public int ReminderMinutesBeforeStart { get { return Get<int>("ReminderMinutesBeforeStart"); } set { Values["ReminderMinutesBeforeStart"] = value; } }
        public DateTime ReminderDueBy { get { return Get<DateTime>("ReminderDueBy"); } set { Values["ReminderDueBy"] = value; } }
        public StringList Categories { get { return List<StringList>("Categories"); } }

        /// <summary>
        /// Reads the item again from the mailbox (with all its properties).
        /// </summary>
        public void Load(PropertySet propertySet)
        {
            Values = Service.Mailbox.Find(Id.UniqueId);
        }

        public void Save(WellKnownFolderName parentFolderName)
        {
            Values["Id"] = Service.Mailbox.Save(Values, parentFolderName);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Service.Mailbox.Update(Id.UniqueId, Values);
        }

        public void Delete(DeleteMode deleteMode)
        {
            Service.Mailbox.Delete(Id.UniqueId, deleteMode);
        }

        internal object this[string propertyName]
        {
            get { return propertyName == "Id" ? Id.UniqueId : Values.ContainsKey(propertyName) ? Values[propertyName] : null; }
        }

        protected T Get<T>(string name)
        {
            object value;
            return Values.TryGetValue(name, out value) && value != null ? (T)value : default(T);
        }

        protected T List<T>(string name) where T : new()
        {
            if (!Values.ContainsKey(name))
            {
                Values[name] = new T();
            }
            return (T)Values[name];
        }

        /// <summary>
        /// The item of its class (task, appointment) over properties read from the mailbox.
        /// </summary>
        internal static Func<Dictionary<string, object>, Item> Bind(ExchangeService service)
        {
            return values =>
            {
                Item item = (string)values["ItemClass"] == "IPM.Task" ? (Item)new Task(service) : new Appointment(service);
                item.Values = values;
                return item;
            };
        }
    }
}
