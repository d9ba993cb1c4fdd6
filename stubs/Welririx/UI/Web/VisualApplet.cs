// Stand-in for the Welririx framework (the host): an applet that shows views and answers their posts.
namespace Welririx.UI.Web
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.UI.Web.Controls;
    using Welririx.UI.Web.Events;

    public class ViewContext
    {
        /// <summary>The ID of the control that raised the post.</summary>
        public string SourceID { get; set; }
    }

    public abstract class VisualApplet
    {
        private readonly Hashtable state = new Hashtable();
        internal readonly Hashtable PostedValues = new Hashtable();

        /// <summary>The message and error boxes, the validation messages by control and the values set, kept for the host to show.</summary>
        public readonly ArrayList Messages = new ArrayList();
        public readonly SortedList ValidationMessages = new SortedList();
        public readonly SortedList ValuesSet = new SortedList();

        public string Name { get { return this.GetType().Name; } }

        /// <summary>The folder of the applet's views.</summary>
        public string PagePath { get; set; }

        public IAccessUser CurrentUser { get; set; }

        /// <summary>The view now shown, and its file.</summary>
        public Controls.Page Page { get; private set; }
        public string ViewUrl { get; private set; }

        public ViewContext VContext { get; } = new ViewContext();

        /// <summary>The open search window and the handler that its answer goes to.</summary>
        public string SearchWindow { get; private set; }
        private SearchReturnHandler searchReturn;

        protected abstract string PageUrl { get; }

        public abstract Result InitView();

        protected virtual Result InitialLoad()
        {
            return Result.Success;
        }

        protected virtual void CleanUpStateSettings()
        {
        }

        public object GetStateValue(string key)
        {
            return this.state[key];
        }

        public void SaveStateValue(string key, object value)
        {
            this.state[key] = value;
        }

        public void ClearStateValue(string key)
        {
            this.state.Remove(key);
        }

        public object GetControlValue(string id)
        {
            return this.PostedValues[id];
        }

        /// <summary>The posted value of the first control whose ID contains the text.</summary>
        public object GetControlValueContaining(string idPart)
        {
            foreach (DictionaryEntry posted in this.PostedValues)
            {
                if (((string)posted.Key).Contains(idPart)) return posted.Value;
            }
            return null;
        }

        public Result SetControlValue(string id, object value)
        {
            this.PostedValues[id] = value;
            this.ValuesSet[id] = value;
            return Result.Success;
        }

        public void OpenMessageBox(string message)
        {
            this.Messages.Add("message: " + message);
        }

        public void OpenErrorBox(Exception e)
        {
            this.Messages.Add("error: " + e.Message);
        }

        public void OpenErrorBox(Result result)
        {
            this.Messages.Add("error: " + result);
        }

        public void SetValidationMessage(string id, string message)
        {
            this.ValidationMessages[id] = message;
        }

        public void LoadLocalString(ref string text, string key, params object[] args)
        {
            text = ServerApplication.Strings.LoadLocalString(key, this, args);
        }

        public object NewComponent(string typeName, IAccessUser user)
        {
            return ServerApplication.NewComponent(typeName, user);
        }

        public void OpenGenericSearchWindow(SearchReturnHandler returnHandler, bool modal, bool singleSelection, string componentType, string displayField)
        {
            this.searchReturn = returnHandler;
            this.SearchWindow = componentType + " by " + displayField;
        }

        /// <summary>The search window returns the record chosen, as a grid state with its key.</summary>
        public Result AnswerSearchWindow(object key)
        {
            var handler = this.searchReturn;
            this.searchReturn = null;
            this.SearchWindow = null;
            if (handler == null) return new Result(this, -1, ResultSeverity.Error, "No search window is open.");
            return handler(new GridState(null) { SelectedKey = key });
        }

        /// <summary>Shows the view: its page is created and loaded, then the applet's InitialLoad runs.</summary>
        public Result SetViewPage(string url, bool validate)
        {
            this.Page = (Controls.Page)LoadView(url, typeof(Controls.Page));
            this.ViewUrl = url;
            return this.InitialLoad();
        }

        /// <summary>Loads a user control into the container and tells the client to swap it in.</summary>
        public Result SwapView(string containerId, string url, out CmdSwapView command)
        {
            var container = this.FindControl(containerId);
            container.Controls.Clear();
            container.Controls.Add(LoadView(url, typeof(UserControl)));
            command = new CmdSwapView(containerId, url);
            return this.Page.AddCommand(command);
        }

        public Result CloseView()
        {
            this.Page = null;
            this.ViewUrl = null;
            this.CleanUpStateSettings();
            return Result.Success;
        }

        public Control FindControl(string id)
        {
            return this.Page == null ? null : Find(this.Page, id);
        }

        private static Control Find(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                var found = child.ID == id ? child : Find(child, id);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Creates the view from its markup: the class that it inherits, else the default; each
        /// control that it declares, by its tag and ID, bound to the view's field of that name;
        /// then raises the view's Init and Load.
        /// </summary>
        private static Control LoadView(string url, Type defaultType)
        {
            var markup = File.ReadAllText(url);
            var inherits = Regex.Match(markup, "Inherits=\"([^\"]+)\"");
            var view = (Control)Activator.CreateInstance(inherits.Success ? ServerApplication.FindType(inherits.Groups[1].Value) : defaultType);
            var prefixes = new Hashtable();
            foreach (Match register in Regex.Matches(markup, "TagPrefix=\"(\\w+)\"\\s+Namespace=\"([\\w.]+)\""))
            {
                prefixes[register.Groups[1].Value] = register.Groups[2].Value;
            }
            foreach (Match tag in Regex.Matches(markup, "<(\\w+):(\\w+)[^>]*\\sid=\"(\\w+)\"", RegexOptions.IgnoreCase))
            {
                var control = (Control)Activator.CreateInstance(ServerApplication.FindType(prefixes[tag.Groups[1].Value] + "." + tag.Groups[2].Value));
                control.ID = tag.Groups[3].Value;
                view.Controls.Add(control);
                var field = view.GetType().GetField(control.ID, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) field.SetValue(view, control);
            }
            foreach (var step in new[] { "OnInit", "OnLoad" })
            {
                typeof(Control).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { EventArgs.Empty });
            }
            return view;
        }
    }
}
