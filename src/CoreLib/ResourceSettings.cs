/*
 * String helpers for URLs and file names. They parse a query string into a NameValueCollection and
 * rebuild a query string from one. They also map a file extension to a string through a fixed
 * series of SymbolList lookups, throwing ArgumentException when no entry matches.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Specialized;

namespace CoreLib
{
    public static class ResourceSettings
    {
        public static NameValueCollection QuoteDirectory(this string url)
        {
            NameValueCollection nameValueCollection = new NameValueCollection();
            // Takes the text after the last '?', or the whole string when there is none, so a bare
            // query such as "a=1&b=2" parses too.
            string query = url.Split('?').Last();
            string[] array = query.Split('&');
            for (int i = 0; i < array.Length; i++)
            {
                // The pair is split on every '=' and only the first two pieces are used, so
                // "k=a=b" yields the value "a". A piece with no '=', such as "flag", is skipped,
                // while "k=" is kept with an empty value.
                string[] array2 = array[i].Split('=');
                if (array2.Length > 1)
                {
                    // Decoding happens after splitting, so an encoded '&' or '=' inside a name or
                    // value survives. UrlDecode also turns '+' into a space.
                    string name = WebUtility.UrlDecode(array2[0]);
                    string value = WebUtility.UrlDecode(array2[1]);
                    // Add keeps a repeated name as several values under one key.
                    nameValueCollection.Add(name, value);
                }
            }
            return nameValueCollection;
        }

        public static string AllocateDirectory(this NameValueCollection query)
        {
            // Every value of every key is written as its own encoded pair, joined by a SymbolList
            // separator, so keys with several values round-trip through the parser.
            return string.Join(SymbolList.QuoteDirectory(55580), from key in query.AllKeys from value in query.GetValues(key) select WebUtility.UrlEncode(key) + SymbolList.QuoteDirectory(5300) + WebUtility.UrlEncode(value));
        }

        public static string PublishAssembly(string fileName)
        {
            // The extension is the trimmed text after the last '.'. A name with no '.' is treated
            // as its own extension. Tests run in order, and some different extensions return the
            // same lookup.
            string text = fileName.Trim().Split('.').Last().Trim();
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55583)))
            {
                return SymbolList.QuoteDirectory(55648);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55590)))
            {
                return SymbolList.QuoteDirectory(55667);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55597)))
            {
                return SymbolList.QuoteDirectory(55667);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55606)))
            {
                return SymbolList.QuoteDirectory(55688);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55613)))
            {
                return SymbolList.QuoteDirectory(55713);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55620)))
            {
                return SymbolList.QuoteDirectory(55732);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55625)))
            {
                return SymbolList.QuoteDirectory(55781);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55632)))
            {
                return SymbolList.QuoteDirectory(55798);
            }
            if (ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(55639)))
            {
                return SymbolList.QuoteDirectory(55798);
            }
            // Any unlisted extension throws, including the empty one produced by a trailing '.'.
            throw new ArgumentException(SymbolList.QuoteDirectory(55817));
        }
    }
}
