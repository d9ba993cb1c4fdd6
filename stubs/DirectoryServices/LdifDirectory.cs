// Stand-in for System.DirectoryServices (ADSI and Active Directory): reads one LDIF file.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// The directory: the entries of one LDIF file, in file order.
    /// </summary>
    public static class LdifDirectory
    {
        const string LdapPrefix = "LDAP://";
        // The HRESULT ADSI reports for a DN the server does not hold.
        const int NoSuchObject = unchecked((int)0x80072030);

        internal static List<LdifEntry> Entries = new List<LdifEntry>();
        static Dictionary<string, LdifEntry> entriesByDn = new Dictionary<string, LdifEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the LDIF file at path, replacing whatever was loaded before.
        /// </summary>
        public static void Load(string path)
        {
            var list = new List<LdifEntry>();
            var byDn = new Dictionary<string, LdifEntry>(StringComparer.OrdinalIgnoreCase);
            LdifEntry current = null;
            var lines = File.ReadAllLines(path);
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (line.StartsWith("#")) continue;
                if (line.Trim().Length == 0)
                {
                    current = null;
                    continue;
                }
                var colon = line.IndexOf(':');
                var isBase64 = colon > 0 && colon + 1 < line.Length && line[colon + 1] == ':';
                var name = colon > 0 ? line.Substring(0, colon).Trim() : null;
                if (name == null || (current == null && !name.Equals("dn", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new FormatException(string.Format("{0}({1}): expected 'dn: <dn>' or 'attribute: value'.", path, i + 1));
                }
                var text = line.Substring(colon + (isBase64 ? 2 : 1)).Trim();
                if (name.Equals("dn", StringComparison.OrdinalIgnoreCase))
                {
                    current = new LdifEntry(text);
                    byDn.Add(text, current);
                    list.Add(current);
                }
                else if (text.Length > 0)
                {
                    List<object> values;
                    if (!current.Attributes.TryGetValue(name, out values))
                    {
                        values = new List<object>();
                        current.Attributes.Add(name, values);
                    }
                    values.Add(isBase64 ? (object)Convert.FromBase64String(text) : text);
                }
            }
            entriesByDn = byDn;
            Entries = list;
        }

        /// <summary>
        /// Finds the entry with the given DN, or throws as ADSI does when it cannot bind.
        /// </summary>
        internal static LdifEntry Bind(string dn)
        {
            LdifEntry entry;
            if (!entriesByDn.TryGetValue(dn, out entry))
            {
                throw new COMException("There is no such object on the server.", NoSuchObject);
            }
            return entry;
        }

        internal static string DnFromPath(string path)
        {
            var dn = path ?? string.Empty;
            if (dn.StartsWith(LdapPrefix, StringComparison.OrdinalIgnoreCase)) dn = dn.Substring(LdapPrefix.Length);
            return dn.Replace("\\/", "/");
        }

        internal static string PathFromDn(string dn)
        {
            return LdapPrefix + dn.Replace("/", "\\/");
        }

        /// <summary>
        /// Returns the index of the unescaped comma ending the RDN that starts at start, or dn.Length.
        /// </summary>
        internal static int RdnEnd(string dn, int start)
        {
            for (var i = start; i < dn.Length; i++)
            {
                if (dn[i] == '\\') i++;
                else if (dn[i] == ',') return i;
            }
            return dn.Length;
        }

        /// <summary>
        /// True when dn lies below ancestorDn; when childOnly, only when it is exactly one RDN below.
        /// </summary>
        internal static bool IsBelow(string dn, string ancestorDn, bool childOnly)
        {
            var cut = dn.Length - ancestorDn.Length - 1;
            if (cut <= 0 || dn[cut] != ',' || !dn.EndsWith(ancestorDn, StringComparison.OrdinalIgnoreCase)) return false;
            var end = RdnEnd(dn, 0);
            while (!childOnly && end < cut) end = RdnEnd(dn, end + 1);
            return end == cut;
        }
    }

    internal sealed class LdifEntry
    {
        public readonly string Dn;
        public readonly Dictionary<string, List<object>> Attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        public LdifEntry(string dn)
        {
            Dn = dn;
        }
    }
}
