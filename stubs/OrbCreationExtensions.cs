// Stand-in for the Orb Creation XML importer and its Hashtable and string extensions
// (OrbCreationExtensions), written from the game's calls. Import reads XML, and the HTML that
// Twine 2 publishes, into Hashtables: the result holds the root element under its tag name; an
// element is a Hashtable of its attributes, its child elements under their tag names (repeated
// tags gathered in an ArrayList) and its own text under its own tag name. Text and attribute
// values keep their entity references as written; XmlDecode decodes them.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace OrbCreationExtensions
{
    public static class SimpleXmlImporter
    {
        public static Hashtable Import(string xml, bool lowerCaseNames)
        {
            Hashtable root = new Hashtable();
            int position = 0;
            ReadContent(xml, ref position, root, null, lowerCaseNames);
            return root;
        }

        // Reads text and elements into the table until the end, or the closing tag of the element
        // named tag; the text goes under tag when the element holds no children, or holds text.
        static void ReadContent(string xml, ref int position, Hashtable table, string tag, bool lowerCaseNames)
        {
            StringBuilder text = new StringBuilder();
            bool hasChildren = false;
            while (position < xml.Length)
            {
                int open = xml.IndexOf('<', position);
                if (open < 0)
                {
                    text.Append(xml, position, xml.Length - position);
                    position = xml.Length;
                    break;
                }
                text.Append(xml, position, open - position);
                position = open;
                if (At(xml, position, "<!--"))
                {
                    position = SkipPast(xml, position, "-->");
                }
                else if (At(xml, position, "<?") || At(xml, position, "<!"))
                {
                    position = SkipPast(xml, position, ">");
                }
                else if (At(xml, position, "</"))
                {
                    position = SkipPast(xml, position, ">");
                    break;
                }
                else
                {
                    string childTag;
                    Hashtable child = ReadElement(xml, ref position, lowerCaseNames, out childTag);
                    Add(table, childTag, child);
                    hasChildren = true;
                }
            }
            if (tag != null && (!hasChildren || text.ToString().Trim().Length > 0)) table[tag] = text.ToString();
        }

        static Hashtable ReadElement(string xml, ref int position, bool lowerCaseNames, out string tag)
        {
            Hashtable element = new Hashtable();
            position++;
            tag = ReadName(xml, ref position, lowerCaseNames);
            while (position < xml.Length)
            {
                SkipSpace(xml, ref position);
                if (At(xml, position, "/>"))
                {
                    position += 2;
                    return element;
                }
                if (xml[position] == '>')
                {
                    position++;
                    break;
                }
                string attribute = ReadName(xml, ref position, lowerCaseNames);
                if (attribute.Length == 0)
                {
                    position++;
                    continue;
                }
                SkipSpace(xml, ref position);
                string value = string.Empty;
                if (position < xml.Length && xml[position] == '=')
                {
                    position++;
                    SkipSpace(xml, ref position);
                    value = ReadValue(xml, ref position);
                }
                element[attribute] = value;
            }

            string lowerTag = tag.ToLowerInvariant();
            if (lowerTag == "script" || lowerTag == "style")
            {
                int end = xml.IndexOf("</" + tag, position, StringComparison.OrdinalIgnoreCase);
                if (end < 0) end = xml.Length;
                element[tag] = xml.Substring(position, end - position);
                position = SkipPast(xml, end, ">");
                return element;
            }
            ReadContent(xml, ref position, element, tag, lowerCaseNames);
            return element;
        }

        static void Add(Hashtable table, string tag, Hashtable child)
        {
            object existing = table[tag];
            ArrayList list = existing as ArrayList;
            if (existing == null)
            {
                table[tag] = child;
            }
            else if (list != null)
            {
                list.Add(child);
            }
            else
            {
                list = new ArrayList();
                list.Add(existing);
                list.Add(child);
                table[tag] = list;
            }
        }

        static string ReadName(string xml, ref int position, bool lowerCaseNames)
        {
            int start = position;
            while (position < xml.Length && !char.IsWhiteSpace(xml[position]) && "/>=".IndexOf(xml[position]) < 0) position++;
            string name = xml.Substring(start, position - start);
            return lowerCaseNames ? name.ToLowerInvariant() : name;
        }

        static string ReadValue(string xml, ref int position)
        {
            if (position >= xml.Length) return string.Empty;
            char quote = xml[position];
            int start;
            if (quote == '"' || quote == '\'')
            {
                start = position + 1;
                int end = xml.IndexOf(quote, start);
                if (end < 0) end = xml.Length;
                position = Math.Min(end + 1, xml.Length);
                return xml.Substring(start, end - start);
            }
            start = position;
            while (position < xml.Length && !char.IsWhiteSpace(xml[position]) && xml[position] != '>') position++;
            return xml.Substring(start, position - start);
        }

        static void SkipSpace(string xml, ref int position)
        {
            while (position < xml.Length && char.IsWhiteSpace(xml[position])) position++;
        }

        static bool At(string xml, int position, string token)
        {
            return string.CompareOrdinal(xml, position, token, 0, token.Length) == 0;
        }

        static int SkipPast(string xml, int position, string token)
        {
            int end = xml.IndexOf(token, position, StringComparison.Ordinal);
            return end < 0 ? xml.Length : end + token.Length;
        }
    }

    public static class HashtableExtensions
    {
        public static object GetValue(this Hashtable table, object key)
        {
            return table[key];
        }

        public static string GetString(this Hashtable table, object key)
        {
            object value = table[key];
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string GetString(this Hashtable table, object key, string defaultValue)
        {
            return table[key] == null ? defaultValue : GetString(table, key);
        }

        public static Hashtable GetHashtable(this Hashtable table, object key)
        {
            return table[key] as Hashtable;
        }

        /// <summary>The list under the key; a single value comes in a list of its own.</summary>
        public static ArrayList GetArrayList(this Hashtable table, object key)
        {
            object value = table[key];
            if (value == null || value is ArrayList) return (ArrayList)value;
            ArrayList list = new ArrayList();
            list.Add(value);
            return list;
        }

        public static bool GetBool(this Hashtable table, object key)
        {
            object value = table[key];
            if (value is bool) return (bool)value;
            string text = value as string;
            if (text != null)
            {
                bool result;
                if (bool.TryParse(text.Trim(), out result)) return result;
                double number;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number != 0;
            }
            return value is IConvertible && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        public static uint GetUInt(this Hashtable table, object key)
        {
            object value = table[key];
            string text = value as string;
            if (text != null)
            {
                uint result;
                text = text.Trim();
                if (uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out result)) return result;
                text = Regex.Replace(text, "^(0x|#)", string.Empty, RegexOptions.IgnoreCase);
                return uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
            if (value is bool) return (bool)value ? 1u : 0u;
            return value is IConvertible ? unchecked((uint)Convert.ToInt64(value, CultureInfo.InvariantCulture)) : 0;
        }
    }

    public static class StringExtensions
    {
        /// <summary>Decodes the entity references of XML text, such as &amp;quot; and &amp;#39;.</summary>
        public static string XmlDecode(this string text)
        {
            return Regex.Replace(text, "&(#x[0-9a-fA-F]+|#[0-9]+|lt|gt|quot|apos|amp);", match =>
            {
                string entity = match.Groups[1].Value;
                switch (entity)
                {
                    case "lt": return "<";
                    case "gt": return ">";
                    case "quot": return "\"";
                    case "apos": return "'";
                    case "amp": return "&";
                }
                int code = entity.StartsWith("#x") ? Convert.ToInt32(entity.Substring(2), 16) : int.Parse(entity.Substring(1), CultureInfo.InvariantCulture);
                return char.ConvertFromUtf32(code);
            });
        }
    }
}
