/*
 * The operator fields stay empty until Main fills them; NewDateTime reads the local clock afresh
 * on each access.
 */
using System;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统静态变量:消息标题、当前操作员。
	/// </summary>
	public class StaticVariable
	{
		public static string MessageBoxTitle = "系统提示";
		public static string OperationUserCode = "";
		public static string OperationUserName = "";

		public static DateTime NewDateTime
		{
			get { return DateTime.Now; }
		}
	}
}
