// The host's part (the framework's web server is not rebuilt): signs in the application user named on
// the command line (without a password: sign-in is not rebuilt), opens the Single Sign-On Manager and
// runs one action a line from standard input, printing what the framework would send to the browser.
namespace Welririx.Admin.SingleSignOnManager.Example
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.DirectoryServices;
    using System.Web.UI;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;

    /// <summary>
    /// Runs the Single Sign-On Manager applet from the console: it loads the directory and the
    /// users-and-roles store, signs a user in, then runs actions and prints the applet's state
    /// after each one.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both data files must be loaded before the user is looked up at 30, because LoadByID
            // reads the users-and-roles store.
            var settings = ConfigurationManager.AppSettings;
            LdifDirectory.Load(settings["DirectoryFile"]);
            AccessStore.Load(settings["StoreFile"]);
            ServerApplication.SysConfig.NetworkAccessDomain = settings["NetworkAccessDomain"];
            ServerApplication.SysConfig.NetworkAccessUser = settings["NetworkAccessUser"];
            ServerApplication.SysConfig.NetworkAccessPassword = settings["NetworkAccessPassword"];

            var user = (IAccessUser)ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", null);
            // With no argument the name is empty, and AccessStore.Find finds nothing for an empty
            // value, so sign-in reports no data found and Main returns 1.
            user.UserName = args.Length > 0 ? args[0] : "";
            var signIn = user.LoadByID();
            // A failed lookup and a lookup that found no user both end the program with exit code
            // 1 before the applet is created.
            if (!signIn.IsSuccess || signIn.IsNoDataFound)
            {
                Console.Error.WriteLine("usage: SingleSignOnHost.exe <application user name>; no user '{0}'", user.UserName);
                return 1;
            }
            var applet = new SingleSignOnManagerApplet { PagePath = settings["ViewsFolder"], CurrentUser = user };

            // The do-while runs InitView once before any input is read, then one action for each
            // line of standard input until ReadLine returns null at end of input.
            var action = "InitView";
            do
            {
                // In a do-while, continue jumps to the loop condition, so a blank line is skipped
                // and the next line is read.
                if (action.Trim().Length == 0) continue;
                Console.WriteLine("> " + action);
                // Exceptions are caught so that one failing action does not end the session. A
                // successful result prints nothing.
                try
                {
                    var result = Dispatcher.Run(applet, action);
                    if (!result.IsSuccess) Console.WriteLine("result: " + result);
                }
                catch (Exception e)
                {
                    Console.WriteLine("exception: " + e);
                }
                // The state is printed after every action, including one that failed or threw.
                Print(applet);
            }
            while ((action = Console.ReadLine()) != null);
            return 0;
        }

        private static void Print(VisualApplet applet)
        {
            Console.WriteLine("view: " + (applet.Page == null ? "(closed)" : applet.ViewUrl + " (" + applet.Page.GetType().Name + ")"));
            if (applet.Page != null)
            {
                foreach (var command in applet.Page.Commands) Console.WriteLine("command: " + command);
            }
            foreach (var message in applet.Messages) Console.WriteLine(message);
            foreach (DictionaryEntry message in applet.ValidationMessages) Console.WriteLine("validation {0}: {1}", message.Key, message.Value);
            foreach (DictionaryEntry value in applet.ValuesSet) Console.WriteLine("value {0}: {1}", value.Key, value.Value);
            if (applet.SearchWindow != null) Console.WriteLine("search window: " + applet.SearchWindow);
            if (applet.Page != null) PrintGrids(applet.Page);
            // Nothing here clears ServerApplication.Log, so each call prints every entry logged so
            // far, including entries printed after earlier actions.
            foreach (var entry in ServerApplication.Log) Console.WriteLine("log: " + entry);
        }

        /// <summary>
        /// Walks the control tree depth first and prints the rows of each Grid whose HasNewData
        /// flag is set.
        /// </summary>
        private static void PrintGrids(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                var grid = control as Grid;
                if (grid != null && grid.HasNewData)
                {
                    // Clearing the flag means the same data is printed only once, until the grid
                    // sets the flag again.
                    grid.HasNewData = false;
                    Console.WriteLine("grid {0}:", grid.ID);
                    for (var i = 0; i < grid.Data.Rows.Count; i++)
                    {
                        Console.WriteLine("  {0}: {1}", i, string.Join(" | ", grid.Data.Rows[i].ItemArray));
                    }
                }
                // This recursion also runs for grids, so controls nested inside a grid are
                // searched too.
                PrintGrids(control);
            }
        }
    }
}
