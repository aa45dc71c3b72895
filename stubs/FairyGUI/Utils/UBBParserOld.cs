// Stands in for FairyGUI's (older) UBB parser, UBBParserOld, and its TagHandler: finds [tag], [tag=attr] and [/tag], calls the handler registered for the tag and puts its result in place of the tag.
using System.Collections.Generic;
using System.Text;

namespace FairyGUI.Utils
{
    public delegate string TagHandler(string tagName, bool end, string attr);

    public class UBBParserOld
    {
        protected Dictionary<string, TagHandler> handlers = new Dictionary<string, TagHandler>();
        public bool failed;

        public void RegisterHandler(string tagName, TagHandler handler)
        {
            handlers[tagName] = handler;
        }

        /// <summary>
        /// Tags without a handler stay as they are. A handler's result is read again, so a result
        /// that is itself a tag (rand_lable gives "[he]") is parsed too.
        /// </summary>
        public string Parse(string text)
        {
            StringBuilder buffer = new StringBuilder();
            int pos = 0;
            while (pos < text.Length)
            {
                int open = text.IndexOf('[', pos);
                if (open == -1)
                    break;
                int close = text.IndexOf(']', open);
                if (close == -1)
                    break;
                buffer.Append(text, pos, open - pos);
                bool end = close > open + 1 && text[open + 1] == '/';
                string tag = text.Substring(end ? open + 2 : open + 1, close - open - (end ? 2 : 1));
                string attr = null;
                int eq = tag.IndexOf('=');
                if (eq != -1)
                {
                    attr = tag.Substring(eq + 1);
                    tag = tag.Substring(0, eq);
                }
                TagHandler handler;
                if (handlers.TryGetValue(tag.ToLower(), out handler))
                {
                    string repl = handler(tag.ToLower(), end, attr);
                    if (!string.IsNullOrEmpty(repl) && repl.IndexOf('[') != -1)
                    {
                        text = repl + text.Substring(close + 1);
                        pos = 0;
                        continue;
                    }
                    buffer.Append(repl);
                }
                else
                    buffer.Append(text, open, close - open + 1);
                pos = close + 1;
            }
            if (pos < text.Length)
                buffer.Append(text, pos, text.Length - pos);
            return buffer.ToString();
        }
    }
}
