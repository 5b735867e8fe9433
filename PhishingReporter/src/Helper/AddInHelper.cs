/*
 * Splits address-header strings into cleaned items. Each element is split on commas. A part that
 * holds both angle brackets yields only the text between them, and any other part is kept whole.
 * Tabs, line breaks, quotes and backslashes become spaces, "%20" becomes a space, and apostrophes
 * and slashes are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhishingReporter.Helper
{
    public class AddInHelper
    {
        public static List<string> GetHeaderElement(string[] elements)
        {
            List<string> header = new List<string>();

            foreach (string text in elements)
            {
                string[] features = text.Split(',');

                foreach (var feature in features)
                {
                    string headerItem = "";

                    if (feature.Contains('<') && (feature.Contains('>')))
                    {
                        bool isInsideBrackets = false;
                        foreach (char c in feature)
                        {
                            if (c == '<')
                            {
                                isInsideBrackets = true;
                                continue;
                            }
                            if (c == '>')
                            {
                                headerItem = StringEscapeControl(headerItem);
                                header.Add(headerItem.Trim());

                                break;
                            }
                            if (isInsideBrackets)
                            {
                                headerItem += c.ToString();
                            }
                        }
                        continue;
                    }
                    else
                    {
                        headerItem = feature;
                        headerItem = StringEscapeControl(headerItem.Trim());
                        header.Add(headerItem);
                    }
                }

            }
            return header;
        }

        public static string StringEscapeControl(string content)
        {
            // "\r\n" is replaced before the single '\r' and '\n', so a CRLF becomes one space
            // rather than two. Apostrophes and "/" are removed outright, not replaced with a space.
            content = content.Replace('\t', ' ').Replace("\r\n", " ").Replace('"', ' ').Replace('\\', ' ').Replace('\r', ' ').Replace('\n', ' ').Replace("'", "").Replace("%20", " ").Replace("/", "");
            return content;
        }
    }
}
