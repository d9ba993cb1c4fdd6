// Stand-in for the Welririx framework (the host): its page and the controls that the views declare.
namespace Welririx.UI.Web.Controls
{
    using System.Collections;
    using System.Data;
    using System.Web.UI;
    using Welririx.Core;

    /// <summary>A view; the client commands queued for it wait here until the host sends them.</summary>
    public class Page : System.Web.UI.Page
    {
        public readonly ArrayList Commands = new ArrayList();

        public Result AddCommand(ClientCommand command)
        {
            this.Commands.Add(command);
            return Result.Success;
        }
    }

    public class GroupBox : Control
    {
    }

    public class Splitter : Control
    {
    }

    public class UserControlContainer : Control
    {
    }

    public class NavigationBar : Control
    {
    }

    public class Button : Control
    {
    }

    public class Tree : Control
    {
    }

    public class Grid : Control
    {
        public DataTable Data { get; private set; }

        /// <summary>Whether the data wait to be sent to the client.</summary>
        public bool HasNewData { get; set; }

        public void AddData(DataTable table, bool append)
        {
            if (append && this.Data != null) this.Data.Merge(table); else this.Data = table;
            this.HasNewData = true;
        }
    }

    /// <summary>A menu entry that calls the applet's handler of that name.</summary>
    public class MenuCommand : Control
    {
        public MenuCommand()
        {
        }

        public MenuCommand(string text, string handler)
        {
            this.Text = text;
            this.Handler = handler;
        }

        public string Text { get; set; }
        public string Handler { get; set; }

        public override string ToString()
        {
            return this.Text + " -> " + this.Handler;
        }
    }

    public class TreeNodeWeb
    {
        public TreeNodeWeb(string id, string text)
        {
            this.Id = id;
            this.Text = text;
        }

        public string Id { get; private set; }
        public string Text { get; private set; }
        public bool HasCheckBox { get; set; }
        public bool MightHaveChildren { get; set; }
        public bool IsSortedByText { get; set; }

        public override string ToString()
        {
            return string.Format("{0} \"{1}\"", this.Id, this.Text);
        }
    }

    /// <summary>The posted value of a tree: the node acted on and the checked nodes.</summary>
    public class TreeSelectionState
    {
        public string ActionNodeId { get; set; }
        public ArrayList SelectedNodeIds { get; } = new ArrayList();
    }
}
