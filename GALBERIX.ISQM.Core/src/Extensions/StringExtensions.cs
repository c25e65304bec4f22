using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace GALBERIX.ISQM.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Splits a PascalCase name into words and capitalises the first: "PossibilityOfOccurrenceID" gives
        /// "Possibility Of Occurrence ID", or "Possibility Of Occurrence Id" when acronyms are not retained. Runs
        /// of capitals stay one word and the words keep their capitals, so removing the spaces gives the name
        /// back (the Excel export looks its columns up that way).
        /// </summary>
        public static string ToSentence(this string text, bool retainAcronyms = false)
        {
            if (string.IsNullOrWhiteSpace(text)) return text;
            var words = Regex.Split(text.Trim(), @"\s+|(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])")
                .Where(word => word.Length > 0)
                .Select(word => !retainAcronyms && word.Length > 1 && word.Any(char.IsLetter) && word == word.ToUpperInvariant() ? word[0] + word[1..].ToLowerInvariant() : word)
                .ToList();
            words[0] = char.ToUpperInvariant(words[0][0]) + words[0][1..];
            return string.Join(" ", words);
        }

        /// <summary>
        /// Directory display names read "Last, First"; this gives "First Last". A name without a
        /// comma is returned as it is.
        /// </summary>
        public static string FormatUserDisplayNameToFirstNameLeads(this string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName) || !displayName.Contains(',')) return displayName;
            var names = displayName.Split(',', 2);
            return $"{names[1].Trim()} {names[0].Trim()}";
        }

        /// <summary>
        /// Reads the file at the given path.
        /// </summary>
        public static byte[] ReadFile(this string path) => File.ReadAllBytes(path);

        public static bool CharacterCountIsOver(this string text, int count) => (text?.Length ?? 0) > count;

        /// <summary>
        /// True when every character of the text may stand in an XML document.
        /// </summary>
        public static bool IsValidXmlString(this string text)
        {
            try
            {
                XmlConvert.VerifyXmlChars(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the characters that may not stand in an XML document.
        /// </summary>
        public static string RemoveInvalidXmlChars(this string text)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                    result.Append(text[i]);
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                    result.Append(text[i]).Append(text[++i]);
            }
            return result.ToString();
        }
    }
}
