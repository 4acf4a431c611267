/*
 * A Newtonsoft converter that reads any serialized Color as Color.Transparent. Because CanWrite is
 * false, writing stays with default handling.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;

namespace CysaRio.Ralrolor.Persistence
{
    public class NoColorConverter : CustomCreationConverter<Color>
    {
        public override bool CanWrite { get { return false; } }
        public override bool CanRead { get { return true; } }

        public override Color Create(Type objectType)
        {
            return new Color();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the object advances the reader past it. A non-object token makes
            // JObject.Load throw.
            JObject.Load(reader);
            return Color.Transparent;
        }
    }

}
