// Stand-in for the portal's CysaRio.Helpers library: the extension methods and the street address
// parser that the back end calls.
using System.Text.RegularExpressions;

namespace CysaRio.Helpers.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>Adds the item and returns it, so it can be filled in after the add.</summary>
        public static T FluentAdd<T>(this ICollection<T> collection, T item)
        {
            collection.Add(item);
            return item;
        }

        public static bool In<T>(this T value, params T[] values) => values.Contains(value);
    }

    public static class StringExtensions
    {
        public static string RegexReplace(this string input, string pattern, string replacement) =>
            input == null ? null : Regex.Replace(input, pattern, replacement);
    }
}

namespace CysaRio.Helpers
{
    /// <summary>
    /// Splits one street line into PO box, house number, street name and apartment, e.g.
    /// "12 Main St Apt 4B" gives "12", "Main St" and "4B".
    /// </summary>
    public class AddressParser
    {
        private static readonly Regex PoBox = new(@"^P\.?\s*O\.?\s*BOX\s+(\S+)", RegexOptions.IgnoreCase);
        private static readonly string[] UnitWords = ["APT", "APT.", "UNIT", "STE", "STE.", "SUITE", "#"];

        public string POBox { get; } = string.Empty;
        public string HouseNumber { get; } = string.Empty;
        public string StreetName { get; } = string.Empty;
        public string ApartmentNumber { get; } = string.Empty;

        public AddressParser(string address)
        {
            var text = Regex.Replace(address ?? string.Empty, @"\s+", " ").Trim();
            var box = PoBox.Match(text);
            if (box.Success)
            {
                POBox = box.Groups[1].Value;
                return;
            }

            var tokens = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (tokens.Count > 0 && char.IsDigit(tokens[0][0]))
            {
                HouseNumber = tokens[0];
                tokens.RemoveAt(0);
            }

            int unit = tokens.FindIndex(X => UnitWords.Contains(X.ToUpperInvariant()) || X.StartsWith('#'));
            if (unit >= 0)
            {
                ApartmentNumber = string.Join(' ', tokens.Skip(unit)
                    .Select((X, i) => i == 0 ? (UnitWords.Contains(X.ToUpperInvariant()) ? string.Empty : X.TrimStart('#')) : X)
                    .Where(X => X.Length > 0));
                tokens = tokens.Take(unit).ToList();
            }

            StreetName = string.Join(' ', tokens);
        }
    }
}
