/*
 * Tests browsing the domain tree and showing a group's members. It also covers splitting a large
 * domain's groups by first letter, the warning when no network account is set, the directory
 * helpers on empty results, and loading ManagerTree from its markup. Most tests open the sample
 * directory, and two write a temporary LDIF file to get a directory shaped for the case. Commands
 * are compared through their ToString text, which lists the arguments and writes arrays in square
 * brackets.
 */
namespace Welririx.Admin.SingleSignOnManager.Tests
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.DirectoryServices;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Web.UI;
    using Welririx.Core;
    using Xunit;

    public class ManagerTests
    {
        [Fact]
        public void OpeningTheManagerLoadsManagerTreeFromItsMarkup()
        {
            var applet = Host.Open();

            var page = Assert.IsType<ManagerTree>(applet.Page);
            // The applet keeps the shown view's file under this state key.
            Assert.EndsWith("ManagerTree.aspx", (string)applet.GetStateValue("_CurrentPage"));
            // Every non-public Control field of ManagerTree, eight in all, must hold the control
            // whose ID matches the field's name, as the markup loader binds them.
            var fields = typeof(ManagerTree).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(Control).IsAssignableFrom(f.FieldType)).ToArray();
            Assert.Equal(8, fields.Length);
            Assert.All(fields, f => Assert.Equal(f.Name, ((Control)f.GetValue(page)).ID));
            // Init ran: ManagerTree's OnInit attaches Page_Load.
            var events = (EventHandlerList)typeof(Control).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            // Control keeps its event keys in static object fields. Looking up each key in the
            // Events list collects every attached handler, Load's among them, so finding Page_Load
            // shows that OnInit ran before OnLoad.
            var handlers = typeof(Control).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(object))
                .Select(f => events[f.GetValue(null)]).Where(d => d != null).SelectMany(d => d.GetInvocationList());
            Assert.Contains(handlers, h => h.Method.Name == "Page_Load");
        }

        [Fact]
        public void BrowsingListsDomainsThenGroupsWithTheirContextMenu()
        {
            var applet = Host.Open();

            // Expanding the root adds one node per domain, with the ID DOMAIN_ plus the name, and
            // none of them is a leaf.
            Assert.Equal(new[] { "CmdAddTreeNode(trDomainsGroupsUsers, Root, DOMAIN_corp \"corp\", False)", "CmdAddTreeNode(trDomainsGroupsUsers, Root, DOMAIN_lab \"lab\", False)" },
                Host.Run(applet, "MakeTree trDomainsGroupsUsers=Root"));
            var commands = Host.Run(applet, "MakeTree trDomainsGroupsUsers=DOMAIN_corp");
            // Expanding a domain first resets its node, then adds each group and gives it a
            // context menu with one bulk-add entry. This makes seven commands in all.
            Assert.Equal("CmdResetNode(trDomainsGroupsUsers, DOMAIN_corp)", commands[0]);
            Assert.Equal("CmdAddTreeNode(trDomainsGroupsUsers, DOMAIN_corp, " + Host.Sales + " \"Sales\", False)", commands[1]);
            Assert.Equal("CmdAddTreeContextMenuCommands(trDomainsGroupsUsers, " + Host.Sales + ", True, [Bulk add users -> OnAddEntireGroup])", commands[2]);
            Assert.Equal(7, commands.Length);
        }

        [Fact]
        public void PastTwoHundredGroupsADomainIsSplitByFirstLetter()
        {
            var ldif = new StringBuilder("dn: DC=big,DC=test\nobjectClass: domain\nname: big\n");
            // 150 groups start with "Alpha", 50 with "beta" and one with "*", so 201 groups in
            // all, past the 200 limit.
            var names = Enumerable.Range(0, 150).Select(i => "Alpha" + i).Concat(Enumerable.Range(0, 50).Select(i => "beta" + i)).Concat(new[] { "*Star" }).ToArray();
            for (var i = 0; i < names.Length; i++)
            {
                // Each group gets a distinct SID whose last part is 1000 plus its index. "*Star"
                // is at index 200, which is why 1200 is expected below.
                var sid = new byte[] { 1, 1, 0, 0, 0, 0, 0, 5 }.Concat(BitConverter.GetBytes(1000 + i)).ToArray();
                ldif.AppendFormat("\ndn: CN={0},DC=big,DC=test\nobjectClass: group\nobjectCategory: group\nname: {0}\nobjectSid:: {1}\n", names[i], Convert.ToBase64String(sid));
            }
            var file = Path.GetTempFileName();
            File.WriteAllText(file, ldif.ToString());
            var applet = Host.Open(directory: file);

            var letters = Host.Run(applet, "MakeTree trDomainsGroupsUsers=Root", "MakeTree trDomainsGroupsUsers=DOMAIN_big");
            // The letters are upper-cased, so the "beta" groups fall under B, and the letter nodes
            // come in this order: A, B, *.
            Assert.Equal(new[] { "CmdResetNode(trDomainsGroupsUsers, DOMAIN_big)", "CmdAddTreeNode(trDomainsGroupsUsers, DOMAIN_big, ALPHA_A_DOMAIN_big \"A\", False)",
                "CmdAddTreeNode(trDomainsGroupsUsers, DOMAIN_big, ALPHA_B_DOMAIN_big \"B\", False)", "CmdAddTreeNode(trDomainsGroupsUsers, DOMAIN_big, ALPHA_*_DOMAIN_big \"*\", False)" }, letters);
            Assert.Equal(50, Host.Run(applet, "MakeTree trDomainsGroupsUsers=ALPHA_B_DOMAIN_big").Count(c => c.StartsWith("CmdAddTreeNode(trDomainsGroupsUsers, ALPHA_B_DOMAIN_big, GROUP_S-1-5-") && c.Contains("\"beta")));
            // The letter is escaped in the filter: '*' finds the one group that begins with it, not all.
            Assert.Equal("CmdAddTreeNode(trDomainsGroupsUsers, ALPHA_*_DOMAIN_big, GROUP_S-1-5-1200 \"*Star\", False)", Host.Run(applet, "MakeTree trDomainsGroupsUsers=ALPHA_*_DOMAIN_big")[1]);
            File.Delete(file);
        }

        [Fact]
        public void WithoutTheNetworkAccountBrowsingAddsNothingAndWarns()
        {
            var applet = Host.Open();
            // Emptied after Open, which sets it, so only the MakeTree action that follows runs
            // without a network account.
            ServerApplication.SysConfig.NetworkAccessUser = "";

            var result = Welririx.UI.Web.Dispatcher.Run(applet, "MakeTree trDomainsGroupsUsers=Root");

            Assert.Equal(ResultSeverity.Warning, result.Severity);
            Assert.Equal("Unable to logon as user with network access", result.Description);
            Assert.Empty(Host.Commands(applet));
        }

        [Fact]
        public void DirectoryLookupsReturnNoDataFoundWhenNothingMatches()
        {
            var file = Path.GetTempFileName();
            // A directory holding one user outside any domain, so there is no domain and no
            // NetBIOS name to find.
            File.WriteAllText(file, "dn: CN=Loose,O=Elsewhere\ndistinguishedName: CN=Loose,O=Elsewhere\nobjectClass: user\n");
            Host.Open(directory: file);
            ArrayList entries;
            string netBios;
            Assert.True(ActiveDirectoyHelpers.GetDomains(out entries).IsNoDataFound);
            Assert.True(ActiveDirectoyHelpers.GetNetBios(new DirectoryEntry("LDAP://CN=Loose,O=Elsewhere"), out netBios).IsNoDataFound);
            Assert.Null(netBios);

            // Reopens with the sample directory. A filter that matches no group and a group
            // without members both give no data found.
            Host.Open();
            Assert.True(ActiveDirectoyHelpers.GetGroups(new DirectoryEntry("LDAP://DC=lab,DC=example,DC=org"), out entries, "(&(objectCategory=group)(name=Z*))").IsNoDataFound);
            Assert.True(ActiveDirectoyHelpers.GetUsers(new DirectoryEntry("LDAP://CN=Empty Group,OU=Groups,DC=corp,DC=example,DC=com"), out entries).IsNoDataFound);
            File.Delete(file);
        }

        [Fact]
        public void ClickingAGroupShowsItsMembersWithIdentitiesAndLinkedUsers()
        {
            var applet = Host.Open();

            var commands = Host.ShowGroup(applet, "corp", Host.Sales);

            // Clicking a group enables btAction and swaps the users grid view into uccUsers.
            Assert.Contains("CmdSetInternalButtonDisabled(btAction, False)", commands);
            Assert.Contains(commands, c => c.StartsWith("CmdSwapView(uccUsers, ") && c.EndsWith("DisplayUsersGrid.ascx)"));
            // The NetBIOS name comes from the partitions; the member with a '/' is found; the one not in the directory is skipped.
            Assert.Equal(new[] { new[] { @"corpnet\asmith", "Ann Smith", "asmith", "ann" }, new[] { @"corpnet\bjones", "Bob Jones", "bjones", "" },
                new[] { @"corpnet\opsadmin", "Ops Admin", "opsadmin", "" }, new[] { @"corpnet\cdiaz", "", "cdiaz", "" } }, Host.Rows(applet, "gridUsers"));
            Assert.Contains(ServerApplication.Log.Cast<string>(), e => e.Contains("error getting user information for CN=Ghost User"));
        }

        [Fact]
        public void WithoutPartitionsTheNetBiosNameIsTheFirstDcPart()
        {
            var applet = Host.Open();

            Host.ShowGroup(applet, "lab", Host.Testers);

            // The lab domain has no partitions, so its NetBIOS name is taken from the first DC
            // part of its path.
            Assert.Equal(new[] { @"lab\dlee", @"lab\emoss" }, Host.Rows(applet, "gridUsers").Select(r => r[0]));
        }

        [Fact]
        public void ClickingAnyOtherNodeBlanksThePanel()
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);

            // Clicking a domain node empties the panel, then disables btAction, in that order.
            Assert.Equal(new[] { "CmdSwapControlContent(uccUsers, )", "CmdSetInternalButtonDisabled(btAction, True)" }, Host.Run(applet, "ClickTree trDomainsGroupsUsers=DOMAIN_corp"));
        }
    }
}
