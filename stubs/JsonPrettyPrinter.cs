// Stand-in for JsonPrettyPrinterPlus (not served here): indents the JSON text it is given.
// It works on the text, not a parse of it, so BSON's shell-mode JSON (ObjectId("…"), ISODate("…")) passes too.
using System.Text;
using JsonPrettyPrinterPlus.JsonPrettyPrinterInternals;

namespace JsonPrettyPrinterPlus
{
    public class JsonPrettyPrinter
    {
        public JsonPrettyPrinter(JsonPPStrategyContext context) { }

        public string PrettyPrint(string json)
        {
            StringBuilder sb = new StringBuilder();
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    sb.Append(c);
                    if (c == '\\' && i + 1 < json.Length) sb.Append(json[++i]);
                    else if (c == '"') inString = false;
                }
                else if (c == '"') { inString = true; sb.Append(c); }
                else if (c == '{' || c == '[') { depth++; sb.Append(c).Append('\n').Append(' ', 4 * depth); }
                else if (c == '}' || c == ']') { depth--; sb.Append('\n').Append(' ', 4 * depth).Append(c); }
                else if (c == ',') sb.Append(c).Append('\n').Append(' ', 4 * depth);
                else if (c == ':') sb.Append(": ");
                else if (!char.IsWhiteSpace(c)) sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

namespace JsonPrettyPrinterPlus.JsonPrettyPrinterInternals
{
    public class JsonPPStrategyContext { }
}
