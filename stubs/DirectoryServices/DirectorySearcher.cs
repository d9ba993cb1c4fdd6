// Stand-in for System.DirectoryServices (ADSI and Active Directory): reads one LDIF file.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    /// <summary>
    /// Searches the subtree of SearchRoot (the whole file when it is null). SizeLimit and PageSize
    /// are kept but have no effect.
    /// </summary>
    public class DirectorySearcher : Component
    {
        public DirectorySearcher(string filter)
        {
            Filter = filter;
        }

        public string Filter { get; set; }

        public DirectoryEntry SearchRoot { get; set; }

        public int SizeLimit { get; set; }

        public int PageSize { get; set; }

        public SearchResultCollection FindAll()
        {
            var matches = new FilterParser(Filter).Parse();
            var rootDn = SearchRoot == null ? null : LdifDirectory.Bind(LdifDirectory.DnFromPath(SearchRoot.Path)).Dn;
            var inScope = LdifDirectory.Entries.Where(e => rootDn == null || LdifDirectory.IsBelow(e.Dn, rootDn, false)
                || string.Equals(e.Dn, rootDn, StringComparison.OrdinalIgnoreCase));
            return new SearchResultCollection(inScope.Where(matches).Select(e => new SearchResult(LdifDirectory.PathFromDn(e.Dn))).ToList());
        }
    }

    /// <summary>
    /// The results are held in memory, so Dispose releases nothing.
    /// </summary>
    public class SearchResultCollection : IEnumerable, IDisposable
    {
        readonly List<SearchResult> results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            this.results = results;
        }

        public IEnumerator GetEnumerator()
        {
            return results.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        internal SearchResult(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// Parses the RFC 4515 subset (&amp;...), (|...), (!...) and (attr=value), where * in a value is
    /// a wildcard and \XX a hex-escaped character, into a test on an entry.
    /// </summary>
    internal sealed class FilterParser
    {
        static readonly Regex Item = new Regex(@"\G([A-Za-z0-9.;-]+)=((?:[^()\\]|\\[0-9A-Fa-f]{2})*)");

        readonly string text;
        int pos;

        public FilterParser(string text)
        {
            this.text = text ?? string.Empty;
        }

        public Func<LdifEntry, bool> Parse()
        {
            var test = ParseFilter();
            if (pos != text.Length) throw Invalid();
            return test;
        }

        Func<LdifEntry, bool> ParseFilter()
        {
            Expect('(');
            Func<LdifEntry, bool> test;
            var op = pos < text.Length ? text[pos] : ')';
            if (op == '&' || op == '|')
            {
                pos++;
                var parts = new List<Func<LdifEntry, bool>>();
                do
                {
                    parts.Add(ParseFilter());
                }
                while (pos < text.Length && text[pos] == '(');
                test = op == '&' ? (Func<LdifEntry, bool>)(e => parts.All(p => p(e))) : e => parts.Any(p => p(e));
            }
            else if (op == '!')
            {
                pos++;
                var inner = ParseFilter();
                test = e => !inner(e);
            }
            else
            {
                test = ParseItem();
            }
            Expect(')');
            return test;
        }

        Func<LdifEntry, bool> ParseItem()
        {
            var match = Item.Match(text, pos);
            if (!match.Success) throw Invalid();
            pos += match.Length;
            var attribute = match.Groups[1].Value;
            var value = match.Groups[2].Value;
            // Each unescaped * becomes .*, everything else (\XX decoded first) a literal.
            var pattern = Regex.Replace(value, @"\\([0-9A-Fa-f]{2})|[^*]|\*", m => m.Value == "*" ? ".*"
                : Regex.Escape(m.Groups[1].Success ? ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString() : m.Value));
            var regex = new Regex("^" + pattern + @"\z", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            // Binary values only satisfy a presence test such as (objectSid=*).
            var presence = value.Length > 0 && value.Trim('*').Length == 0;
            return e =>
            {
                List<object> values;
                return e.Attributes.TryGetValue(attribute, out values)
                    && values.Any(v => v is string ? regex.IsMatch((string)v) : presence);
            };
        }

        void Expect(char c)
        {
            if (pos >= text.Length || text[pos] != c) throw Invalid();
            pos++;
        }

        ArgumentException Invalid()
        {
            return new ArgumentException("The search filter '" + text + "' is invalid.");
        }
    }
}
