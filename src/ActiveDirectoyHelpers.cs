/*
 * Wraps Active Directory lookups through System.DirectoryServices: it finds domain objects, the
 * groups under a given domain entry, the members listed on a group, and a domain's NetBIOS name
 * from the configuration partition. Each list lookup fills a new ArrayList of DirectoryEntry
 * objects through an out parameter. It returns Result.Success, or Result.NoDataFound when nothing
 * was collected. Domain entries from GetDomains feed GetGroups and GetNetBios, and group entries
 * from GetGroups feed GetUsers. Progress and errors are logged through ServerApplication.LogEntry
 * under "SSO".
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using Welririx.Core;

namespace Welririx.Admin.SingleSignOnManager
{
	/// <summary>
	/// Summary description for ActiveDirectoyHelpers.
	/// </summary>
	public class ActiveDirectoyHelpers
	{
        /// <summary>
        /// Prefix put before each member's distinguished name in GetUsers to build its bind path.
        /// </summary>
        const string LDAPPATH = "LDAP://";
        
		public static Result GetDomains(out ArrayList domainEntries)
		{
            Result returnResult = Result.Success;
            domainEntries = new ArrayList();

            // No SearchRoot is set, so this search starts from the searcher's default root.
            DirectorySearcher searcher = new
                DirectorySearcher("(objectClass=domain)");

            SearchResultCollection results = searcher.FindAll();
            DirectoryEntry entry;
            foreach(SearchResult sr in results)
            {
                    // Each result path becomes a separate DirectoryEntry, so the list stays usable
                    // after the results collection is disposed below.
                    entry = new DirectoryEntry(sr.Path);
                    domainEntries.Add(entry);
            }
            results.Dispose();
            searcher.Dispose();
            if(domainEntries.Count == 0)
            {
                returnResult = Result.NoDataFound;
            }
            return returnResult;
		}

		public static Result GetGroups(DirectoryEntry domain, out ArrayList groupEntries)
        {
            // An empty filter keeps the "(objectClass=group)" filter from the constructor.
            return GetGroups(domain,out groupEntries, String.Empty);
        }

        public static Result GetGroups(DirectoryEntry domain, out ArrayList groupEntries, string filter)
        {
            Result returnResult = Result.Success;
            groupEntries = new ArrayList();
            DirectorySearcher searcher = new
                DirectorySearcher("(objectClass=group)");

            searcher.SearchRoot = domain;
            // A non-empty filter replaces the group filter entirely rather than being combined
            // with it, so it must select groups itself.
            if (filter != String.Empty)
                searcher.Filter = filter;
            // SizeLimit 0 leaves the limit to the server, and a PageSize makes the search paged,
            // so large domains come back in pages of 250.
            searcher.SizeLimit = 0;
            searcher.PageSize = 250;
            ServerApplication.LogEntry("SSO", ResultSeverity.Debug, 0, string.Format("Search for groups: domain {0}, filter {1}", domain.Name, filter));

            SearchResultCollection results = searcher.FindAll();
            DirectoryEntry entry;
            foreach (SearchResult sr in results)
            {
                entry = new DirectoryEntry(sr.Path);
                groupEntries.Add(entry);
            }
            results.Dispose();
            searcher.Dispose();
            if (groupEntries.Count == 0)
            {
                returnResult = Result.NoDataFound;
            }
            return returnResult;
        }

        public static Result GetUsers(DirectoryEntry group, out ArrayList userEntries)
		{
            Result returnResult = Result.Success;
            userEntries = new ArrayList();
            ServerApplication.LogEntry("SSO", ResultSeverity.Debug, 0, String.Format("Getting all users from {0}: {1}", group.Name, group.Path));

            // The "member" values are distinguished names, and every one becomes an entry whatever
            // its object type; nested groups are not expanded.
            foreach (object member in group.Properties["member"])
            {
                try
                {
                    string distinguishedName = member.ToString();
                    distinguishedName = distinguishedName.Replace("/", "\\/");
                    string path = LDAPPATH + distinguishedName;
                    ServerApplication.LogEntry("SSO", ResultSeverity.Debug, 0, String.Format("Getting user entry from AD: {0}", path));
                    DirectoryEntry entry = new DirectoryEntry(path);
                    userEntries.Add(entry);
                }
                catch (Exception ex)
                {
                    // A failing member is logged and skipped so the rest of the group is still
                    // read.
                    ServerApplication.LogEntry("SSO", ResultSeverity.Error, 0, "There was an error getting the user from AD: " + ex.Message);
                }
            }
            ServerApplication.LogEntry("SSO", ResultSeverity.Debug, 0, String.Format("Finished getting users from {0}", group.Name));
            if (userEntries.Count == 0)
            {
                returnResult = Result.NoDataFound;
            }
            return returnResult;
        }

        public static Result GetNetBios(DirectoryEntry domain, out string netBios)
        {
            // Stays NoDataFound with netBios null when the name has no DC part or no partition
            // matches.
            Result result = Result.NoDataFound;
            netBios = null;
            try
            {
                // Pick off the domain names from the DN. E.g. given
                // "cn=x,cn=y,dc=mydomain,dc=com" we want "dc=mydomain,dc=com".
                String domainNC = domain.Properties["distinguishedName"].Value.ToString();
                // Captures the first run of DC components, e.g. "CN=x,DC=corp,DC=com" yields
                // "DC=corp,DC=com"; the match is case-sensitive.
                Match m = Regex.Match(domainNC, @"(?<dc>(DC=[^,]+,*)+)");
                if (m.Groups["dc"].Value.Length > 0)
                {
                    domainNC = m.Groups["dc"].Value;

                    // This root gives us access to its child domains.
                    DirectoryEntry partitions = new DirectoryEntry("LDAP://CN=Partitions,CN=Configuration," + domainNC);

                    // Visit all child domain objects looking for a matching naming
                    // context and, if found, return the NetBIOS name.
                    foreach (DirectoryEntry entry in partitions.Children)
                    {
                        // Exact string comparison of the partition's naming context; an entry
                        // without nCName throws and ends in the catch below.
                        if (entry.Properties["nCName"][0].ToString() == domainNC)
                        {
                            netBios = entry.Properties["nETBIOSName"][0].ToString();
                            result = Result.Success;
                            // Disposed here because the break skips the Dispose call after this
                            // block.
                            entry.Dispose();
                            break;
                        }
                        entry.Dispose();
                    }
                    partitions.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as an error Result carrying the exception,
                // not rethrown.
                result = new Result("SSO", -1, ResultSeverity.Error, "Could not get the netbios name", ex);
                ServerApplication.LogEntry("SSO", result);
            }
            return result;

        }
    }
}
