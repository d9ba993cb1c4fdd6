/*
 * Runs a multi-page admin wizard that links Windows accounts from Active Directory to Welririx
 * users and can bulk-create Welririx users from those accounts. The domain tree fills lazily:
 * MakeTree loads domains under the root and groups under a domain, using first-letter buckets once
 * a domain has more than MAXGROUP groups. Each DirectoryEntry is cached in state under its node id
 * so later clicks can find it, and a group click shows its members in a grid where SaveUserLink
 * edits one link at a time. Selecting grid rows, or a whole group, stores WindowsUser records and
 * moves to BulkAddOptions.aspx, then OnNext moves to SelectAccessRoles.aspx and OnFinishBulkAdd
 * calls PerformBulkAdd. Wizard data lives in applet state and is cleared by CleanUpStateSettings
 * or BackToTree, and directory reads sit between ImpersonateLogon and ImpersonateLogoff.
 */
namespace Welririx.Admin.SingleSignOnManager
{
    using System;
    using System.Collections;
    using System.Data;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Events;
    using Welririx.UI.Web.Controls;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using System.DirectoryServices;
    using System.Security.Principal;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Summary description for SingleSignOnManagerApplet.
    /// </summary>
    public class SingleSignOnManagerApplet : VisualApplet
    {
        /// <summary>
        /// Control ids for the bulk-add options grid, the members grid of a group, and the
        /// swappable panel that hosts that members grid.
        /// </summary>
        private const string ID_Grid_BulkAddOptions = "grBulkAddUsers";
        private const string ID_GRID = "gridUsers";
        private const string ID_UCC = "uccUsers";

        /// <summary>
        /// Tree node ids are built from these prefixes, and MakeTree and ClickTree choose a handler
        /// by prefix. A domain node is DOMAIN_ plus the domain name, a group node is GROUP_ plus
        /// the group SID, and a letter bucket is ALPHA_ plus the letter, an underscore and the
        /// parent domain node id.
        /// </summary>
        private const string ID_Root = "Root";
        private const string ID_DomainTree = "trDomainsGroupsUsers";
        private const string ID_RoleTree = "trRoleTree";
        private const string ID_Domain = "DOMAIN_";
        private const string ID_Group = "GROUP_";
        private const string ID_User = "USER_";
        private const string ID_ALPHABET = "ALPHA_";

        /// <summary>
        /// Threshold for letter buckets. For example, a domain with 250 groups gets one child per
        /// initial letter, while a domain with 200 groups gets one node per group.
        /// </summary>
        private const int MAXGROUP = 200;

        /// <summary>
        /// State keys for the wizard data. CleanUpStateSettings clears all of them, and BackToTree
        /// clears the bulk-add ones.
        /// </summary>
        private const string ID_Password = "_Password";
        private const string ID_RoleKeys = "_RoleKeys";
        private const string ID_BulkAddTable = "_BulkAddTable";
        private const string ID_SelectedWindowsUsers = "_SelectedWindowsUsers";

        private const string ID_ActiveDirectoryEntries = "_ActiveDirectoryEntries";
        /// <summary>
        /// Maps each tree node id to its DirectoryEntry and is kept in applet state so it survives
        /// between requests. The table is created and saved on the first read, so the getter never
        /// returns null. AddDomainToTree and AddGroupToTree fill it, and it is read back when a
        /// node is expanded, clicked or bulk-added.
        /// </summary>
        private Hashtable _ActiveDirectoryEntries { get { var h = this.GetStateValue(ID_ActiveDirectoryEntries) as Hashtable; if (h == null) { h = new Hashtable(); this.SaveStateValue(ID_ActiveDirectoryEntries, h); } return h; } }

        /// <summary>
        /// State key holding the node id of the group whose members are shown in the grid.
        /// LoadGroupNode sets it and LoadBlank clears it.
        /// </summary>
        private const string ID_GroupInGrid = "GROUPINGRID";

        /// <summary>
        /// State key for the id of the control that opened the user search popup, read back when
        /// the search returns.
        /// </summary>
        private const string ID_PopupColumn = "ID_PopupColumn";

        /// <summary>
        /// State key for the last url passed to ChangeViewPage. The Previous and Next switches
        /// compare it with bare page names.
        /// </summary>
        private const string ID_CurrentPage = "_CurrentPage";

        class WindowsUser
        {
            public string windowsIdent;
            public string userName;
            public string welririxUser;
        }

        /// <summary>
        /// Hands the chosen accounts from BulkAddFromGrid or OnAddEntireGroup to
        /// LoadBulkOptionsGrid. BackToTree resets it to null.
        /// </summary>
        private ArrayList SelectedWindowsUsers { get { return this.GetStateValue(ID_SelectedWindowsUsers) as ArrayList; } set { this.SaveStateValue(ID_SelectedWindowsUsers, value); } }
        private string CurrentPage { get { return this.GetStateValue(ID_CurrentPage) as string; } set { this.SaveStateValue(ID_CurrentPage, value); } }

        /// <summary>
        /// Constructor
        /// </summary>
        public SingleSignOnManagerApplet()
        {
        }

        /// <summary>
        /// The domain tree page, shown by InitView and BackToTree.
        /// </summary>
        protected override string PageUrl { get { return this.PagePath + "/ManagerTree.aspx"; } }

        protected override void CleanUpStateSettings()
        {
            // Every wizard key, including the directory-entry cache, is dropped before the base
            // cleanup runs, so a later session starts with an empty tree cache.
            this.ClearStateValue(ID_Password);
            this.ClearStateValue(ID_RoleKeys);
            this.ClearStateValue(ID_BulkAddTable);
            this.ClearStateValue(ID_SelectedWindowsUsers);
            this.ClearStateValue(ID_ActiveDirectoryEntries);
            this.ClearStateValue(ID_GroupInGrid);
            this.ClearStateValue(ID_PopupColumn);
            this.ClearStateValue(ID_CurrentPage);

            base.CleanUpStateSettings();
        }

