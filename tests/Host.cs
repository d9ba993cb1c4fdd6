/*
 * Opens the single sign-on manager applet over the sample directory and access store, drives it
 * with Dispatcher action strings and reads back the queued commands, grid rows and stored users.
 * Open must come first: it reloads the directory and store, sets the network account and runs
 * InitView, so each test starts from the same sample data. The tests share this static state (the
 * directory, the store, the system configuration and the log), which is why test parallelization
 * is turned off for the whole assembly.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Admin.SingleSignOnManager.Tests
{
    using System.DirectoryServices;
    using System.IO;
    using System.Linq;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;
    using Xunit;

    /// <summary>
    /// Opens the manager as the framework does: the sample store and directory (or the given one),
    /// the signed-in user, the views of src/, then InitView.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Tree node IDs of two sample groups, in the form that the tree posts them and that
        /// ShowGroup clicks.
        /// </summary>
        public const string Sales = "GROUP_S-1-5-21-1004336348-1177238915-682003330-1101";
        public const string Testers = "GROUP_S-1-5-21-2111111111-322222222-433333333-1201";

        public static readonly string Root = FindRoot(System.AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// Climbs from the test binaries' folder through its parents until one holds
        /// src/ManagerTree.aspx. The trailing '/' is trimmed because GetDirectoryName of a path
        /// ending in '/' gives that same folder back, so the search would never move up.
        /// </summary>
        private static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "src", "ManagerTree.aspx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        public static SingleSignOnManagerApplet Open(string userName = "admin", string directory = null)
        {
            // A test can pass its own LDIF file here, and it is loaded before the store on every
            // Open.
            LdifDirectory.Load(directory ?? Path.Combine(Root, "stubs", "directory.ldif"));
            AccessStore.Load(Path.Combine(Root, "stubs", "store.xml"));
            // Set on every Open because a test empties it to check the warning that browsing gives
            // without a network account.
            ServerApplication.SysConfig.NetworkAccessUser = "svc-sso";
            var user = new AccessUser { UserName = userName };
            // The result is not checked, so an unknown user name still opens the manager.
            user.LoadByID();
            var applet = new SingleSignOnManagerApplet { PagePath = Path.Combine(Root, "src"), CurrentUser = user };
            // Goes through Run, so a failing InitView fails the test at once.
            Run(applet, "InitView");
            return applet;
        }

        /// <summary>Runs the actions and returns the commands that the last one queued.</summary>
        public static string[] Run(VisualApplet applet, params string[] actions)
        {
            // Dispatcher clears the page's commands before each action, so only those of the last
            // action are left to return. A failing result fails the test with the action text as
            // its message.
            foreach (var action in actions) Assert.True(Dispatcher.Run(applet, action).IsSuccess, action);
            return Commands(applet);
        }

        public static string[] Commands(VisualApplet applet)
        {
            // Once a view is closed there is no page, and this gives an empty array.
            return applet.Page == null ? new string[0] : applet.Page.Commands.Cast<object>().Select(c => c.ToString()).ToArray();
        }

        /// <summary>Browses to the domain and shows the group's users.</summary>
        public static string[] ShowGroup(VisualApplet applet, string domain, string group)
        {
            // Expands the root, then the domain's node (DOMAIN_ plus the name), then clicks the
            // group, and returns only the click's commands.
            return Run(applet, "MakeTree trDomainsGroupsUsers=Root", "MakeTree trDomainsGroupsUsers=DOMAIN_" + domain,
                "ClickTree trDomainsGroupsUsers=" + group);
        }

        public static string[][] Rows(VisualApplet applet, string gridId)
        {
            // Each cell goes through ToString, so a DBNull cell reads as an empty string.
            return ((Grid)applet.FindControl(gridId)).Data.Rows.Cast<System.Data.DataRow>()
                .Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();
        }

        public static IAccessUser User(string name)
        {
            var user = new AccessUser { UserName = name };
            // Null when the store has no user of that name, so tests can assert that a user was
            // never created.
            return user.LoadByID().IsNoDataFound ? null : user;
        }
    }
}
