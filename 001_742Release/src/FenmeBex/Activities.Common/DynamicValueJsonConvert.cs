/*
 * Newtonsoft converter that writes a DynamicValue as its string form and reads it back by parsing
 * the token's text. CanConvert matches DynamicValue exactly, not derived types.
 */
using Microsoft.Activities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Web;

namespace FenmeBex.Activities.Common
{
	public class DynamicValueJsonConvert:JsonConverter
	{
		Type[] _types;
		public DynamicValueJsonConvert()
		{
			_types = new Type[] { typeof(DynamicValue) };
		}
		/// <summary>
		/// Values whose JSON form is not an object are written unchanged. An object-shaped
		/// DynamicValue is replaced by a JSON string of its ToString().
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var obj = JToken.FromObject(value);
			if (obj.Type != JTokenType.Object)
			{
				obj.WriteTo(writer);
			}
			else
			{
				if (value is DynamicValue)
				{
					var str = ((DynamicValue)value).ToString();
					(new JValue(str)).WriteTo(writer);
				}
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A null token value becomes an empty string before DynamicValue.Parse.
			var encode = new HtmlString((reader.Value ?? "").ToString());
			return DynamicValue.Parse(encode.ToHtmlString());
		}

		public override bool CanRead { get { return true; } }
		public override bool CanConvert(Type objectType)
		{
			return _types.Any(t => t == objectType);
		}
	}
}
