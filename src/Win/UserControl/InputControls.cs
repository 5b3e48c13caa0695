/*
 * Control types that FrmBill creates per style field, with no added behaviour, and GridInput,
 * whose GridDataSource reads and writes the grid's DataSource as a DataTable.
 */
using System.Data;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据输入文本框。
	/// </summary>
	public class MyInputText : TextBox
	{
	}

	public class InputText : MyInputText
	{
	}

	public class InputComboBox : ComboBox
	{
	}

	public class InputCheckBox : CheckBox
	{
	}

	/// <summary>
	/// 单据明细表格;列由样式建立,绑定的表只提供数据。
	/// </summary>
	public class GridInput : C1FlexGrid
	{
		public DataTable GridDataSource
		{
			get { return (DataTable)DataSource; }
			set { DataSource = value; }
		}
	}
}
