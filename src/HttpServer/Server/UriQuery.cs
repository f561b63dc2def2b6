/*
 * Parses a query string into name/value pairs stored in the collection itself, splitting on '&'
 * and on the first '=' of each part, and by default URL-decoding both sides. An empty query adds
 * nothing.
 */
using System;
using System.Collections.Specialized;

namespace PhonebookServer.HttpServer.Server
{
    public class UriQuery: NameValueCollection
    {
        public UriQuery(Uri uri)
            : this(uri.Query.TrimStart(new char[] { '?' }), true)
        {
        }

        public UriQuery(string query)
            : this(query, true)
        {
        }

        public UriQuery(string query, bool urlEncoded)
        {
            // The inner loop leaves position on the '&' or at the end, and the loop's ++position
            // steps past that '&'.
            for (int position = 0; position < query.Length; ++position)
            {
                int start = position;
                int separator = -1;
                while (position < query.Length)
                {
                    char current = query[position];
                    if (current == '=')
                    {
                        // Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c".
                        if (separator < 0)
                            separator = position;
                    }
                    else if (current == '&')
                    {
                        break;
                    }
                    ++position;
                }
                string name;
                string value;
                if (separator < 0)
                {
                    // A part without '=', such as "flag", gives that name with an empty value.
                    name = query.Substring(start, position - start);
                    value = string.Empty;
                }
                else
                {
                    name = query.Substring(start, separator - start);
                    value = query.Substring(separator + 1, position - separator - 1);
                }
                if (urlEncoded)
                    Add(UrlEncoding.Decode(name), UrlEncoding.Decode(value));
                else
                    Add(name, value);
                // A trailing '&' adds a null name with an empty value, so "a=1&" yields a=1 and
                // null="".
                if (position == query.Length - 1 && query[position] == '&')
                    Add(null, string.Empty);
            }
        }
    }
}