        protected override Result InitialLoad()
        {
            var result = Result.Success;

            // When the applet loads on the bulk-add options page, the options grid is rebuilt from
            // SelectedWindowsUsers before the base load. A substring test is used because
            // CurrentPage may hold a bare name or a full path.
            if (CurrentPage.IndexOf("BulkAddOptions") > -1) LoadBulkOptionsGrid();

            result = base.InitialLoad();

            return result;
        }

        public override Result InitView()
        {
            // Opens the tree page through ChangeViewPage, which also records it as CurrentPage.
            var result = this.ChangeViewPage(this.PageUrl, false);
            return result;
        }

        /// <summary>
        /// Returns the id of the node the tree acted on. If the tree state is missing, or reading
        /// it throws, a message or error box is shown and an empty string is returned, which
        /// matches none of the prefixes callers test.
        /// </summary>
        private string GetTreeSelection(string treeId)
        {
            try
            {
                var state = base.GetControlValue(treeId) as TreeSelectionState;
                if (state != null)
                {
                    return state.ActionNodeId;
                }
                else
                {
                    this.OpenMessageBox("Unable to find tree.");
                }
            }
            catch (Exception e)
            {
                this.OpenErrorBox(e);
            }
            return "";
        }

        private Result UpdateDataTable(GridState gridState, string windowsIdent, string welririxUser)
        {
            // Edits the grid's backing table directly. Callers then call AcceptEdits and Refresh
            // on the grid state.
            var data = gridState.Data.Table;
            // Stays NoDataFound unless some row's identity matches, compared case-insensitively.
            var result = Result.NoDataFound;
            foreach (System.Data.DataRow r in data.Rows)
            {
                // Columns are accessed by position: 0 is gcWinIdent and 3 is gcWelririxUserName,
                // matching the table built in LoadUsersInGrid. Every matching row is updated.
                if (r[0].ToString().ToLower() == windowsIdent.ToLower())
                {
                    r[3] = welririxUser;
                    result = Result.Success;
                }
            }
            return result;
        }

        public Result ChangeViewPage(string url, bool validate)
        {
            // The url is stored exactly as passed, so a bare name such as BulkAddOptions.aspx is
            // what OnPrevious and OnNext later match. Only the url sent to SetViewPage gets the
            // PagePath prefix, and only when the url has no slash.
            CurrentPage = url;
            if (url.IndexOf("/") == -1)
            {
                return this.SetViewPage(this.PagePath + "/" + url, validate);
            }
            return this.SetViewPage(url, validate);
        }

        /// <summary>
        /// Back button. From the options page it returns to the tree and discards the wizard data;
        /// from the roles page it returns to the options page. Any other page changes nothing and
        /// returns Success.
        /// </summary>
        public Result OnPrevious()
        {
            var result = Result.Success;
            switch (CurrentPage)
            {
                case "BulkAddOptions.aspx":
                    this.BackToTree();
                    break;
                case "SelectAccessRoles.aspx":
                    result = this.ChangeViewPage("BulkAddOptions.aspx", false);
                    break;

            }
            return result;
        }

        /// <summary>
        /// Next button. Only the options page is handled; on any other page it returns Success and
        /// does nothing.
        /// </summary>
        public Result OnNext()
        {
            var result = Result.Success;
            switch (CurrentPage)
            {
                case "BulkAddOptions.aspx":
                    var password = this.GetControlValue("ebPassword") as string;
                    var confirm = this.GetControlValue("ebConfirm") as string;
                    // On a mismatch a validation message is set on the password box, the result
                    // stays Success and the page does not change.
                    if (password != confirm)
                    {
                        var message = "PasswordsDontMatch"; LoadLocalString(ref message, message);
                        this.SetValidationMessage("ebPassword", message);
                    }
                    else
                    {
                        // Complexity is checked only after the two entries agree. Code 1177009 is
                        // accepted as if successful. Four other codes map to localized messages on
                        // the password box, and any other failing code shows no message but is
                        // still returned.
                        result += CurrentUser.ValidatePasswordComplexity(password);
                        if (result.IsSuccess || (result.Code == 1177009L))
                        {
                            // The password is kept in state for PerformBulkAdd, which gives it to
                            // every user it creates.
                            this.SaveStateValue(ID_Password, password);
                            result += this.ChangeViewPage("SelectAccessRoles.aspx", false);
                        }
                        else
                        {
                            string message = null;
                            switch (result.Code)
                            {
                                case 1177006L:
                                    message = "PasswordTooShort";
                                    break;
                                case 1177005L:
                                    message = "PasswordNotMixedCase";
                                    break;
                                case 1177007L:
                                    message = "PasswordNoSpecialCharacter";
                                    break;
                                case 1177008L:
                                    message = "PasswordNoNumeric";
                                    break;
                            }

                            if (message != null)
                            {
                                message = ServerApplication.Strings.LoadLocalString(message, this, null);
                                this.SetValidationMessage("ebPassword", message);
                            }
                        }
                    }
                    break;

            }
            return result;
        }

        /// <summary>
        /// Returns to the tree page and drops the password, role keys, options table and selected
        /// users so the next bulk add starts empty. The directory-entry cache is kept.
        /// </summary>
        public Result BackToTree()
        {
            ClearStateValue(ID_BulkAddTable);
            ClearStateValue(ID_RoleKeys);
            ClearStateValue(ID_Password);

            this.SelectedWindowsUsers = null;

            return ChangeViewPage(this.PageUrl, false);
        }

        public Result OnFinishBulkAdd()
        {
            var result = Result.Success;
            // Role tree node ids are the role keys that LoadRoleTree assigned, so every selected
            // id other than Root parses as an int.
            var roleTree = (TreeSelectionState)this.GetControlValue(ID_RoleTree);
            if (roleTree != null)
            {
                ArrayList roleKeys = new ArrayList();
                if (roleTree.SelectedNodeIds.Count > 0)
                {
                    foreach (string selected in roleTree.SelectedNodeIds)
                    {
                        if (selected != ID_Root)
                        {
                            int rolekey = int.Parse(selected);
                            roleKeys.Add(rolekey);
                        }
                    }
                }
                // With no roles picked, a warning is added to the result, but the empty key list
                // is still saved and the bulk add and close still run.
                if (roleKeys.Count == 0)
                {
                    var message = "NoRolesSelected"; LoadLocalString(ref message, message);
                    result += new Result(-1, ResultSeverity.Warning, message);
                }
                this.SaveStateValue(ID_RoleKeys, roleKeys);

                // PerformBulkAdd reads the role keys from state, so they must be saved before this
                // call.
                PerformBulkAdd();
                result += this.CloseView();
            }
            return result;
        }

