// Stand-in for Microsoft.Activities.DynamicValue (Workflow Manager client, not served): a workflow dictionary value
// kept as JSON over Newtonsoft's JToken.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Activities
{
    public class DynamicValue
    {
        private readonly JToken token;

        public DynamicValue()
        {
            token = new JObject();
        }

        private DynamicValue(JToken token)
        {
            this.token = token ?? JValue.CreateNull();
        }

        public void Add(string name, DynamicValue value)
        {
            ((JObject)token).Add(name, value == null ? JValue.CreateNull() : value.token.DeepClone());
        }

        public static DynamicValue Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new DynamicValue(JValue.CreateNull());
            return new DynamicValue(JToken.Parse(json));
        }

        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }

        public static implicit operator DynamicValue(string value) { return new DynamicValue(new JValue(value)); }
        public static implicit operator DynamicValue(int value) { return new DynamicValue(new JValue(value)); }
        public static implicit operator DynamicValue(double value) { return new DynamicValue(new JValue(value)); }
        public static implicit operator DynamicValue(bool value) { return new DynamicValue(new JValue(value)); }
        public static implicit operator DynamicValue(DateTime value) { return new DynamicValue(new JValue(value)); }
    }
}
