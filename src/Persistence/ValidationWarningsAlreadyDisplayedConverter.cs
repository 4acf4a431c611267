/*
 * A Newtonsoft converter that reads the stored warnings array, discards it and yields an empty
 * string dictionary. Because CanWrite is false, writing stays with the default serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CysaRio.Ralrolor.Persistence
{
    public class ValidationWarningsAlreadyDisplayedConverter : CustomCreationConverter<IDictionary<string, string>>
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override IDictionary<string, string> Create(Type objectType)
        {
            return new Dictionary<string, string>();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
           // Loading consumes the whole array, so reading resumes at the next token. Input that is
           // not an array makes JArray.Load throw.
           JArray.Load(reader);
            return new Dictionary<string, string>();
        }
    }
}
