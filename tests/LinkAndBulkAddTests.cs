/*
 * Tests linking directory identities to application users through the users grid and its search
 * window, and the bulk-add wizard that runs from the grid selection, through the password options
 * and the role tree, to the finish. Each test opens a fresh applet and shows a group's members,
 * then posts actions. It checks the store, the validation messages, the grid rows and the
 * commands.
 */
namespace Welririx.Admin.SingleSignOnManager.Tests
{
    using System.Linq;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.UI.Web;
    using Xunit;

    public class LinkAndBulkAddTests
    {
        [Fact]
        public void LinkingMovesTheIdentityFromItsHolderToTheUser()
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);

            // Posts an edit of row 0's user name cell (ROW:COLUMN=TEXT). Row 0's identity is
            // already linked to another application user, so linking it moves it, and the grid's
            // fourth column shows the new user.
            Host.Run(applet, "SaveUserLink gridUsers=0:gcWelririxUserName=bjones");

            Assert.Equal(@"corpnet\asmith", Host.User("bjones").WindowsName);
            // The former holder is left with an empty Windows name, not null. A user that was
            // never linked keeps null, as the next test checks.
            Assert.Equal("", Host.User("ann").WindowsName);
            Assert.Equal("bjones", Host.Rows(applet, "gridUsers")[0][3]);
        }

        [Theory]
        [InlineData("ann", @"This application user is already linked to corpnet\asmith.")]
        [InlineData("nobody", "The application user nobody does not exist.")]
        public void ALinkedOrUnknownUserGetsAValidationMessage(string user, string message)
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);

            // Row 1 is an unlinked member. The named user either already holds another identity or
            // does not exist, and either way nothing is saved. The message is keyed by grid and
            // column joined with '!'.
            Host.Run(applet, "SaveUserLink gridUsers=1:gcWelririxUserName=" + user);

            Assert.Equal(message, applet.ValidationMessages["gridUsers!gcWelririxUserName"]);
            Assert.Null(Host.User("bjones").WindowsName);
            Assert.Equal("", Host.Rows(applet, "gridUsers")[1][3]);
        }

        [Fact]
        public void AnEmptyNameUnlinksTheIdentity()
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);

            // The text after '=' is empty, so the cell is posted blank, and that removes the link.
            Host.Run(applet, "SaveUserLink gridUsers=0:gcWelririxUserName=");

            Assert.Equal("", Host.User("ann").WindowsName);
            Assert.Equal("", Host.Rows(applet, "gridUsers")[0][3]);
        }

        [Fact]
        public void ThePickedUserIsWrittenIntoTheCellThatOpenedTheSearch()
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);

            // source names the grid cell control for row 1's user name column, which is where the
            // answer goes. Then "pick 4" answers the open search window with key 4.
            Host.Run(applet, "PickWelririxName source=gridUsers_r1_gcWelririxUserName");
            Assert.NotNull(applet.SearchWindow);
            Host.Run(applet, "pick 4");

            Assert.Equal("bjones", applet.GetControlValue("gridUsers_r1_gcWelririxUserName"));
        }

        [Fact]
        public void TheWizardCreatesTheSelectedUsersWithPasswordAndRoles()
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);
            // An empty value splits into no rows, so nothing is selected and the applet only shows
            // a message box.
            Host.Run(applet, "BulkAddFromGrid gridUsers=");
            Assert.Equal(new[] { "message: No users are selected." }, applet.Messages.Cast<string>());

            // Three selected rows enable Next on the wizard's first page. Each row's third column
            // holds its status: already linked, name taken, or to be added.
            Assert.Contains("CmdSetInternalButtonDisabled(btNext, False)", Host.Run(applet, "BulkAddFromGrid gridUsers=0,1,2"));
            Assert.Equal(new[] { "Already linked to the application user ann", "An application user of this name already exists", "Will be added" },
                Host.Rows(applet, "grBulkAddUsers").Select(r => r[2]));
            Host.Run(applet, "OnNext ebPassword=Secret-42 ebConfirm=Secret-42");
            Assert.EndsWith("SelectAccessRoles.aspx", applet.ViewUrl);
            // The last argument of CmdAddTreeNode is whether the node is a leaf. The administrator
            // sees four leaf roles.
            Assert.Equal(4, Host.Run(applet, "LoadAccessRolesInTree trRoleTree=Root").Count(c => c.EndsWith(", True)")));
            // Going back to the options keeps the three rows, and the second Next must post the
            // password again.
            Host.Run(applet, "OnPrevious");
            Assert.Equal(3, Host.Rows(applet, "grBulkAddUsers").Length);
            // The tree posts Root as the node acted on and checks Root, 3 and 5. Only 3 and 5 are
            // stored as roles.
            Host.Run(applet, "OnNext ebPassword=Secret-42 ebConfirm=Secret-42", "OnFinishBulkAdd trRoleTree=Root,3,5");

            // Finishing closes the view and drops the password from the applet's state.
            Assert.Null(applet.Page);
            Assert.Null(applet.GetStateValue("_Password"));
            // Only the row marked to be added creates a user. Its Windows name is the domain's
            // NetBIOS name, then a backslash, then the account name, and its password is stored as
            // entered.
            var created = Host.User("opsadmin");
            Assert.Equal(@"corpnet\opsadmin", created.WindowsName);
            Assert.Equal("Secret-42", AccessStore.Data.Tables["User"].Select("UserKey = " + created.UserKey)[0]["Password"]);
            Assert.Equal(new[] { 3, 5 }, AccessStore.Data.Tables["RoleUser"].Select("UserKey = " + created.UserKey).Select(r => (int)r["RoleKey"]));
            // The already linked row creates no user under its own account name.
            Assert.Null(Host.User("asmith"));
            // Reopening the manager and showing the group again shows the new user linked in row
            // 2.
            Host.Run(applet, "InitView");
            Host.ShowGroup(applet, "corp", Host.Sales);
            Assert.Equal("opsadmin", Host.Rows(applet, "gridUsers")[2][3]);
        }

        [Theory]
        [InlineData("Secret-42", "Secret-43", "The passwords don't match.")]
        [InlineData("Se-42", "Se-42", "The password must have at least 8 characters.")]
        [InlineData("secret-42", "secret-42", "The password must mix upper and lower case letters.")]
        [InlineData("Secret42", "Secret42", "The password must contain a character that is neither a letter nor a digit.")]
        [InlineData("Secret-xy", "Secret-xy", "The password must contain a digit.")]
        public void AWeakOrUnconfirmedPasswordStaysOnTheOptions(string password, string confirm, string message)
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);
            Host.Run(applet, "BulkAddFromGrid gridUsers=2");

            // Called directly rather than through Host.Run, which would fail the test on the error
            // result. For example, "Secret42" has 8 characters, mixed case and a digit, but no
            // symbol.
            Dispatcher.Run(applet, "OnNext ebPassword=" + password + " ebConfirm=" + confirm);

            Assert.Equal(message, applet.ValidationMessages["ebPassword"]);
            Assert.EndsWith("BulkAddOptions.aspx", applet.ViewUrl);
        }

        [Fact]
        public void AUserWhoIsNotRoleAdministratorSeesOnlyTheLeafRolesTheyHold()
        {
            var applet = Host.Open("jdoe");
            Host.ShowGroup(applet, "corp", Host.Sales);

            // A user without the role administrator right sees only the leaf roles they hold, each
            // under its parent. Sorting the commands makes the check independent of the order in
            // which they are added.
            var commands = Host.Run(applet, "BulkAddFromGrid gridUsers=2", "OnNext ebPassword=Secret-42 ebConfirm=Secret-42", "LoadAccessRolesInTree trRoleTree=Root");

            Assert.Equal(new[] { "CmdAddTreeNode(trRoleTree, 1, 3 \"Audit\", True)", "CmdAddTreeNode(trRoleTree, 4, 5 \"Reports\", True)",
                "CmdAddTreeNode(trRoleTree, Root, 1 \"Administration\", False)", "CmdAddTreeNode(trRoleTree, Root, 4 \"Operations\", False)" },
                commands.Where(c => c.StartsWith("CmdAddTreeNode")).OrderBy(c => c));
        }

        [Fact]
        public void FinishingWithNoRoleWarnsAndAddsTheUsersWithoutRoles()
        {
            var applet = Host.Open();
            // The group's context-menu entry starts the wizard with all of the group's members,
            // without a grid selection.
            Host.Run(applet, "MakeTree trDomainsGroupsUsers=Root", "MakeTree trDomainsGroupsUsers=DOMAIN_lab", "OnAddEntireGroup trDomainsGroupsUsers=" + Host.Testers);
            Host.Run(applet, "OnNext ebPassword=Secret-42 ebConfirm=Secret-42");

            // Only Root is checked, so no role is selected. The result warns, but the users are
            // still added and logged.
            var result = Dispatcher.Run(applet, "OnFinishBulkAdd trRoleTree=Root");

            Assert.Equal("No roles were selected; the users are added without roles.", result.Description);
            Assert.Equal(@"lab\emoss", Host.User("emoss").WindowsName);
            Assert.Empty(AccessStore.Data.Tables["RoleUser"].Select("UserKey = " + Host.User("dlee").UserKey));
            Assert.Contains(ServerApplication.Log.Cast<string>(), e => e.Contains(@"Added user 6 emoss (lab\emoss)"));
        }

        [Fact]
        public void PreviousOnTheOptionsGoesBackToTheTreeAndDropsTheSelection()
        {
            var applet = Host.Open();
            Host.ShowGroup(applet, "corp", Host.Sales);
            // Previous on the options returns to ManagerTree and clears the saved selection, so a
            // new bulk add starts from the grid again.
            Host.Run(applet, "BulkAddFromGrid gridUsers=2", "OnPrevious");

            Assert.IsType<ManagerTree>(applet.Page);
            Assert.Null(applet.GetStateValue("_SelectedWindowsUsers"));
        }
    }
}
