// Stand-in for the application server, which cannot be had here: one Execute call by operation
// code, its data one DataSet kept in an XML file (DataFile), written after each change.
// Conditions come as Name/Value rows of a QueryCondition table; a failure returns an Exception
// table with a Message column as the output's first table.
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace ZENLEREX.Server
{
	public static class AppServer
	{
		private const string Bill = "Qc_ProductCheckOperate_";
		private const string Main = "Qc_ProductCheckOperateMain";
		private const string Sub = "Qc_ProductCheckOperateSub";
		private const string IdName = "ProductOperateMainID";

		/// <summary>
		/// The server's data; by default the seed's copy beside the program.
		/// </summary>
		public static string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.xml");

		public static bool Execute(string operationCode, DataSet input, out DataSet output)
		{
			output = new DataSet();
			try
			{
				DataSet data = new DataSet("ServerData");
				data.ReadXml(DataFile);
				if(Run(data, operationCode, input, output))
					data.WriteXml(DataFile, XmlWriteMode.WriteSchema);
				return true;
			}
			catch(Exception ex)
			{
				output = new DataSet();
				DataTable exception = output.Tables.Add("Exception");
				exception.Columns.Add("Message");
				exception.Rows.Add(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Carries out one operation; true when the data changed.
		/// </summary>
		private static bool Run(DataSet data, string operationCode, DataSet input, DataSet output)
		{
			string id = Value(input, IdName);
			switch(operationCode)
			{
				case Bill + "QueryOne":
					DataRow bill = Find(data, id, Value(input, "Page"));
					id = bill[IdName].ToString();
					Copy(output, "BillMainDataTable", data.Tables[Main], new[] { bill });
					Copy(output, "BillSubDataTable", data.Tables[Sub], Rows(data, Sub, IdName, id));
					return false;
				case Bill + "Insert":
				case Bill + "Update":
					id = input.Tables["BillMainDataTable"].Rows[0][IdName].ToString();
					if(operationCode == Bill + "Insert" && Rows(data, Main, IdName, id).Length > 0)
						throw new ApplicationException("单据" + id + "已存在！");
					if(operationCode == Bill + "Update")
						Remove(data, id);
					Store(data, Main, input.Tables["BillMainDataTable"], id);
					Store(data, Sub, input.Tables["BillSubDataTable"], id);
					Copy(output, "BillSubDataTable", data.Tables[Sub], Rows(data, Sub, IdName, id));
					return true;
				case Bill + "Delete":
					Remove(data, id);
					return true;
				case Bill + "Check":
					bill = Find(data, id, "");
					bill["Checker"] = Value(input, "Checker");
					bill["CheckDate"] = Value(input, "CheckDate");
					bill["CheckerName"] = Rows(data, "User", "UserCode", Value(input, "Checker")).Select(r => r["UserName"]).FirstOrDefault() ?? "";
					return true;
				case Bill + "AbandonCheck":
					bill = Find(data, id, "");
					bill["Checker"] = bill["CheckDate"] = bill["CheckerName"] = "";
					return true;
				case Bill + "Close":
				case Bill + "Open":
					Find(data, id, "")["ClosedownFlag"] = operationCode == Bill + "Close" ? "2" : "0";
					return true;
				case Bill + "AddQuery":
					DataTable items = output.Tables.Add("BillSubDataTable");
					foreach(string column in new[] { "CheckItemCode", "CheckItemName", "GetDataType", "CheckResult" })
						items.Columns.Add(column);
					foreach(DataRow item in Rows(data, "CheckOperateTypeItem", "CheckOperateTypeCode", Value(input, "CheckOperateTypeCode")))
						items.Rows.Add(item["CheckItemCode"], item["CheckItemName"], item["GetDataType"], "");
					return false;
				case "GetBillIdCode":
					string codeKey = Value(input, "Prefix") + Value(input, "CompanyCode") + DateTime.Parse(Value(input, "Date")).ToString("yyyyMM");
					DataTable idCode = output.Tables.Add("BillIdCode");
					idCode.Columns.Add("ID");
					idCode.Columns.Add("Code");
					idCode.Rows.Add(Value(input, "BillIdNumberCode") + NextNumber(data, Value(input, "BillIdNumberCode")).ToString("000000"),
						codeKey + NextNumber(data, codeKey).ToString("0000"));
					return true;
				case "Security":
					if(!Rows(data, "UserRight", "UserCode", Value(input, "UserCode")).Any(r => r["RightCode"].ToString() == Value(input, "RightCode")))
						throw new ApplicationException("您没有此项操作的权限！");
					return false;
				case "GetTable":
					DataTable table = data.Tables[Value(input, "TableName")];
					if(table == null)
						throw new ApplicationException("表" + Value(input, "TableName") + "不存在！");
					output.Tables.Add(table.Copy());
					return false;
				default:
					throw new ApplicationException("未知的操作" + operationCode + "！");
			}
		}

		private static string Value(DataSet input, string name)
		{
			DataTable condition = input.Tables["QueryCondition"];
			return condition == null ? "" : condition.Rows.Cast<DataRow>().Where(r => r["Name"].ToString() == name).Select(r => r["Value"].ToString()).FirstOrDefault() ?? "";
		}

		private static DataRow[] Rows(DataSet data, string table, string column, string value)
		{
			return data.Tables[table] == null ? new DataRow[0] : data.Tables[table].Rows.Cast<DataRow>().Where(r => r[column].ToString() == value).ToArray();
		}

		/// <summary>
		/// The bill of that ID, or with a page the first (Head), previous (Top), next (Down) or
		/// last (End) bill by ID order relative to it.
		/// </summary>
		private static DataRow Find(DataSet data, string id, string page)
		{
			DataRow[] bills = data.Tables[Main] == null ? new DataRow[0]
				: data.Tables[Main].Rows.Cast<DataRow>().OrderBy(r => r[IdName].ToString(), StringComparer.Ordinal).ToArray();
			Func<DataRow, int> compare = r => string.CompareOrdinal(r[IdName].ToString(), id);
			DataRow bill;
			switch(page)
			{
				case "Head": bill = bills.FirstOrDefault(); break;
				case "End": bill = bills.LastOrDefault(); break;
				case "Top": bill = bills.LastOrDefault(r => compare(r) < 0); break;
				case "Down": bill = bills.FirstOrDefault(r => compare(r) > 0); break;
				default: bill = bills.FirstOrDefault(r => compare(r) == 0); break;
			}
			if(bill == null)
				throw new ApplicationException("没有找到单据！");
			return bill;
		}

		private static void Remove(DataSet data, string id)
		{
			DataRow bill = Find(data, id, "");
			bill.Table.Rows.Remove(bill);
			foreach(DataRow row in Rows(data, Sub, IdName, id))
				row.Table.Rows.Remove(row);
		}

		private static void Store(DataSet data, string tableName, DataTable source, string id)
		{
			DataTable table = data.Tables[tableName] ?? data.Tables.Add(tableName);
			foreach(DataColumn column in source.Columns)
				if(!table.Columns.Contains(column.ColumnName))
					table.Columns.Add(column.ColumnName);
			if(!table.Columns.Contains(IdName))
				table.Columns.Add(IdName);
			foreach(DataRow row in source.Rows)
			{
				DataRow stored = table.NewRow();
				foreach(DataColumn column in source.Columns)
					stored[column.ColumnName] = row[column].ToString();
				stored[IdName] = id;
				table.Rows.Add(stored);
			}
		}

		private static void Copy(DataSet output, string name, DataTable source, DataRow[] rows)
		{
			DataTable table = source == null ? new DataTable() : source.Clone();
			table.TableName = name;
			foreach(DataRow row in rows)
				table.ImportRow(row);
			output.Tables.Add(table);
		}

		private static int NextNumber(DataSet data, string key)
		{
			DataTable numbers = data.Tables["RunningNumber"];
			if(numbers == null)
			{
				numbers = data.Tables.Add("RunningNumber");
				numbers.Columns.Add("NumberKey");
				numbers.Columns.Add("Number");
			}
			DataRow row = Rows(data, "RunningNumber", "NumberKey", key).FirstOrDefault() ?? numbers.Rows.Add(key, "0");
			row["Number"] = (int.Parse(row["Number"].ToString()) + 1).ToString();
			return int.Parse(row["Number"].ToString());
		}
	}
}
