/*
 * Deserializes small JSON snippets with Newtonsoft.Json and one converter at a time, checking how
 * each converter replaces or reads its target type. Reply gives the converters a property to act
 * on. Its After property follows that token, so reading its value proves the reader moved past the
 * replaced token.
 */
using System.Drawing;
using CysaRio.Ralrolor.Persistence;
using CysaRio.Ralrolor.Provider;
using Diamond.Common.Objects;
using Newtonsoft.Json;

namespace CysaRio.Ralrolor.Tests;

public class JsonConverterTests {

    class Reply {
        /// <summary>
        /// Defaults to Red, so a result of Transparent can only come from the converter.
        /// </summary>
        public Color Color { get; set; } = Color.Red;
        public IDictionary<string, string> Warnings { get; set; }
        public int After { get; set; }
    }

    [Fact]
    public void NoColorConverter_ReadsAnyColorObjectAsTransparent() {
        // Even a fully opaque red colour object is read as Transparent.
        var reply = JsonConvert.DeserializeObject<Reply>("""{"Color": {"Name": "Red", "A": 255}, "After": 5}""", new NoColorConverter())!;

        Assert.Equal(Color.Transparent, reply.Color);
        Assert.Equal(5, reply.After);
    }

    [Fact]
    public void ValidationWarningsAlreadyDisplayedConverter_ReadsArrayAsEmptyDictionary() {
        // The array's entries are discarded, but a dictionary instance is still created rather
        // than null.
        var reply = JsonConvert.DeserializeObject<Reply>("""{"Warnings": [{"Key": "a", "Value": "b"}], "After": 5}""", new ValidationWarningsAlreadyDisplayedConverter())!;

        Assert.NotNull(reply.Warnings);
        Assert.Empty(reply.Warnings);
        Assert.Equal(5, reply.After);
    }

    [Fact]
    public void NewInsDateConverter_PopulatesDateFromObject() {
        var date = JsonConvert.DeserializeObject<InsDateTime>("""{"DateTime": "2024-03-15T10:30:00"}""", new NewInsDateConverter());

        Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0), date.DateTime);
    }
}
