/*
 * Builds a bill form from a style file: OnLoad reads it, places a label and input for each Field
 * row three to a row, and adds a grid with one column per GridColumn row. Setting OperationState
 * locks or unlocks the inputs and raises OperationStateChange. GetBillData gathers inputs and grid
 * into a DataSet and BillBrowseData puts one back. The server methods keep QueryCondition on the
 * current bill's key, so saving, deleting and paging move it. Inputs are found again by name.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据基础窗体:按样式建立输入控件与明细表格,管理操作状态,经应用服务器存取单据。
	/// </summary>
	public class FrmBill : Form
	{
		public enum OperationStateType { Browse, Append, Edit }

		/// <summary>
		/// Derived forms add their buttons here; OnLoad gives every button one common size.
		/// </summary>
		protected ToolBar toolBarBase;
		protected ImageList imageListBase;

		/// <summary>
		/// Raised after each assignment to OperationState, even when the value is unchanged.
		/// </summary>
		public event EventHandler OperationStateChange;
		public event EventHandler InputTextTextChangedLeave;

		public string BillCodeObjectCode { get; set; }
		public string BillIdNumberCode { get; set; }
		public string BillIDObjectCode { get; set; }
		public string CheckObjectCode { get; set; }
		public string GetKyYearPeriodDateObjectCode { get; set; }
		public string InputTextStylesCode { get; set; }
		/// <summary>
		/// Name of the key field; the current condition is built from it and read from a bill's
		/// main row.
		/// </summary>
		public string QueryConditionObjectCode { get; set; }
		public string ServerAbandonCheckOperationObjectCode { get; set; }
		public string ServerCheckOperationObjectCode { get; set; }
		public string ServerDelOperationObjectCode { get; set; }
		public string ServerInsertOperationObjectCode { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }
		public string ServerUpdateOperationObjectCode { get; set; }
		public string GridInputName { get; set; } = "Grid";

		/// <summary>
		/// 以复制方式打开。
		/// </summary>
		public bool Copy { get; set; }

		/// <summary>
		/// 当前单据的查询条件(Name, Value);无单据时为null。
		/// </summary>
		public DataTable QueryCondition { get; set; }

		private int operationState = (int)OperationStateType.Browse;
		/// <summary>
		/// Null until OnLoad; setting OperationState, or reading or filling the bill, before the
		/// form loads throws.
		/// </summary>
		private DataTable fieldStyle;

		public FrmBill()
		{
			KeyPreview = true;
			imageListBase = new ImageList();
			toolBarBase = new ToolBar();
			toolBarBase.Dock = DockStyle.Top;
			toolBarBase.ImageList = imageListBase;
			Controls.Add(toolBarBase);
		}

		/// <summary>
		/// 操作状态;只有新增、修改状态下非只读的输入可编辑。
		/// </summary>
		public int OperationState
		{
			get { return operationState; }
			set
			{
				operationState = value;
				EnableInputs();
				if(value == (int)OperationStateType.Append)
				{
					// Inputs are reset first; resetting after the date would overwrite the date
					// with its default.
					BillInputControlResume();
					// Throws if no control has that name.
					FindControl(GetKyYearPeriodDateObjectCode).Text = StaticVariable.NewDateTime.ToString("yyyy-MM-dd");
				}
				if(OperationStateChange != null)
					OperationStateChange(this, EventArgs.Empty);
			}
		}

		private void EnableInputs()
		{
			bool edit = operationState != (int)OperationStateType.Browse;
			foreach(DataRow field in fieldStyle.Rows)
			{
				Control input = FindControl(field["Name"].ToString());
				bool enabled = edit && field["ReadOnly"].ToString() != "1";
				if(input is TextBox)
					((TextBox)input).ReadOnly = !enabled;
				else
					input.Enabled = enabled;
			}
			foreach(DataGridViewColumn column in Grid.Columns)
				column.ReadOnly = !edit || (bool)column.Tag;
		}

		private GridInput Grid
		{
			get { return (GridInput)FindControl(GridInputName); }
		}

		/// <summary>
		/// 按样式(Styles/样式代码.xml)建立标签、输入控件与表格。
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			DataSet style = new DataSet();
			style.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Styles", InputTextStylesCode + ".xml"));
			// Field rows need Name, Caption, Type, ReadOnly, Required and DefaultValue, and combo
			// fields also ListTable; GridColumn rows need Name, Caption and ReadOnly.
			fieldStyle = style.Tables["Field"];
			// Windows widens toolbar buttons to their text; Mono keeps ButtonSize as it is set.
			Size buttonSize = toolBarBase.ButtonSize;
			foreach(ToolBarButton button in toolBarBase.Buttons)
			{
				Size text = TextRenderer.MeasureText(button.Text, toolBarBase.Font);
				// Text of 40 by 15 with 16-pixel-high images needs at least 48 by 39; the largest
				// width and height over all buttons win.
				buttonSize = new Size(Math.Max(buttonSize.Width, text.Width + 8), Math.Max(buttonSize.Height, text.Height + imageListBase.ImageSize.Height + 8));
			}
			toolBarBase.ButtonSize = buttonSize;
			int top = toolBarBase.Bottom + 8;
			for(int i = 0; i < fieldStyle.Rows.Count; i++)
			{
				DataRow field = fieldStyle.Rows[i];
				Label label = new Label();
				label.Text = field["Caption"].ToString();
				label.TextAlign = ContentAlignment.MiddleRight;
				// Three fields to a row, 224 pixels apart and 28 high: field 4 sits in column 1,
				// row 1, at x 228 and top + 28, and its input ends at x 444.
				label.SetBounds(4 + i % 3 * 224, top + i / 3 * 28, 80, 22);
				Control input = NewInput(field);
				// Every later FindControl lookup uses this style name.
				input.Name = field["Name"].ToString();
				input.SetBounds(label.Right + 4, label.Top, 132, 22);
				Controls.Add(label);
				Controls.Add(input);
			}
			GridInput grid = new GridInput();
			grid.Name = GridInputName;
			foreach(DataRow gridColumn in style.Tables["GridColumn"].Rows)
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.Name = column.DataPropertyName = gridColumn["Name"].ToString();
				column.HeaderText = gridColumn["Caption"].ToString();
				column.Tag = gridColumn["ReadOnly"].ToString() == "1";
				grid.Columns.Add(column);
			}
			// Rows round up: 7 fields give (7 + 2) / 3 = 3 rows, so the grid starts 88 pixels
			// lower.
			top += (fieldStyle.Rows.Count + 2) / 3 * 28 + 4;
			grid.SetBounds(8, top, ClientSize.Width - 16, ClientSize.Height - top - 8);
			grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(grid);
			// Defaults and enabled states are set before base.OnLoad raises Load, so Load handlers
			// see a built and reset form.
			BillInputControlResume();
			EnableInputs();
			base.OnLoad(e);
		}

		private Control NewInput(DataRow field)
		{
			switch(field["Type"].ToString())
			{
				case "InputComboBox":
					InputComboBox combo = new InputComboBox();
					combo.DropDownStyle = ComboBoxStyle.DropDownList;
					DataSet list;
					// The list comes from GetTable on ListTable, with its first column as value
					// and its second as display; a failed call leaves the list empty without a
					// message.
					if(PublicServerOperation("GetTable", CommonFunction.QueryCondition("TableName", field["ListTable"].ToString()), out list))
					{
						combo.ValueMember = list.Tables[0].Columns[0].ColumnName;
						combo.DisplayMember = list.Tables[0].Columns[1].ColumnName;
						combo.DataSource = list.Tables[0];
					}
					return combo;
				case "InputCheckBox":
					return new InputCheckBox();
				default:
					InputText text = new InputText();
					text.Leave += new EventHandler(InputText_Leave);
					return text;
			}
		}

		/// <summary>
		/// 用户改过文本的输入框失去焦点时引发InputTextTextChangedLeave;程序赋值不算。
		/// </summary>
		private void InputText_Leave(object sender, EventArgs e)
		{
			MyInputText text = (MyInputText)sender;
			if(!text.Modified)
				return;
			// Cleared so that one edit raises the event once, not again on every later leave.
			text.Modified = false;
			if(InputTextTextChangedLeave != null)
				InputTextTextChangedLeave(text, e);
		}

		public Control FindControl(string name)
		{
			Control[] found = Controls.Find(name, true);
			return found.Length > 0 ? found[0] : null;
		}

		private static string GetValue(Control input)
		{
			// No selection gives an empty string, since Convert.ToString turns null into "".
			if(input is ComboBox)
				return Convert.ToString(((ComboBox)input).SelectedValue);
			if(input is CheckBox)
				return ((CheckBox)input).Checked ? "1" : "0";
			return input.Text;
		}

		private static void SetValue(Control input, string value)
		{
			ComboBox combo = input as ComboBox;
			// An empty value selects the first item, or nothing when the list is empty.
			if(combo != null && value == "")
				combo.SelectedIndex = combo.Items.Count > 0 ? 0 : -1;
			else if(combo != null)
				combo.SelectedValue = value;
			else if(input is CheckBox)
				((CheckBox)input).Checked = value == "1";
			else
				input.Text = value;
		}

		/// <summary>
		/// 单据数据:BillMainDataTable(各字段一行)与BillSubDataTable(表格各行)。
		/// </summary>
		public DataSet GetBillData
		{
			get
			{
				DataSet bill = new DataSet();
				DataTable main = bill.Tables.Add("BillMainDataTable");
				foreach(DataRow field in fieldStyle.Rows)
					main.Columns.Add(field["Name"].ToString());
				main.Rows.Add(fieldStyle.Rows.Cast<DataRow>().Select(field => GetValue(FindControl(field["Name"].ToString()))).ToArray());
				GridInput grid = Grid;
				// EndEdit commits the open cell and EndCurrentEdit pushes the pending row into the
				// DataTable, so the copy holds what was just typed.
				grid.EndEdit();
				if(grid.GridDataSource != null)
					grid.BindingContext[grid.GridDataSource].EndCurrentEdit();
				// Copied so the result can join the new DataSet even when the bound table already
				// belongs to another one, such as a server reply.
				DataTable sub = grid.GridDataSource == null ? new DataTable() : grid.GridDataSource.Copy();
				sub.TableName = "BillSubDataTable";
				bill.Tables.Add(sub);
				return bill;
			}
		}

		public void BillBrowseData(DataSet billData, bool copy)
		{
			// Every style field needs a column of the same name in the main table, or the indexer
			// throws.
			DataRow main = billData.Tables["BillMainDataTable"].Rows[0];
			foreach(DataRow field in fieldStyle.Rows)
				SetValue(FindControl(field["Name"].ToString()), main[field["Name"].ToString()].ToString());
			Grid.GridDataSource = billData.Tables["BillSubDataTable"];
		}

		public void BillInputControlResume()
		{
			foreach(DataRow field in fieldStyle.Rows)
				SetValue(FindControl(field["Name"].ToString()), field["DefaultValue"].ToString());
			Grid.GridDataSource = new DataTable();
		}

		public bool BillDataValidity()
		{
			foreach(DataRow field in fieldStyle.Rows)
			{
				Control input = FindControl(field["Name"].ToString());
				// Stops at the first Required field, in style order, whose trimmed value is empty;
				// an unselected combo counts as empty.
				if(field["Required"].ToString() == "1" && GetValue(input).Trim() == "")
				{
					MessageWindow.Show(field["Caption"] + "不能为空！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					input.Focus();
					return false;
				}
			}
			return true;
		}

		#region 服务器操作
		public bool QueryOperation(string operationCode, out DataSet outDataSet)
		{
			outDataSet = null;
			return QueryCondition != null && CommonFunction.Execute(operationCode, QueryCondition, out outDataSet);
		}

		public bool SaveOperation(string operationCode, DataSet billData, out DataSet outDataSet)
		{
			if(!ZENLEREX.Server.AppServer.Execute(operationCode, billData, out outDataSet))
				return false;
			// On success the condition follows the saved bill's key; on failure it stays as it
			// was.
			QueryCondition = CommonFunction.QueryCondition(QueryConditionObjectCode, billData.Tables["BillMainDataTable"].Rows[0][QueryConditionObjectCode].ToString());
			return true;
		}

		/// <summary>
		/// 删除当前单据,条件移到下一张,没有则上一张,都没有则为null。
		/// </summary>
		public bool DeleteOperation(string operationCode, out DataSet outDataSet)
		{
			if(!CommonFunction.Execute(operationCode, QueryCondition, out outDataSet))
				return false;
			// With bills A, B and C, deleting B moves to C, and deleting C after that falls back
			// to A.
			if(!DownPage() && !TopPage())
				QueryCondition = null;
			return true;
		}

		public bool CheckOperation(string operationCode, DataTable queryTable, out DataSet outDataSet)
		{
			return PublicServerOperation(operationCode, queryTable, out outDataSet);
		}

		public bool PublicServerOperation(string operationCode, DataTable queryTable, out DataSet outDataSet)
		{
			return CommonFunction.Execute(operationCode, queryTable, out outDataSet);
		}

		public bool HeadPage()
		{
			return MovePage("Head");
		}

		public bool EndPage()
		{
			return MovePage("End");
		}

		public bool TopPage()
		{
			return MovePage("Top");
		}

		public bool DownPage()
		{
			return MovePage("Down");
		}

		/// <summary>
		/// 相对当前单据定位首张(Head)、上张(Top)、下张(Down)或末张(End);找到时移动查询条件。
		/// </summary>
		private bool MovePage(string page)
		{
			// The key is the Value of the first condition row, or empty when no bill is shown.
			string id = QueryCondition == null ? "" : QueryCondition.Rows[0]["Value"].ToString();
			DataSet found;
			// When the server finds no such bill the call fails and the condition stays, so paging
			// stops at the first and last bill.
			if(!CommonFunction.Execute(ServerQueryOperationObjectCode, CommonFunction.QueryCondition(QueryConditionObjectCode, id, "Page", page), out found))
				return false;
			QueryCondition = CommonFunction.QueryCondition(QueryConditionObjectCode, found.Tables["BillMainDataTable"].Rows[0][QueryConditionObjectCode].ToString());
			return true;
		}

		/// <summary>
		/// 取新单据ID(编号代码+流水号)与编码(前缀+公司+年月+当月流水号)。
		/// </summary>
		public bool GetBillIdCode(string companyCode, string billIdNumberCode, string date, string prefix, bool copy, out string id, out string code)
		{
			id = code = null;
			DataSet result;
			if(!CommonFunction.Execute("GetBillIdCode", CommonFunction.QueryCondition("CompanyCode", companyCode, "BillIdNumberCode", billIdNumberCode, "Date", date, "Prefix", prefix), out result))
			{
				MessageWindow.Show(result.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// The ID and Code come from the first row of the first table of the reply.
			id = result.Tables[0].Rows[0]["ID"].ToString();
			code = result.Tables[0].Rows[0]["Code"].ToString();
			return true;
		}
		#endregion

		/// <summary>
		/// F1:列出各可见按钮的文字与提示。
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// KeyPreview, set in the constructor, lets the form see F1 before the focused input
			// does.
			if(e.KeyCode == Keys.F1)
			{
				StringBuilder help = new StringBuilder();
				foreach(ToolBarButton button in toolBarBase.Buttons)
					if(button.Visible && button.Style != ToolBarButtonStyle.Separator)
						help.AppendLine(button.Text + "  " + button.ToolTipText);
				MessageWindow.Show(help.ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			base.OnKeyDown(e);
		}
	}
}
