// Stand-in for the Welririx framework (the host): posts a view's values and calls the applet's handler.
namespace Welririx.UI.Web
{
    using System;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using Welririx.Core;
    using Welririx.UI.Web.Controls;

    public static class Dispatcher
    {
        /// <summary>
        /// Runs one action: "pick KEY" answers the open search window; "HANDLER [ID=VALUE ...]" posts
        /// the values and calls the applet's public handler. A tree's value is NODE[,NODE...] (the
        /// first is acted on, all are checked), a grid's is ROW[,ROW...] (the selected rows) or
        /// ROW:COLUMN=TEXT (an edited cell); source=ID names the control that posts; any other
        /// value is the text of its control.
        /// </summary>
        public static Result Run(VisualApplet applet, string action)
        {
            var words = action.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            applet.PostedValues.Clear();
            applet.Messages.Clear();
            applet.ValidationMessages.Clear();
            applet.ValuesSet.Clear();
            applet.VContext.SourceID = null;
            if (applet.Page != null) applet.Page.Commands.Clear();
            ServerApplication.Log.Clear();

            if (words[0] == "pick") return applet.AnswerSearchWindow(int.Parse(words[1]));
            for (var i = 1; i < words.Length; i++)
            {
                var pair = words[i].Split(new[] { '=' }, 2);
                if (pair[0] == "source") applet.VContext.SourceID = pair[1];
                else applet.PostedValues[pair[0]] = Posted(applet, pair[0], pair[1]);
            }

            var handler = applet.GetType().GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (handler == null) return new Result("Dispatcher", -1, ResultSeverity.Error, "The applet has no handler " + words[0]);
            try
            {
                return handler.Invoke(applet, null) as Result ?? Result.Success;
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static object Posted(VisualApplet applet, string id, string text)
        {
            var control = applet.FindControl(id);
            var values = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (control is Tree)
            {
                var tree = new TreeSelectionState { ActionNodeId = values[0] };
                tree.SelectedNodeIds.AddRange(values);
                return tree;
            }
            var grid = control as Grid;
            if (grid == null) return text;
            var state = new GridState(grid);
            var edit = text.Split(new[] { ':' }, 2);
            if (edit.Length == 2)
            {
                var cell = edit[1].Split(new[] { '=' }, 2);
                var row = state.RowAt(int.Parse(edit[0]));
                row.Cells[cell[0]].Value = cell[1];
                state.UpdatedRows.Add(row);
            }
            else
            {
                foreach (var index in values) state.SelectedRows.Add(state.RowAt(int.Parse(index)));
            }
            return state;
        }
    }
}