        /// <summary>
        /// Loads the domains and groups into the tree.
        /// When the tree requests from the root node, it passes "Root"
        /// so we start by loading the domains.
        /// When the tree requests for a domain, we can find the domain node
        /// stored from the request for the root node and load its groups.
        /// </summary>
        public Result MakeTree()
        {
            var result = Result.Success;
            try
            {
                // Directory queries run under the configured network-access account. If the logon
                // fails, nothing is loaded and the failed result is returned.
                result = this.ImpersonateLogon();
                if (result.IsSuccess)
                {
                    // The prefix of the expanded node picks the level: Root loads domains, DOMAIN_
                    // loads groups or letter buckets, and ALPHA_ loads the groups for one letter.
                    // Group nodes are added without children, so any other id loads nothing.
                    var nodeId = GetTreeSelection(ID_DomainTree);
                    if (nodeId.Equals(ID_Root))
                    {
                        LoadRootNode(nodeId);
                    }
                    else if (nodeId.StartsWith(ID_Domain))
                    {
                        LoadDomainNode(nodeId);
                    }
                    else if (nodeId.StartsWith(ID_ALPHABET))
                    {
                        LoadPartialGroups(nodeId);
                    }
                    result = this.ImpersonateLogoff();
                }
            }
            catch (Exception e)
            {
                result += new Result(-1, ResultSeverity.Error, e);
            }
            return result;
        }

