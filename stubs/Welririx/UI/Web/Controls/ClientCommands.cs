// Stand-in for the Welririx framework (the host): the commands that a view sends to its client.
namespace Welririx.UI.Web.Controls
{
    using System.Collections;
    using System.Linq;

    public abstract class ClientCommand
    {
        protected ClientCommand(params object[] arguments)
        {
            this.Arguments = arguments;
        }

        public object[] Arguments { get; private set; }

        public override string ToString()
        {
            return this.GetType().Name + "(" + string.Join(", ", this.Arguments.Select(a => a is IEnumerable && !(a is string)
                ? "[" + string.Join(", ", ((IEnumerable)a).Cast<object>()) + "]" : a)) + ")";
        }
    }

    public class CmdAddTreeNode : ClientCommand
    {
        public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool isFinal = false) : base(treeId, parentNodeId, node, isFinal)
        {
        }
    }

    public class CmdNoMoreTreeNodes : ClientCommand
    {
        public CmdNoMoreTreeNodes(string treeId, string nodeId) : base(treeId, nodeId)
        {
        }
    }

    public class CmdResetNode : ClientCommand
    {
        public CmdResetNode(string treeId, string nodeId) : base(treeId, nodeId)
        {
        }
    }

    public class CmdAddTreeContextMenuCommands : ClientCommand
    {
        public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool replace, MenuCommand[] commands) : base(treeId, nodeId, replace, commands)
        {
        }
    }

    public class CmdSetInternalButtonDisabled : ClientCommand
    {
        public CmdSetInternalButtonDisabled(string buttonId, bool disabled) : base(buttonId, disabled)
        {
        }
    }

    public class CmdSwapView : ClientCommand
    {
        public CmdSwapView(string containerId, string url) : base(containerId, url)
        {
        }
    }

    public class CmdSwapControlContent : ClientCommand
    {
        public CmdSwapControlContent(string controlId, string content) : base(controlId, content)
        {
        }
    }
}
