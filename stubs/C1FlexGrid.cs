// Stand-in for the ComponentOne FlexGrid (C1.Win.C1FlexGrid), which no package registry serves:
// a DataGridView with only the members this client calls, in the grid's own row numbering
// (data rows start after Rows.Fixed header rows).
using System;
using System.Data;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	public enum AllowMergingEnum { None, RestrictCols }

	public class RowColEventArgs : EventArgs
	{
		public int Row;
		public int Col;
		public bool Cancel;

		public RowColEventArgs(int row, int col)
		{
			Row = row;
			Col = col;
		}
	}

	public delegate void RowColEventHandler(object sender, RowColEventArgs e);

	public class RowCollection
	{
		private readonly C1FlexGrid grid;

		internal RowCollection(C1FlexGrid grid)
		{
			this.grid = grid;
		}

		public int Fixed { get; set; } = 1;

		/// <summary>
		/// Header rows included; setting a smaller count drops the bound table's last rows.
		/// </summary>
		public int Count
		{
			get { return Fixed + grid.RowCount; }
			set
			{
				DataTable table = grid.DataSource as DataTable;
				while(table != null && table.Rows.Count > Math.Max(value - Fixed, 0))
					table.Rows.RemoveAt(table.Rows.Count - 1);
			}
		}
	}

	public class C1FlexGrid : DataGridView
	{
		private readonly RowCollection rows;

		public event RowColEventHandler BeforeEdit;

		public C1FlexGrid()
		{
			rows = new RowCollection(this);
			AutoGenerateColumns = false;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
		}

		public AllowMergingEnum AllowMerging { get; set; }

		public new RowCollection Rows
		{
			get { return rows; }
		}

		public DataGridViewColumnCollection Cols
		{
			get { return Columns; }
		}

		public object this[int row, string colName]
		{
			get { return base.Rows[row - rows.Fixed].Cells[colName].Value; }
		}

		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			RowColEventArgs args = new RowColEventArgs(e.RowIndex + rows.Fixed, e.ColumnIndex);
			if(BeforeEdit != null)
				BeforeEdit(this, args);
			e.Cancel = args.Cancel;
			base.OnCellBeginEdit(e);
		}
	}
}