        /// <summary>
        /// Handles a single click on the domain tree. A group node shows its members and enables
        /// the action button; any other node empties the panel and disables the button.
        /// </summary>
        public Result ClickTree()
        {
            var result = Result.Success;
            var nodeId = GetTreeSelection(ID_DomainTree);
            if (nodeId.StartsWith(ID_Group))
            {
                result += this.LoadGroupNode(nodeId);
                result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("btAction", false));
            }
            else
            {
                result += this.LoadBlank();
                result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("btAction", true));
            }
            return result;
        }



        /// <summary>
        /// Adds one child under the root for each domain found. An exception whose message mentions
        /// "specified domain" is shown as an access message naming the current Windows identity,
        /// and any other exception opens the error box.
        /// </summary>
        private Result LoadRootNode(string nodeId)
        {
            var result = Result.Success;
            try
            {
                ArrayList domains;
                result = ActiveDirectoyHelpers.GetDomains(out domains);
                // IsNoDataFound is checked as well, so a successful lookup that found no domains
                // adds nothing.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    foreach (DirectoryEntry domain in domains)
                    {
                        result += this.AddDomainToTree(domain, nodeId);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().IndexOf("specified domain") > -1)
                {
                    var message = "Unable to load windows domains. " + WindowsIdentity.GetCurrent().Name
                        + " may not have access to this information.";
                    this.OpenMessageBox(message);
                }
                else
                {
                    this.OpenErrorBox(e);
                }
            }
            return result;
        }

        private Result LoadDomainNode(string nodeId)
        {
            var result = Result.Success;
            try
            {
                // The domain entry must have been cached by AddDomainToTree when the root was
                // expanded. If it is missing, nothing is added and Success is returned.
                var domain = this._ActiveDirectoryEntries[nodeId] as DirectoryEntry;
                if (domain != null)
                {
                    this.Page.AddCommand(new CmdResetNode(ID_DomainTree, nodeId));
                    ArrayList groups;
                    result = ActiveDirectoyHelpers.GetGroups(domain, out groups);
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        // For example, 350 groups exceed MAXGROUP, so only letter nodes are added
                        // and each letter's groups are fetched later by LoadPartialGroups. With
                        // 150 groups, each group is added directly.
                        if (groups.Count > MAXGROUP)
                        {
                            result += this.LoadAphabeticalNodes(groups, nodeId);
                        }
                        else
                        {
                            foreach (DirectoryEntry group in groups)
                            {
                                result += this.AddGroupToTree(group, nodeId);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.OpenErrorBox(e);
            }
            return result;
        }

        private Result LoadPartialGroups(string nodeId)
        {
            var groups = new ArrayList();
            var result = Result.Success;
            // Splits an id built by LoadAphabeticalNodes: ALPHA_S_DOMAIN_corp gives the letter S
            // and the cache key DOMAIN_corp. The letter group takes exactly one character, so
            // everything after the following underscore is the domain key, even when the domain
            // name contains underscores.
            var match = Regex.Match(nodeId, "ALPHA_(?<letter>.)_(?<domain>DOMAIN_.+)");
            var letter = match.Groups["letter"].Value;
            var domainKey = match.Groups["domain"].Value;
            var domain = this._ActiveDirectoryEntries[domainKey] as DirectoryEntry;
            if (domain != null)
            {
                this.Page.AddCommand(new CmdResetNode(ID_DomainTree, nodeId));
                // The letter is escaped before it goes into the LDAP filter, and the trailing *
                // asks for every group whose name starts with it, as in
                // (&(objectCategory=group)(name=S*)). The groups found are added under the letter
                // node.
                result = ActiveDirectoyHelpers.GetGroups(domain, out groups, "(&(objectCategory=group)(name=" + EscapeLdapFilterValue(letter) + "*))");
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    foreach (DirectoryEntry group in groups)
                    {
                        result += this.AddGroupToTree(group, nodeId);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the characters that have special meaning in an LDAP search filter with a
        /// backslash and two hex digits. For example, ( becomes \28 and * becomes \2a, so an
        /// initial of * is matched literally rather than as a wildcard. Null is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null) return value;
            var builder = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(ch); break;
                }
            }
            return builder.ToString();
        }

        private Result LoadAphabeticalNodes(ArrayList groups, string nodeId)
        {
            var result = Result.Success;
            // Records the letters already added so each initial gets one node. Because the letter
            // is upper-cased, groups named Sales, sales and Support yield a single S node.
            var loadedLetters = new Hashtable();
            foreach (DirectoryEntry group in groups)
            {
                if (group.Properties["name"] != null)
                {
                    string name = group.Properties["name"].Value.ToString();
                    string letter = name.Substring(0, 1).ToUpper();
                    if (!loadedLetters.Contains(letter))
                    {
                        loadedLetters[letter] = true;
                        //Define the nodeId
                        string newId = ID_ALPHABET + letter + "_" + nodeId;
                        // MightHaveChildren lets the tree ask for this node's groups later, which
                        // reaches LoadPartialGroups through the ALPHA_ prefix in MakeTree.
                        var node = new TreeNodeWeb(newId, letter);
                        node.MightHaveChildren = true;
                        result += this.Page.AddCommand(new CmdAddTreeNode(ID_DomainTree, nodeId, node));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Shows the members of the clicked group: it remembers the group node id, swaps the grid
        /// control into the panel, then fills the grid. An id missing from the cache leaves the
        /// panel as it was.
        /// </summary>
        private Result LoadGroupNode(string nodeId)
        {
            Result result = Result.Success;

            try
            {
                result = this.ImpersonateLogon();
                if (result.IsSuccess)
                {
                    var group = _ActiveDirectoryEntries[nodeId] as DirectoryEntry;
                    if (group != null)
                    {
                        this.SaveStateValue(ID_GroupInGrid, nodeId);
                        CmdSwapView swapCommand;
                        this.SwapView(ID_UCC, PagePath + "/DisplayUsersGrid.ascx", out swapCommand);
                        result += this.LoadUsersInGrid(group);
                    }
                    result += this.ImpersonateLogoff();
                }
            }
            catch (Exception e)
            {
                this.OpenErrorBox(e);
            }

            return result;
        }

        private string GetDomainName(ArrayList users)
        {
            string domainName = string.Empty;
            if (users.Count > 0)
            {
                var entry = users[0] as DirectoryEntry;
                var result = ActiveDirectoyHelpers.GetNetBios(entry, out domainName);

                // for debug 
                ServerApplication.LogEntry("SSO", ResultSeverity.Information, 0, string.Format("distinguishedName = {0}", entry.Properties["distinguishedName"]));

                if (!result.IsSuccess && entry.Properties["distinguishedName"] != null
                    && entry.Properties["distinguishedName"].Value != null)
                {
                    // Worked example: CN=user1,OU=Staff,DC=corp,DC=example,DC=com is cut after the
                    // first ",DC=" to corp,DC=example,DC=com, then everything from the next comma
                    // is removed, leaving corp.
                    domainName = entry.Properties["distinguishedName"].Value.ToString();
                    domainName = domainName.Substring(domainName.IndexOf(",DC=") + 4);
                    domainName = domainName.Remove(domainName.IndexOf(","), domainName.Length - domainName.IndexOf(","));
                }
            }
            // An identity name with no backslash leaves the result empty, and the empty string is
            // returned.
            if (string.IsNullOrEmpty(domainName))
            {
                // Something isn't right with active directory getting to the domain. Since we know the windows user is logged in use that to get the domain name.
                var currentUser = WindowsIdentity.GetCurrent().Name;
                if (!string.IsNullOrEmpty(currentUser))
                {
                    ServerApplication.LogEntry("SSO", ResultSeverity.Warning, 0, string.Format("Could not get the correct domain. Trying to use {0} user to get the domain.", currentUser));
                    if (currentUser.Contains("\\"))
                    {
                        domainName = currentUser.Substring(0, currentUser.IndexOf("\\"));
                    }
                }
            }

            // log what is about to be returned for debug
            ServerApplication.LogEntry("SSO", ResultSeverity.Information, 0, "Using domain: " + domainName);

            return domainName;
        }

        private Result LoadUsersInGrid(DirectoryEntry group)
        {
            var result = Result.Success;
            try
            {
                result = this.ImpersonateLogon();
                if (result.IsSuccess)
                {
                    // One AccessUser component is reused for every lookup. Clear resets it before
                    // each member so a previous member's link is not reported for the next.
                    var user = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser) as IAccessUser;

                    var users = new ArrayList();
                    ActiveDirectoyHelpers.GetUsers(group, out users);
                    var grid = (Grid)this.FindControl(ID_GRID);
                    if (grid != null)
                    {
                        var gridTable = new DataTable();
                        // Column order matters because UpdateDataTable reads position 0 as the
                        // identity and writes the Welririx user name at position 3.
                        gridTable.Columns.AddRange(new DataColumn[] {new DataColumn("gcWinIdent"),
                            new DataColumn("gcWindowsDisplayName"),new DataColumn("gcWindowsUserName"),
                            new DataColumn("gcWelririxUserName")});
                        var WinDomain = GetDomainName(users);
                        foreach (DirectoryEntry userEntry in users)
                        {
                            try
                            {
                                string WelririxUserName = "";
                                string DisplayName = null;
                                if (userEntry.Properties["displayName"] != null && userEntry.Properties["displayName"].Value != null)
                                {
                                    DisplayName = userEntry.Properties["displayName"].Value.ToString();
                                }
                                else
                                {
                                    ServerApplication.LogEntry("SSO", ResultSeverity.Warning, -1, "Could not get the display name for user " + userEntry.Name);
                                }
                                string userName = null;
                                if (userEntry.Properties["sAMAccountName"] != null && userEntry.Properties["sAMAccountName"].Value != null)
                                {
                                    userName = userEntry.Properties["sAMAccountName"].Value.ToString();
                                }
                                else
                                {
                                    ServerApplication.LogEntry("SSO", ResultSeverity.Warning, -1, "Could not get the username for user " + userEntry.Name);
                                }

                                string winIdent = null;
                                if (WinDomain != null & userName != null)
                                {
                                    winIdent = WinDomain.ToLower() + "\\" + userName.ToLower();
                                }
                                else
                                {
                                    ServerApplication.LogEntry("SSO", ResultSeverity.Error, -1, "Could not create the windows name for user " + userEntry.Name + " because either the domain name is missing or the username is missing.");
                                }


                                user.Clear();
                                // A matching Welririx user fills the fourth column; otherwise that
                                // column stays empty.
                                var found = user.LoadByNTUserName(winIdent);
                                if (found.IsSuccess && !found.IsNoDataFound)
                                {
                                    WelririxUserName = user.UserName;
                                }
                                if (winIdent != null)
                                {
                                    gridTable.Rows.Add(new object[] { winIdent, DisplayName, userName, WelririxUserName });
                                }
                            }
                            catch (Exception e)
                            {
                                var errorMsg = new Result("SSO", -1, ResultSeverity.Error, String.Format("There was an error getting user information for {0}", userEntry.Name), e);
                                ServerApplication.LogEntry("SSO", errorMsg);
                            }

                        }
                        grid.AddData(gridTable, false);
                    }
                    else
                    {
                        this.OpenMessageBox("Unable to find grid.");
                    }
                    result += this.ImpersonateLogoff();

                }
            }
            catch (Exception e)
            {
                this.OpenErrorBox(e);
            }

            return result;
        }

        /// <summary>
        /// Forgets which group is in the grid and empties the panel. ClickTree uses this when a
        /// non-group node is clicked.
        /// </summary>
        private Result LoadBlank()
        {
            var result = Result.Success;

            this.ClearStateValue(ID_GroupInGrid);
            var cmd = new CmdSwapControlContent(ID_UCC, "");
            result = this.Page.AddCommand(cmd);
            return result;
        }

        /// <summary>
        /// Caches the domain entry under DOMAIN_ plus its name so LoadDomainNode can find it later.
        /// An entry already cached under that key is kept rather than replaced.
        /// </summary>
        private Result AddDomainToTree(DirectoryEntry domain, string nodeId)
        {
            string domainName = domain.Properties["name"].Value.ToString();
            string domainKey = ID_Domain + domainName;
            if (!_ActiveDirectoryEntries.ContainsKey(domainKey))
            {
                _ActiveDirectoryEntries.Add(domainKey, domain);
            }
            var node = new TreeNodeWeb(domainKey, domainName);
            node.IsSortedByText = true;
            return this.Page.AddCommand(new CmdAddTreeNode(ID_DomainTree, nodeId, node));
        }

        private Result AddGroupToTree(DirectoryEntry group, string nodeId)
        {
            string groupName = group.Properties["name"].Value.ToString();
            // The group key uses the SID string, such as GROUP_S-1-5-21-..., rather than the name,
            // so two groups with the same name get different node ids.
            SecurityIdentifier SID = new SecurityIdentifier(group.Properties["objectSid"][0] as byte[], 0);
            string groupKey = ID_Group + SID.Value;

            string rootTitle = "BulkAddUsers"; LoadLocalString(ref rootTitle, rootTitle);
            // Builds a right-click entry that calls OnAddEntireGroup for this group. The entry is
            // sent only after the node itself was added successfully.
            var contextMenu = new MenuCommand(rootTitle, "OnAddEntireGroup");

            var contextMenus = new CmdAddTreeContextMenuCommands(ID_DomainTree, groupKey, true,
                new MenuCommand[] { contextMenu });

            if (!_ActiveDirectoryEntries.ContainsKey(groupKey))
            {
                _ActiveDirectoryEntries.Add(groupKey, group);
            }
            var node = new TreeNodeWeb(groupKey, groupName);
            node.MightHaveChildren = false;
            var result = this.Page.AddCommand(new CmdAddTreeNode(ID_DomainTree, nodeId, node));
            if (result.IsSuccess)
            {
                result += this.Page.AddCommand(contextMenus);
            }
            return result;
        }

        /// <summary>
        /// Remembers which control started the search, for example a grid cell, and opens a search
        /// over Welririx users. The chosen user comes back through PickWelririxNameReturn.
        /// </summary>
        public void PickWelririxName()
        {
            this.SaveStateValue(ID_PopupColumn, this.VContext.SourceID);
            this.OpenGenericSearchWindow(this.PickWelririxNameReturn, true, true, "Welririx.Core.AccessControl.AccessUser", "AccessUser.UserName");
        }

        /// <summary>
        /// args[0] is the search grid state, and its selected key is a user key. That user is
        /// loaded and its user name is written into the remembered control. With no args the result
        /// is Success and nothing changes.
        /// </summary>
        public Result PickWelririxNameReturn(params object[] args)
        {
            var result = Result.Success;
            if (args.Length > 0)
            {
                var ctrlId = this.GetStateValue(ID_PopupColumn) as string;
                var state = (GridState)args[0];
                var userKey = (int)state.SelectedKey;
                var user = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser) as IAccessUser;
                user.UserKey = userKey;
                result = user.LoadByKey();
                if (result.IsSuccess)
                {
                    result = this.SetControlValue(ctrlId, user.UserName);
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the link edited in the first updated grid row. An empty name unlinks whichever
        /// user holds that Windows identity. A named user with no Windows name takes the identity,
        /// after any other holder is unlinked. A named user already linked to a different identity
        /// gets a validation message on the cell.
        /// </summary>
        public Result SaveUserLink()
        {
            var result = Result.Success;
            var user = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser) as IAccessUser;
            var state = (GridState)this.GetControlValueContaining(ID_GRID);
            var row = state.UpdatedRows[0];
            string winIdent = row.Cells["gcWinIdent"].Value.ToString();
            string welririxUser = row.Cells["gcWelririxUserName"].Value.ToString();
            // Input made only of whitespace counts as empty, so saving it unlinks.
            welririxUser = welririxUser.Trim();
            if (welririxUser.Length == 0)
            {
                result = user.LoadByNTUserName(winIdent);
                // A success with no data means nobody held the identity, so only the grid cell is
                // cleared.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    user.WindowsName = "";
                    try
                    {
                        result = user.BeginTransaction(this.Name);
                        result = user.Update();
                        if (result.IsSuccess)
                        {
                            user.CommitTransaction(this.Name);
                            this.UpdateDataTable(state, winIdent, "");
                            state.AcceptEdits();
                            state.Refresh(true);
                        }
                        else
                        {
                            user.RollBackTransaction();
                            this.OpenErrorBox(result);
                        }
                    }
                    catch (Exception e)
                    {
                        user.RollBackTransaction(this.Name);
                        result = new Result(this, -1, ResultSeverity.Error, "Error when clearing existing user.", e);
                    }
                }
                else if (result.IsSuccess)
                {
                    this.UpdateDataTable(state, winIdent, "");
                    state.AcceptEdits();
                    state.Refresh(true);
                }
            }
            else
            {
                user.UserName = welririxUser;
                // UserName is the only field set before LoadByID here, so the lookup is by the
                // typed name.
                result = user.LoadByID();
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    // The key is kept because the component is cleared and reused for the identity
                    // lookup that follows.
                    int UserKey = user.UserKey;
                    // A Windows name that is null, empty or a single space counts as unlinked.
                    if (user.WindowsName == null || user.WindowsName.Length == 0 || user.WindowsName == " ")
                    {

                        user.Clear();
                        result = user.LoadByNTUserName(winIdent);
                        int WindowsUserKey = user.UserKey;
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            // The identity already belongs to this user, so the edit is accepted
                            // with no database change.
                            if (UserKey == WindowsUserKey)
                            {
                                state.AcceptEdits();
                                return result;
                            }
                            // At this point user holds the other account that owns the identity.
                            // Its Windows name is cleared first, so the identity is taken off that
                            // account before the named user receives it.
                            user.WindowsName = "";
                            try
                            {
                                result = user.BeginTransaction(this.Name);
                                result = user.Update();
                                if (result.IsSuccess)
                                {
                                    user.CommitTransaction(this.Name);
                                }
                                else
                                {
                                    user.RollBackTransaction();
                                    this.OpenErrorBox(result);
                                }
                            }
                            catch (Exception e)
                            {
                                user.RollBackTransaction(this.Name);
                                result = new Result(this, -1, ResultSeverity.Error, "Error when clearing existing user.", e);
                            }
                        }
                        else if (!result.IsSuccess)
                        {
                            this.OpenErrorBox(result);
                        }
                        // This branch is also reached when nobody held the identity, which is a
                        // success with no data. The named user is reloaded because the component
                        // was just reused for the other account.
                        if (result.IsSuccess)
                        {
                            user.Clear();
                            user.UserName = welririxUser;
                            result = user.LoadByID();
                            if (result.IsSuccess && !result.IsNoDataFound)
                            {
                                user.WindowsName = winIdent;
                                try
                                {
                                    result = user.BeginTransaction(this.Name);
                                    result = user.Update();
                                    if (result.IsSuccess)
                                    {
                                        user.CommitTransaction(this.Name);
                                        this.UpdateDataTable(state, winIdent, welririxUser);
                                        state.AcceptEdits();
                                        state.Refresh(true);
                                    }
                                    else
                                    {
                                        user.RollBackTransaction();
                                        this.OpenErrorBox(result);
                                    }
                                }
                                catch (Exception e)
                                {
                                    user.RollBackTransaction(this.Name);
                                    result = new Result(this, -1, ResultSeverity.Error, "Error when updating user.", e);
                                }
                            }
                            else
                            {
                                this.OpenErrorBox(result);
                            }
                        }
                    }
                    else
                    {
                        // The named user already has a Windows name, which the message quotes. If
                        // that stored name is in fact this identity, the same key comes back and
                        // the edit is accepted without change.
                        var message = "WelririxUserAssociated";
                        LoadLocalString(ref message, message, user.WindowsName);
                        user.Clear();
                        result = user.LoadByNTUserName(winIdent);
                        int WindowsUserKey = user.UserKey;
                        if (result.IsSuccess && !result.IsNoDataFound && UserKey == WindowsUserKey)
                        {
                            state.AcceptEdits();
                            return result;
                        }
                        this.SetValidationMessage(state.ID + "!gcWelririxUserName", message);
                    }
                }
                else if (result.IsSuccess)
                {
                    // No user has the typed name, so a validation message is set on the cell.
                    var message = "WelririxUserDoesNotExist";
                    LoadLocalString(ref message, message, welririxUser);
                    this.SetValidationMessage(state.ID + "!gcWelririxUserName", message);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the selected grid rows into WindowsUser records and moves to the options page.
        /// With no selection, a message is shown and the page stays.
        /// </summary>
        public void BulkAddFromGrid()
        {
            GridState state = (GridState)this.GetControlValueContaining(ID_GRID);
            if (state != null)
            {
                if (state.SelectedRows.Count > 0)
                {
                    ArrayList users = new ArrayList();
                    foreach (GridState.GridRow row in state.SelectedRows)
                    {
                        var newUser = new WindowsUser();
                        newUser.userName = row.Cells["gcWindowsUserName"].Value.ToString();
                        newUser.windowsIdent = row.Cells["gcWinIdent"].Value.ToString();
                        newUser.welririxUser = row.Cells["gcWelririxUserName"].Value.ToString();
                        users.Add(newUser);
                    }

                    this.SelectedWindowsUsers = users;
                    this.ChangeViewPage("BulkAddOptions.aspx", false);
                }
                else
                {
                    var message = "NoUsersSelected";
                    LoadLocalString(ref message, message);
                    this.OpenMessageBox(message);
                }
            }
        }

        /// <summary>
        /// Context-menu action for a group node. It reads all of the group's members, builds a
        /// WindowsUser for each member with a usable identity, and moves to the options page if
        /// there is at least one. Unlike BulkAddFromGrid it takes every member, not a selection,
        /// and a failed logon shows the error and does nothing else.
        /// </summary>
        public void OnAddEntireGroup()
        {
            var result = Result.Success;

            try
            {
                result = this.ImpersonateLogon();
                if (result.IsSuccess)
                {
                    var nodeId = GetTreeSelection(ID_DomainTree);
                    // The group is looked up in the cache that AddGroupToTree filled when the node
                    // was added.
                    var group = _ActiveDirectoryEntries[nodeId] as DirectoryEntry;

                    var user = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser) as IAccessUser;
                    var users = new ArrayList();
                    ActiveDirectoyHelpers.GetUsers(group, out users);

                    ArrayList toImport = new ArrayList();
                    var windowsDomain = this.GetDomainName(users);
                    foreach (DirectoryEntry userEntry in users)
                    {
                        try
                        {
                            string userName = null;
                            if (userEntry.Properties["sAMAccountName"] != null && userEntry.Properties["sAMAccountName"].Value != null)
                            {
                                userName = userEntry.Properties["sAMAccountName"].Value.ToString();
                            }
                            string winIdent = null;
                            if (windowsDomain != null && userName != null)
                            {
                                winIdent = windowsDomain.ToLower() + "\\" + userName.ToLower();
                            }

                            var WelririxUserName = "";
                            user.Clear();
                            var found = user.LoadByNTUserName(winIdent);
                            if (found.IsSuccess && !found.IsNoDataFound)
                            {
                                WelririxUserName = user.UserName;
                            }
                            if (winIdent != null)
                            {
                                var newuser = new WindowsUser();
                                newuser.userName = userName;
                                newuser.windowsIdent = winIdent;
                                newuser.welririxUser = WelririxUserName;
                                toImport.Add(newuser);
                            }
                        }
                        catch (Exception e)
                        {

                            var errorMsg = new Result("SSO", -1, ResultSeverity.Error, String.Format("There was an error getting user information for {0}", userEntry.Name), e);
                            ServerApplication.LogEntry("SSO", errorMsg);
                        }
                    }
                    if (toImport.Count > 0)
                    {
                        this.SelectedWindowsUsers = toImport;
                        this.ChangeViewPage("BulkAddOptions.aspx", false);
                    }
                    result += this.ImpersonateLogoff();
                }
                else
                {
                    this.OpenErrorBox(result);
                }
            }
            catch (Exception e)
            {
                this.OpenErrorBox(e);
            }

        }

        /// <summary>
        /// Builds the options table from SelectedWindowsUsers, with one row per account holding the
        /// identity, account name, a localized status and an add flag. An account is not added if a
        /// Welririx user with that name exists or if the identity is already linked. The link check
        /// runs last, so its message replaces UserExists when both apply.
        /// </summary>
        private void LoadBulkOptionsGrid()
        {
            // This value is passed as the Next button's disabled flag. It starts true and turns
            // false once any row can be added, so three accounts with one new leave Next enabled,
            // and three existing keep it disabled.
            bool allowNext = true;
            var grid = (Grid)this.FindControl(ID_Grid_BulkAddOptions);
            if (grid != null)
            {
                DataTable gridTable = new DataTable();
                gridTable.Columns.AddRange(new DataColumn[] {new DataColumn("gcWindowsIdent"),
                    new DataColumn("gcUserName"), new DataColumn("gcInformation"), new DataColumn("gcAllowAdd")});

                var user = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser) as IAccessUser;

                foreach (WindowsUser toAdd in this.SelectedWindowsUsers)
                {
                    string Status = "WillAddUser"; LoadLocalString(ref Status, Status);
                    bool allowAdd = true;

                    user.Clear();
                    user.UserName = toAdd.userName;
                    var res = user.LoadByID();
                    if (res.IsSuccess && !res.IsNoDataFound)
                    {
                        allowAdd = false;
                        Status = "UserExists"; LoadLocalString(ref Status, Status);
                    }
                    if (toAdd.welririxUser != null && toAdd.welririxUser.Length > 0)
                    {
                        allowAdd = false;
                        Status = "WindowsUserAssociated"; LoadLocalString(ref Status, Status, toAdd.welririxUser);
                    }

                    if (allowAdd)
                    {
                        allowNext = false;
                    }

                    // gcAllowAdd is an untyped column, so the bool is stored as the text True or
                    // False, which PerformBulkAdd reads back with bool.Parse.
                    gridTable.Rows.Add(new object[] { toAdd.windowsIdent, toAdd.userName, Status, allowAdd });

                }
                this.Page.AddCommand(new CmdSetInternalButtonDisabled("btNext", allowNext));
                // The table is saved in state because PerformBulkAdd runs later, from the roles
                // page, and reads its rows from here rather than from the grid.
                this.SaveStateValue(ID_BulkAddTable, gridTable);
                grid.AddData(gridTable, false);
            }
        }

        /// <summary>
        /// Creates a Welririx user for each row marked for adding, named after the Windows account,
        /// with the identity as its Windows name and the shared password, then adds it to every
        /// chosen role. A failure on one user or role shows a message and continues. A missing
        /// table, password or role list shows ControlValueError and adds nothing. The returned
        /// result is that of the last call made.
        /// </summary>
        public Result PerformBulkAdd()
        {
            Result result = Result.Success;

            var gridTable = this.GetStateValue(ID_BulkAddTable) as DataTable;
            if (gridTable != null)
            {
                var password = this.GetStateValue(ID_Password) as string;
                var roleKeys = this.GetStateValue(ID_RoleKeys) as ArrayList;

                if (password != null && roleKeys != null)
                {
                    var user = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser) as IAccessUser;
                    var roleUser = ServerApplication.NewComponent("Welririx.Core.AccessControl.RoleUser", this.CurrentUser) as IRoleUser;
                    var role = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessRole", this.CurrentUser) as IAccessRole;

                    foreach (System.Data.DataRow row in gridTable.Rows)
                    {
                        // Positions follow the options table: 0 is the identity, 1 the account
                        // name and 3 the add flag.
                        var userIdent = row[0].ToString();
                        var winUserName = row[1].ToString();
                        var allowAdd = bool.Parse(row[3].ToString());

                        if (allowAdd)
                        {
                            user.Clear();
                            user.UserName = winUserName;
                            user.WindowsName = userIdent;
                            result = user.AddAccessUser();
                            if (result.IsSuccess)
                            {
                                // The password is set only after the user record has been added.
                                user.SetPassword(password);

                                // Each chosen role is attached to the new user, and the role and
                                // link components are cleared and reused for every role.
                                foreach (int roleKey in roleKeys)
                                {
                                    role.Clear();
                                    role.RoleKey = roleKey;
                                    result = role.LoadByKey();
                                    if (result.IsSuccess)
                                    {
                                        roleUser.Clear();
                                        roleUser.User = user;
                                        roleUser.Role = role;
                                        result = roleUser.AddRoleUser();
                                        if (!result.IsSuccess)
                                        {
                                            this.OpenMessageBox(result.Description);
                                        }
                                    }
                                    else
                                    {
                                        var message = "DatabaseLoadingFailed"; LoadLocalString(ref message, message);
                                        this.OpenMessageBox(message);
                                    }
                                }
                            }
                            else
                            {
                                this.OpenMessageBox(result.Description);
                            }
                        }
                    }

                }
                else
                {
                    var message = "ControlValueError"; LoadLocalString(ref message, message);
                    this.OpenMessageBox(message);
                }

            }
            else
            {
                var message = "ControlValueError"; LoadLocalString(ref message, message);
                this.OpenMessageBox(message);
            }

            return result;
        }

        /// <summary>
        /// Fills the role tree below the expanded node. Root maps to role key 999 and any other
        /// node id is a role key; the whole subtree below that role is fetched and added in one
        /// pass.
        /// </summary>
        public void LoadAccessRolesInTree()
        {
            var nodeId = GetTreeSelection(ID_RoleTree);
            int myRoleKey = 999;
            if (nodeId != ID_Root) myRoleKey = int.Parse(nodeId);
            var allRoles = FindAllRoles(myRoleKey);
            LoadRoleTree(allRoles, nodeId);
        }

        /// <summary>
        /// Adds each role in the table as a child of node and recurses into its table of sub-roles,
        /// using role keys as node ids. A null value marks a leaf, which is added with the extra
        /// flag set and followed by CmdNoMoreTreeNodes for its id.
        /// </summary>
        public void LoadRoleTree(Hashtable myRoleChildren, string node)
        {

            var enumerator = myRoleChildren.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IAccessRole role = (IAccessRole)enumerator.Key;
                var child = new Welririx.UI.Web.Controls.TreeNodeWeb(role.RoleKey.ToString(), role.RoleName);
                child.HasCheckBox = false;

                if (enumerator.Value != null)
                {
                    this.Page.AddCommand(new CmdAddTreeNode(ID_RoleTree, node, child));
                    LoadRoleTree((Hashtable)enumerator.Value, role.RoleKey.ToString());
                }
                else
                {
                    this.Page.AddCommand(new CmdAddTreeNode(ID_RoleTree, node, child, true));
                    this.Page.AddCommand(new CmdNoMoreTreeNodes(ID_RoleTree, role.RoleKey.ToString()));
                }
            }
        }

        //Adds the sub roles for a role
        public Hashtable FindAllRoles(int myRoleKey)
        {
            // Returns a table keyed by role, whose value is that role's own table of children, or
            // null when the role has no sub-roles. For a user who is not a role administrator, a
            // leaf is kept only if the user belongs to it; otherwise an empty table comes back and
            // the caller drops it. A role whose children were all dropped is dropped the same way.
            // Example: A with leaves B and C, and a user in C only, gives {A: {C: null}}.
            Hashtable roleChildren = new Hashtable();

            IAccessUser myUser = this.CurrentUser;

            ISubRoleCollection roles = (ISubRoleCollection)this.NewComponent("Welririx.Core.AccessControl.SubRoleCollection", myUser);
            roles.RoleParent = myRoleKey;
            Result r = roles.Load();
            if (r.IsSuccess)
            {
                int count = roles.Count;
                if (count > 0)
                {
                    IAccessRole role;
                    foreach (ISubRole subRole in roles)
                    {
                        role = subRole.Role;
                        if (role.Load().IsSuccess)
                        {
                            Hashtable subRoles = FindAllRoles(role.RoleKey);
                            if (subRoles == null || subRoles.Count != 0) roleChildren.Add(role, subRoles);
                        }
                    }
                }
                else
                {
                    // For a role without sub-roles, a user who is not a role administrator must
                    // belong to it. A failed or empty membership lookup returns the empty table,
                    // which the caller discards.
                    if (myUser.RoleAdministrator == false)
                    {
                        IRoleUser user = (IRoleUser)this.NewComponent("Welririx.Core.AccessControl.RoleUser", myUser);
                        user.Role.RoleKey = myRoleKey;
                        r = user.Role.LoadByKey();
                        if (r.IsSuccess == true)
                        {
                            user.User.UserKey = myUser.UserKey;
                            r = user.User.LoadByID();
                            if (r.IsSuccess == true)
                            {
                                r = user.Load();
                            }
                        }
                        if (r.HasFailed || r.Code == Result.NoDataFound.Code)
                        {
                            return roleChildren;
                        }
                    }
                    // Null marks this role as a leaf the user may see, so the parent keeps it and
                    // LoadRoleTree adds it without children.
                    roleChildren = null;
                }
            }
            else
            {
                var message = "DatabaseLoadingFailed"; LoadLocalString(ref message, message);
                this.OpenMessageBox(message);
            }
            return roleChildren;
        }

        /// <summary>
        /// Logs on as the network-access account from system configuration so Active Directory can
        /// be read. A failure gains an extra warning, and callers then skip their directory work.
        /// Callers pair this with ImpersonateLogoff.
        /// </summary>
        private Result ImpersonateLogon()
        {
            var result = Result.Success;

            var networkAccessDomain = ServerApplication.SysConfig.NetworkAccessDomain;
            var networkAccessUser = ServerApplication.SysConfig.NetworkAccessUser;
            var networkAccessPassword = ServerApplication.SysConfig.NetworkAccessPassword;

            result = Impersonation.LogonAsUser(networkAccessDomain, networkAccessUser, networkAccessPassword);
            if (result.HasFailed)
            {
                result += new Result(this, -1, ResultSeverity.Warning, "Unable to logon as user with network access");
            }
            return result;

        }

        /// <summary>
        /// Ends the impersonation begun by ImpersonateLogon.
        /// </summary>
        private Result ImpersonateLogoff()
        {
            var result = Result.Success;
            result = Impersonation.RevertBackToSelf();
            return result;
        }
    }
}
