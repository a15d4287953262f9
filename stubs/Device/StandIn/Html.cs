// Part of the stand-in browser: reads the text and the form of a page.
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace StandIn
{
    public static class Html
    {
        public class PageForm
        {
            public string Action { get; set; }
            public string Method { get; set; }
            public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// The page's text as a reader sees it, on one line.
        /// </summary>
        public static string VisibleText(string html)
        {
            var text = Regex.Replace(html ?? "", @"<(script|style|head)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", " ");
            text = Regex.Replace(WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
            return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
        }

        /// <summary>
        /// The first form on the page with its named inputs, or null.
        /// </summary>
        public static PageForm Form(string html)
        {
            var form = Regex.Match(html ?? "", @"<form([^>]*)>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!form.Success)
                return null;
            var result = new PageForm
            {
                Action = Attribute(form.Groups[1].Value, "action") ?? "",
                Method = (Attribute(form.Groups[1].Value, "method") ?? "get").ToLowerInvariant()
            };
            foreach (Match input in Regex.Matches(form.Groups[2].Value, @"<input([^>]*)>", RegexOptions.IgnoreCase))
            {
                var name = Attribute(input.Groups[1].Value, "name");
                if (name != null)
                    result.Fields[name] = Attribute(input.Groups[1].Value, "value") ?? "";
            }
            return result;
        }

        static string Attribute(string attributes, string name)
        {
            var match = Regex.Match(attributes, name + @"\s*=\s*""([^""]*)""", RegexOptions.IgnoreCase);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
