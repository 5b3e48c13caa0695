/*
 * Wraps the application server: QueryCondition turns alternating names and values into a
 * Name/Value table, Execute sends a copy of such a table inside a new DataSet, and Security runs
 * the Security operation for the current operator.
 */
using System.Data;
using System.Windows.Forms;
using ZENLEREX.Server;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 公共函数:权限检查与应用服务器调用。
	/// </summary>
	public class CommonFunction
	{
		/// <summary>
		/// 当前操作员是否有该权限;没有时提示并返回false。
		/// </summary>
		public static bool Security(string rightCode)
		{
			DataSet outDataSet;
			if(Execute("Security", QueryCondition("UserCode", StaticVariable.OperationUserCode, "RightCode", rightCode), out outDataSet))
				return true;
			MessageWindow.Show(outDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}

		/// <summary>
		/// 由名称、值对组成的查询条件表(QueryCondition: Name, Value)。
		/// </summary>
		internal static DataTable QueryCondition(params string[] nameValues)
		{
			DataTable condition = new DataTable("QueryCondition");
			condition.Columns.Add("Name");
			condition.Columns.Add("Value");
			// Arguments pair up two at a time, so ("A", "1", "B", "2") gives the rows A/1 and B/2.
			for(int i = 0; i < nameValues.Length; i += 2)
				condition.Rows.Add(nameValues[i], nameValues[i + 1]);
			return condition;
		}

		/// <summary>
		/// 把查询条件交给应用服务器执行。
		/// </summary>
		internal static bool Execute(string operationCode, DataTable condition, out DataSet outDataSet)
		{
			DataSet input = new DataSet();
			// The table is copied because a DataTable may belong to only one DataSet, which leaves
			// the caller's table free to be sent again.
			input.Tables.Add(condition.Copy());
			return AppServer.Execute(operationCode, input, out outDataSet);
		}
	}
}
