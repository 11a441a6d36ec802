// Part of the jabber-net replacement: splits the characters of an XMPP stream (RFC 6120 4) into the
// stream header, complete top-level elements and the stream end, without waiting for more input.
using System;
using System.Text;

namespace jabber.client
{
    /// <summary>
    /// Follows the nesting depth of the tags. Depth 1 means inside the stream header, and text at
    /// that level is dropped. At depth 2 or more, a top-level child element's text is collected,
    /// and when a closing tag brings the depth back to 1, that element is emitted. A closing tag
    /// that goes below 1 emits the stream end. Tags that begin with "&lt;?" or "&lt;!" are skipped,
    /// and a '&gt;' inside quotes does not end a tag.
    /// </summary>
    internal class StreamScanner
    {
        public enum Token
        {
            StreamStart,
            Element,
            StreamEnd
        }

        private readonly StringBuilder tag = new StringBuilder();
        private readonly StringBuilder element = new StringBuilder();
        private bool inTag;
        private char quote;
        private int depth;

        public void Reset()
        {
            tag.Length = 0;
            element.Length = 0;
            inTag = false;
            quote = '\0';
            depth = 0;
        }

        /// <summary>
        /// Scans the characters; emit is called for each token. Returns false when emit asked to stop
        /// (it returned false, e.g. because the stream restarts); the remaining characters are dropped.
        /// </summary>
        public bool Feed(char[] chars, int count, Func<Token, string, bool> emit)
        {
            for (int i = 0; i < count; i++)
            {
                char c = chars[i];
                if (!inTag)
                {
                    if (c == '<')
                    {
                        inTag = true;
                        tag.Length = 0;
                        tag.Append(c);
                    }
                    else if (depth >= 2)
                    {
                        element.Append(c);
                    }
                    continue;
                }

                tag.Append(c);
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    quote = c;
                    continue;
                }
                if (c != '>')
                {
                    continue;
                }

                inTag = false;
                string text = tag.ToString();
                bool go = true;
                if (text.StartsWith("<?") || text.StartsWith("<!"))
                {
                    continue;
                }
                if (text.StartsWith("</"))
                {
                    depth--;
                    if (depth <= 0)
                    {
                        depth = 0;
                        go = emit(Token.StreamEnd, text);
                    }
                    else
                    {
                        element.Append(text);
                        if (depth == 1)
                        {
                            go = EmitElement(emit);
                        }
                    }
                }
                else if (text.EndsWith("/>"))
                {
                    if (depth >= 1)
                    {
                        element.Append(text);
                        if (depth == 1)
                        {
                            go = EmitElement(emit);
                        }
                    }
                }
                else if (depth == 0)
                {
                    depth = 1;
                    go = emit(Token.StreamStart, text);
                }
                else
                {
                    depth++;
                    element.Append(text);
                }
                if (!go)
                {
                    return false;
                }
            }
            return true;
        }

        private bool EmitElement(Func<Token, string, bool> emit)
        {
            string text = element.ToString();
            element.Length = 0;
            return emit(Token.Element, text);
        }
    }
}
