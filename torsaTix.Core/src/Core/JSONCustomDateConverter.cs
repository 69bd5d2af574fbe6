/*
 * Newtonsoft.Json converter that writes DateTime values as plain strings in the DateFormat
 * pattern. It only writes: reading through it throws NotSupportedException, so it cannot be used
 * for deserialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace torsaTix.Core
{
    /// <summary>
    /// DateFormat YYYY-MM-DD-HH-mm-ss 
    /// </summary>
    public class JSONCustomDateConverter : Newtonsoft.Json.Converters.DateTimeConverterBase
    {

        /// <summary>
        /// DateFormat YYYY-MM-DD-HH-mm-ss
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd-HH-mm-ss";
        public JSONCustomDateConverter()
        {

        }

        public override bool CanConvert(Type objectType)
        {
            // When the serializer chooses converters through CanConvert, only exact DateTime
            // matches; DateTime? and DateTimeOffset do not.
            return (objectType == typeof(DateTime));
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // HH gives a 24-hour clock, so a time of 14:05:09 ends the string with -14-05-09. The
            // value is boxed, so Convert.ToDateTime unboxes it first.
            writer.WriteValue(Convert.ToDateTime(value).ToString(DateFormat));
            writer.Flush();
        }
    }
}
