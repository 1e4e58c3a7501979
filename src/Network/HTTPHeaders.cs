/*
 * Keeps HTTP header fields as a name-to-value dictionary. Callers can set one field, replace every
 * field by parsing a CRLF-separated block, render the fields back as header lines, or look one up
 * by exact name.
 */
using System.Collections.Generic;
using System.Text;

namespace Network
{
    public class HTTPHeaders
    {
        public Dictionary<string, string> Headers { get { return this._headers; } }

        Dictionary<string, string> _headers = new Dictionary<string, string> ();

        public HTTPHeaders ()
        {
        }

        public void SetHeader (string fieldName, string fieldValue)
        {
            // The indexer overwrites an existing value, unlike the Add used when parsing, which
            // rejects repeats.
            _headers[fieldName] = fieldValue;
        }

        public void SetHeadersFromFomattedString (string headers)
        {
            _headers.Clear ();
            // Replaces every existing field. Lines with no colon are skipped, a repeated name
            // keeps its first value, and a value that itself holds a colon is kept whole.
            string[] headersArr = headers.Split (new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            char[] separator = new char[]{ ':' };
            foreach (string s in headersArr) {
                // With the limit of 2 and empty entries removed, "Name:" or ":value" yields a
                // single element, so reading index 1 throws and the line is dropped.
                string[] fieldArr = s.Split (separator, 2, System.StringSplitOptions.RemoveEmptyEntries);
                try {
                    _headers.Add (fieldArr [0].Trim (), fieldArr [1].Trim ());
                } catch (System.IndexOutOfRangeException) {
                } catch (System.ArgumentException) {
                }
            }
        }

        public string GetFormattedHeaders ()
        {
            StringBuilder sb = new StringBuilder ();
            foreach (KeyValuePair<string, string> h in _headers) {
                // Every field ends with CRLF, so fields A=1 and B=2 render as "A: 1\r\nB:
                // 2\r\nโ€‹" and no fields give an empty string.
                sb.AppendFormat ("{0}: {1}\r\n", h.Key, h.Value);
            }
            return sb.ToString ();
        }

        public string GetHeaderValue (string headerName)
        {
            string headerValue = string.Empty;
            // On a miss, TryGetValue sets the out value to null, so an unknown name returns null
            // rather than the empty string.
            _headers.TryGetValue (headerName, out headerValue);
            return headerValue;
        }
    }
}
