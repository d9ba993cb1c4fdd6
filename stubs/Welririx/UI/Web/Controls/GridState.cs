// Stand-in for the Welririx framework (the host): the posted value of a grid.
namespace Welririx.UI.Web.Controls
{
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// The grid's data, the rows selected and the rows edited on the client, each with its cells by
    /// column name, or the key that a search window returns.
    /// </summary>
    public class GridState
    {
        public class GridCell
        {
            public object Value { get; set; }
        }

        public class GridRow
        {
            public readonly Dictionary<string, GridCell> Cells = new Dictionary<string, GridCell>();
        }

        private readonly Grid grid;

        public GridState(Grid grid)
        {
            this.grid = grid;
        }

        public string ID { get { return this.grid.ID; } }
        public DataView Data { get { return this.grid.Data.DefaultView; } }
        public object SelectedKey { get; set; }
        public List<GridRow> SelectedRows { get; } = new List<GridRow>();
        public List<GridRow> UpdatedRows { get; } = new List<GridRow>();

        /// <summary>The row at the index of the grid's data, as the client posts it.</summary>
        public GridRow RowAt(int index)
        {
            var row = new GridRow();
            foreach (DataColumn column in this.Data.Table.Columns)
            {
                row.Cells[column.ColumnName] = new GridCell { Value = this.Data[index][column.ColumnName] };
            }
            return row;
        }

        /// <summary>The edits become the grid's data.</summary>
        public void AcceptEdits()
        {
            this.Data.Table.AcceptChanges();
            this.UpdatedRows.Clear();
        }

        /// <summary>Sends the grid's data to the client again.</summary>
        public void Refresh(bool keepSelection)
        {
            this.grid.HasNewData = true;
        }
    }
}
