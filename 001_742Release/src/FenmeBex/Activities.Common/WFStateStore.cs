/*
 * Copies an action's [WFStoreProperty] properties to and from a process-wide table of JSON text
 * per workflow instance. Save serialises the chosen properties into the instance's entry. Restore
 * deserialises the matching entries back onto the action. Both find properties through the same
 * reflection walk, so their keys agree.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Keeps the [WFStoreProperty] values of each workflow instance in the running program, so that values saved by
    /// one action reach the later actions of the same instance.
    /// </summary>
    public class WFStateStore : IWFStateStore
    {
        /// <summary>
        /// Static, so values outlive each action object but last only while the process runs.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, string>> Instances =
            new ConcurrentDictionary<Guid, ConcurrentDictionary<string, string>>();

        private readonly object action;
        private readonly Guid instanceId;

        public WFStateStore(object action, Guid instanceId)
        {
            this.action = action;
            this.instanceId = instanceId;
        }

        public void SaveStorePropertiesFromAction(IEnumerable<string> propertyNames)
        {
            var names = new HashSet<string>(propertyNames ?? Enumerable.Empty<string>());
            var values = Instances.GetOrAdd(instanceId, id => new ConcurrentDictionary<string, string>());
            foreach (var property in GetStoreProperties())
            {
                // A null or empty name list saves every store property; names match the property
                // name, not the store key.
                if (names.Count > 0 && !names.Contains(property.Value.Name)) continue;
                // Overwrites any earlier value; e.g. Count = 3 is stored as the text 3.
                values[property.Key] = JsonConvert.SerializeObject(property.Value.GetValue(action, null));
            }
        }

        public void RestoreStorePropertiesToAction()
        {
            ConcurrentDictionary<string, string> values;
            // With nothing saved for the instance the action is left as it is; properties without
            // a saved value also keep theirs.
            if (!Instances.TryGetValue(instanceId, out values)) return;
            foreach (var property in GetStoreProperties())
            {
                string value;
                if (values.TryGetValue(property.Key, out value))
                    property.Value.SetValue(action, JsonConvert.DeserializeObject(value, property.Value.PropertyType), null);
            }
        }

        /// <summary>
        /// The [WFStoreProperty] properties of the action and its bases, by store key; a derived one hides a base one.
        /// </summary>
        private Dictionary<string, PropertyInfo> GetStoreProperties()
        {
            var result = new Dictionary<string, PropertyInfo>();
            // Walks from the most derived type upward; DeclaredOnly lists each level's own
            // properties, private ones included.
            for (var type = action.GetType(); type != null; type = type.BaseType)
            {
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var attribute = property.GetCustomAttribute<WFStorePropertyAttribute>();
                    // Read-only properties are skipped because Restore must set them.
                    if (attribute == null || !property.CanWrite) continue;
                    var key = attribute.Name ?? property.Name;
                    if (!result.ContainsKey(key)) result.Add(key, property);
                }
            }
            return result;
        }
    }
}
