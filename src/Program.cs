/*
 * Sets the operator code from the first argument, else "admin", looks its name up in the server's
 * User table, then runs Qc_ProductCheckOperateBill.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Qc
{
	/// <summary>
	/// 启动:以第一个参数为操作员(默认admin)打开产品检验操作单。
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			StaticVariable.OperationUserCode = args.Length > 0 ? args[0] : "admin";
			DataSet users;
			// A failed lookup leaves the name at its initial empty value.
			if(CommonFunction.Execute("GetTable", CommonFunction.QueryCondition("TableName", "User"), out users))
				StaticVariable.OperationUserName = users.Tables[0].Rows.Cast<DataRow>()
					.Where(r => r["UserCode"].ToString() == StaticVariable.OperationUserCode)
					.Select(r => r["UserName"].ToString()).FirstOrDefault() ?? "";
			Application.EnableVisualStyles();
			Application.Run(new Qc_ProductCheckOperateBill());
		}
	}
}
