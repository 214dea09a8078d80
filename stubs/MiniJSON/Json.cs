// Stand-in for MiniJSON (Calvin Rien's single-file JSON parser for Unity, not served on NuGet): a real JSON reader/writer.
// Deserialize yields Dictionary<string, object>, List<object>, string, long, double, bool or null;
// Serialize writes those (and other IDictionary/IList/numbers/enums/chars) back to JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text; returns null when the text is not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            var parser = new Parser(json);
            try
            {
                object value = parser.ParseValue();
                parser.SkipWhite();
                return parser.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        // Reader ////

        private sealed class Parser
        {
            private readonly string text;
            private int index;

            public Parser(string text)
            {
                this.text = text;
            }

            public bool AtEnd => index >= text.Length;

            public void SkipWhite()
            {
                while (index < text.Length && char.IsWhiteSpace(text[index]))
                {
                    index++;
                }
            }

            public object ParseValue()
            {
                SkipWhite();
                if (AtEnd)
                {
                    throw new FormatException("unexpected end of JSON");
                }

                char c = text[index];
                switch (c)
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': return ParseString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ParseNumber();
                        }

                        throw new FormatException("unexpected character '" + c + "' at " + index);
                }
            }

            private void Expect(string word)
            {
                if (string.CompareOrdinal(text, index, word, 0, word.Length) != 0)
                {
                    throw new FormatException("expected " + word + " at " + index);
                }

                index += word.Length;
            }

            private Dictionary<string, object> ParseObject()
            {
                var result = new Dictionary<string, object>();
                index++; // {
                SkipWhite();
                if (!AtEnd && text[index] == '}')
                {
                    index++;
                    return result;
                }

                while (true)
                {
                    SkipWhite();
                    if (AtEnd || text[index] != '"')
                    {
                        throw new FormatException("expected a key at " + index);
                    }

                    string key = ParseString();
                    SkipWhite();
                    if (AtEnd || text[index] != ':')
                    {
                        throw new FormatException("expected ':' at " + index);
                    }

                    index++;
                    result[key] = ParseValue();
                    SkipWhite();
                    if (AtEnd)
                    {
                        throw new FormatException("unterminated object");
                    }

                    char c = text[index++];
                    if (c == '}')
                    {
                        return result;
                    }

                    if (c != ',')
                    {
                        throw new FormatException("expected ',' or '}' at " + (index - 1));
                    }
                }
            }

            private List<object> ParseArray()
            {
                var result = new List<object>();
                index++; // [
                SkipWhite();
                if (!AtEnd && text[index] == ']')
                {
                    index++;
                    return result;
                }

                while (true)
                {
                    result.Add(ParseValue());
                    SkipWhite();
                    if (AtEnd)
                    {
                        throw new FormatException("unterminated array");
                    }

                    char c = text[index++];
                    if (c == ']')
                    {
                        return result;
                    }

                    if (c != ',')
                    {
                        throw new FormatException("expected ',' or ']' at " + (index - 1));
                    }
                }
            }

            private string ParseString()
            {
                var builder = new StringBuilder();
                index++; // opening quote
                while (true)
                {
                    if (AtEnd)
                    {
                        throw new FormatException("unterminated string");
                    }

                    char c = text[index++];
                    if (c == '"')
                    {
                        return builder.ToString();
                    }

                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }

                    if (AtEnd)
                    {
                        throw new FormatException("unterminated escape");
                    }

                    char e = text[index++];
                    switch (e)
                    {
                        case '"': builder.Append('"'); break;
                        case '\\': builder.Append('\\'); break;
                        case '/': builder.Append('/'); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            if (index + 4 > text.Length)
                            {
                                throw new FormatException("short \\u escape");
                            }

                            builder.Append((char)int.Parse(text.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            index += 4;
                            break;
                        default:
                            throw new FormatException("bad escape \\" + e);
                    }
                }
            }

            private object ParseNumber()
            {
                int start = index;
                bool isFloat = false;
                while (index < text.Length)
                {
                    char c = text[index];
                    if ((c >= '0' && c <= '9') || c == '-' || c == '+')
                    {
                        index++;
                    }
                    else if (c == '.' || c == 'e' || c == 'E')
                    {
                        isFloat = true;
                        index++;
                    }
                    else
                    {
                        break;
                    }
                }

                string number = text.Substring(start, index - start);
                if (!isFloat && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long integer))
                {
                    return integer;
                }

                if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
                {
                    return real;
                }

                throw new FormatException("bad number '" + number + "'");
            }
        }

        // Writer ////

        private static void WriteValue(StringBuilder builder, object value)
        {
            switch (value)
            {
                case null:
                    builder.Append("null");
                    break;
                case string s:
                    WriteString(builder, s);
                    break;
                case bool b:
                    builder.Append(b ? "true" : "false");
                    break;
                case char ch:
                    WriteString(builder, ch.ToString());
                    break;
                case Enum en:
                    builder.Append(Convert.ToInt64(en, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    break;
                case float f:
                    builder.Append(f.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double d:
                    builder.Append(d.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case decimal m:
                    builder.Append(m.ToString(CultureInfo.InvariantCulture));
                    break;
                case sbyte or byte or short or ushort or int or uint or long or ulong:
                    builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                case IDictionary dictionary:
                    builder.Append('{');
                    bool firstEntry = true;
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        if (!firstEntry)
                        {
                            builder.Append(',');
                        }

                        firstEntry = false;
                        WriteString(builder, entry.Key.ToString());
                        builder.Append(':');
                        WriteValue(builder, entry.Value);
                    }

                    builder.Append('}');
                    break;
                case IEnumerable list:
                    builder.Append('[');
                    bool firstItem = true;
                    foreach (object item in list)
                    {
                        if (!firstItem)
                        {
                            builder.Append(',');
                        }

                        firstItem = false;
                        WriteValue(builder, item);
                    }

                    builder.Append(']');
                    break;
                default:
                    WriteString(builder, value.ToString());
                    break;
            }
        }

        private static void WriteString(StringBuilder builder, string s)
        {
            builder.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }

                        break;
                }
            }

            builder.Append('"');
        }
    }
}
