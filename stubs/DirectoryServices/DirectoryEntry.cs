// Stand-in for System.DirectoryServices (ADSI and Active Directory): reads one LDIF file.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace System.DirectoryServices
{
    /// <summary>
    /// An entry addressed by an LDAP://dn path. Constructing one never binds; reading Properties
    /// or Children throws a COMException when the DN is not in the file.
    /// </summary>
    public class DirectoryEntry : Component
    {
        public DirectoryEntry(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get
            {
                var dn = LdifDirectory.DnFromPath(Path);
                return dn.Substring(0, LdifDirectory.RdnEnd(dn, 0));
            }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(LdifDirectory.Bind(LdifDirectory.DnFromPath(Path))); }
        }

        public IEnumerable<DirectoryEntry> Children
        {
            get
            {
                var dn = LdifDirectory.Bind(LdifDirectory.DnFromPath(Path)).Dn;
                return LdifDirectory.Entries.Where(e => LdifDirectory.IsBelow(e.Dn, dn, true))
                    .Select(e => new DirectoryEntry(LdifDirectory.PathFromDn(e.Dn))).ToList();
            }
        }
    }

    public class PropertyCollection
    {
        readonly LdifEntry entry;

        internal PropertyCollection(LdifEntry entry)
        {
            this.entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                List<object> values;
                entry.Attributes.TryGetValue(propertyName, out values);
                return new PropertyValueCollection(values ?? new List<object>());
            }
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        readonly List<object> values;

        internal PropertyValueCollection(List<object> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Null when there is no value, the value when there is one, an object[] when there are many.
        /// </summary>
        public object Value
        {
            get
            {
                if (values.Count == 0) return null;
                return values.Count == 1 ? values[0] : values.ToArray();
            }
        }

        public object this[int index]
        {
            get { return values[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }
}
