/*
 * Drives the bill form end to end under xUnit, which builds a new instance, and so a new form and
 * data file, for every test. The server's data file is a temporary copy of the seed and is deleted
 * on Dispose. Buttons are pressed by invoking the form's private toolBarBase_ButtonClick, and
 * typing sets Text and Modified and then calls OnLeave. A timer answers each visible
 * MessageBoxForm with the answer field and records its text, so modal boxes don't stall a test and
 * tests can assert on the messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Qc;
using ZENLEREX.Server;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Qc.Tests
{
	/// <summary>
	/// Opens the bill form on a fresh copy of the server's seed data and answers its message
	/// boxes, recording their texts.
	/// </summary>
	public class BillFormTests : IDisposable
	{
		private readonly Qc_ProductCheckOperateBill form;
		/// <summary>
		/// A WinForms timer ticks on the UI thread, so it still fires while a modal message box
		/// runs its own loop.
		/// </summary>
		private readonly Timer answerer = new Timer();
		private readonly List<string> messages = new List<string>();
		/// <summary>
		/// Tests set this to No to turn down a confirmation.
		/// </summary>
		private DialogResult answer = DialogResult.Yes;

		public BillFormTests()
		{
			AppServer.DataFile = Path.GetTempFileName();
			// A per-test copy keeps saves away from the seed; overwrite is needed because
			// GetTempFileName has already made the file.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.xml"), AppServer.DataFile, true);
			StaticVariable.OperationUserCode = "admin";
			StaticVariable.OperationUserName = "系统管理员";
			answerer.Interval = 50;
			answerer.Tick += delegate
			{
				foreach(Form open in Application.OpenForms)
					if(open.GetType().Name == "MessageBoxForm" && open.Visible)
					{
						// Reads the box's private msgbox_text field; a box type without that field
						// makes this throw.
						messages.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
						// Setting DialogResult closes the modal box; one box is handled per tick.
						open.DialogResult = answer;
						return;
					}
			};
			answerer.Start();
			form = new Qc_ProductCheckOperateBill();
			form.Show();
			// Show runs OnLoad, and DoEvents lets queued messages run before the test starts.
			Application.DoEvents();
		}

		public void Dispose()
		{
			answerer.Dispose();
			form.Dispose();
			File.Delete(AppServer.DataFile);
		}

		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Clicks a toolbar button by its tag, through the form's own click handler.
		/// </summary>
		private void Click(string tag)
		{
			ToolBar toolBar = (ToolBar)typeof(FrmBill).GetField("toolBarBase", Private).GetValue(form);
			foreach(ToolBarButton button in toolBar.Buttons)
				if(tag.Equals(button.Tag))
					typeof(Qc_ProductCheckOperateBill).GetMethod("toolBarBase_ButtonClick", Private).Invoke(form, new object[] { toolBar, new ToolBarButtonClickEventArgs(button) });
			Application.DoEvents();
		}

		/// <summary>
		/// Types into a field and leaves it.
		/// </summary>
		private void Type(string name, string text)
		{
			TextBox box = (TextBox)form.FindControl(name);
			box.Text = text;
			// Modified stands in for a user edit, since FrmBill's leave handler ignores boxes not
			// marked modified.
			box.Modified = true;
			// OnLeave raises Leave, which reaches InputText_Leave.
			typeof(Control).GetMethod("OnLeave", Private).Invoke(box, new object[] { EventArgs.Empty });
		}

		private string Field(string name)
		{
			return form.FindControl(name).Text;
		}

		private bool Enabled(string button)
		{
			return ((ToolBarButton)typeof(Qc_ProductCheckOperateBill).GetField(button, Private).GetValue(form)).Enabled;
		}

		private DataGridView Grid
		{
			get { return (DataGridView)form.FindControl("Grid"); }
		}

		/// <summary>
		/// Adds and saves a bill of inspection type 01 for the material; returns its ID.
		/// </summary>
		private string NewBill(string material)
		{
			Click("AddButton");
			Type("MaterialCode", material);
			Type("CheckOperateTypeCode", "01");
			Click("SaveButton");
			// Assumes the save succeeded; the key field then holds the new bill's ID.
			return Field("ProductOperateMainID");
		}

		[Fact]
		public void OpensInBrowseWithFieldsAndGrid()
		{
			Assert.Equal((int)FrmBill.OperationStateType.Browse, form.OperationState);
			Assert.NotNull(form.FindControl("MaterialCode"));
			Assert.NotNull(form.FindControl("Grid"));
			Assert.Empty(messages);
		}

		[Fact]
		public void AddResetsInputsAndNumbersTheBill()
		{
			// Typed before Add, to show that Add clears it.
			Type("MaterialCode", "M1");
			Click("AddButton");
			string month = DateTime.Today.ToString("yyyyMM");
			Assert.Equal((int)FrmBill.OperationStateType.Append, form.OperationState);
			Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Field("MakeDate"));
			Assert.Equal("", Field("MaterialCode"));
			// IDs end in a six-digit counter and codes in a four-digit one; with the seed both
			// counters start at 1.
			Assert.Equal("1532000001", Field("ProductOperateMainID"));
			Assert.Equal("ZJ" + month + "0001", Field("ProductOperateCode"));
			Click("QuitButton");
			// Quitting leaves the counters advanced, so the next Add gets 2 even though nothing
			// was saved.
			Click("AddButton");
			Assert.Equal("1532000002", Field("ProductOperateMainID"));
			Assert.Equal("ZJ" + month + "0002", Field("ProductOperateCode"));
		}

		[Fact]
		public void LeavingTheTypeFieldLoadsItsCheckItems()
		{
			Click("AddButton");
			Type("MaterialCode", "M1");
			Type("CheckOperateTypeCode", "01");
			// Type 01 has three check items in the seed.
			Assert.Equal(3, Grid.Rows.Count);
			Assert.False(Grid.Columns["CheckResult"].Visible);
			form.FindControl("CheckOperateTypeCode").Text = "02";
			// The text changed without Modified, so leaving loads nothing and the type-01 rows
			// stay.
			typeof(Control).GetMethod("OnLeave", Private).Invoke(form.FindControl("CheckOperateTypeCode"), new object[] { EventArgs.Empty });
			Assert.Equal(3, Grid.Rows.Count);
			// A real edit loads the items of type 02.
			Type("CheckOperateTypeCode", "02");
			Assert.Equal("0201", Grid.Rows[0].Cells["CheckItemCode"].Value);
			Type("MaterialCode", "");
			// With no material the items are cleared instead of loaded.
			Type("CheckOperateTypeCode", "01");
			Assert.Equal(0, Grid.Rows.Count);
		}

		[Fact]
		public void SaveInsertsThenUpdatesTheBill()
		{
			Click("AddButton");
			// Saving an empty bill stops at the first missing required field and stays in Append.
			Click("SaveButton");
			Assert.Equal(new[] { "检验类型不能为空！" }, messages);
			Assert.Equal((int)FrmBill.OperationStateType.Append, form.OperationState);
			Type("MaterialCode", "M1");
			Type("CheckOperateTypeCode", "01");
			Click("SaveButton");
			Assert.Equal((int)FrmBill.OperationStateType.Browse, form.OperationState);
			Assert.True(Grid.Columns["CheckResult"].Visible);
			Click("UpdateButton");
			Assert.Equal((int)FrmBill.OperationStateType.Edit, form.OperationState);
			// The value is typed into the editing control and never committed by hand; saving must
			// commit it.
			Grid.CurrentCell = Grid.Rows[0].Cells["CheckResult"];
			Assert.True(Grid.BeginEdit(false));
			Grid.EditingControl.Text = "合格";
			Type("MaterialCode", "M2");
			Click("SaveButton");
			// A second bill makes HeadRowButton reload the first from the server, so the
			// assertions read stored values.
			NewBill("M3");
			Click("HeadRowButton");
			Assert.Equal("M2", Field("MaterialCode"));
			Assert.Equal("合格", Grid.Rows[0].Cells["CheckResult"].Value);
			Assert.Single(messages);
		}

		[Fact]
		public void ModifyIsRefusedWithoutAnOpenUnreviewedBill()
		{
			Click("UpdateButton");
			NewBill("M1");
			Click("CheckButton");
			Click("UpdateButton");
			Click("CloseButton");
			Click("UpdateButton");
			Assert.Equal(new[] { "当前无可操作的单据！", "当前单据已复核,不能修改！", "当前单据已关闭,不能修改！" }, messages);
			Assert.Equal((int)FrmBill.OperationStateType.Browse, form.OperationState);
		}

		[Fact]
		public void DeleteShowsTheNextElseThePreviousBill()
		{
			string first = NewBill("M1"), second = NewBill("M2"), third = NewBill("M3");
			Click("HeadRowButton");
			// Answering No to the confirmation keeps the first bill.
			answer = DialogResult.No;
			Click("DelButton");
			Assert.Equal(first, Field("ProductOperateMainID"));
			answer = DialogResult.Yes;
			Click("DelButton");
			Assert.Equal(second, Field("ProductOperateMainID"));
			Click("EndRowButton");
			// Deleting the last bill falls back to the previous one.
			Click("DelButton");
			Assert.Equal(second, Field("ProductOperateMainID"));
			Click("CheckButton");
			// Refused for a reviewed bill; messages 0 to 2 are the three confirmations, so the
			// refusal is message 3.
			Click("DelButton");
			Click("AbandonCheckButton");
			// Deleting the only bill left empties the fields and the grid.
			Click("DelButton");
			Assert.Equal("", Field("ProductOperateMainID"));
			Assert.Equal(0, Grid.Rows.Count);
			Assert.Equal("当前单据已复核,不能删除！", messages[3]);
		}

		[Fact]
		public void GiveUpReloadsTheCurrentBill()
		{
			NewBill("M1");
			Click("UpdateButton");
			Type("MaterialCode", "M9");
			// Quit reloads the saved bill, dropping the typed M9.
			Click("QuitButton");
			Assert.Equal((int)FrmBill.OperationStateType.Browse, form.OperationState);
			Assert.Equal("M1", Field("MaterialCode"));
		}

		[Fact]
		public void ReviewUnreviewCloseAndReopenSetFieldsAndButtons()
		{
			NewBill("M1");
			Assert.True(Enabled("CheckButton") && !Enabled("AbandonCheckButton") && !Enabled("CloseButton"));
			Click("CheckButton");
			Assert.Equal("admin", Field("Checker"));
			Assert.Equal("系统管理员", Field("CheckerName"));
			Assert.NotEqual("", Field("CheckDate"));
			Assert.True(!Enabled("CheckButton") && Enabled("AbandonCheckButton") && Enabled("CloseButton"));
			Click("CloseButton");
			// Reloads from the server to check what was stored.
			Click("HeadRowButton");
			Assert.Equal("2", Field("ClosedownFlag"));
			Assert.Equal("系统管理员", Field("CheckerName"));
			Assert.True(!Enabled("CloseButton") && Enabled("OpenButton") && !Enabled("AbandonCheckButton"));
			Click("OpenButton");
			Assert.Equal("0", Field("ClosedownFlag"));
			Assert.True(Enabled("CloseButton") && !Enabled("OpenButton"));
			Click("AbandonCheckButton");
			Click("HeadRowButton");
			Assert.Equal("", Field("Checker") + Field("CheckerName") + Field("CheckDate"));
			Assert.True(Enabled("CheckButton") && !Enabled("AbandonCheckButton") && !Enabled("CloseButton"));
			Assert.Empty(messages);
		}

		[Fact]
		public void NavigationStopsAtTheFirstAndLastBill()
		{
			string first = NewBill("M1"), second = NewBill("M2"), third = NewBill("M3");
			Click("HeadRowButton");
			Assert.Equal(first, Field("ProductOperateMainID"));
			Click("TopRowButton");
			Assert.Equal(first, Field("ProductOperateMainID"));
			Click("DownRowButton");
			Assert.Equal("M2", Field("MaterialCode"));
			Click("EndRowButton");
			Click("DownRowButton");
			Assert.Equal(third, Field("ProductOperateMainID"));
			Click("TopRowButton");
			Assert.Equal(second, Field("ProductOperateMainID"));
		}

		[Fact]
		public void HelpListsTheVisibleButtons()
		{
			// Calls OnKeyDown directly with F1; the 引用 button is hidden, so its text must be
			// absent.
			typeof(Control).GetMethod("OnKeyDown", Private).Invoke(form, new object[] { new KeyEventArgs(Keys.F1) });
			Assert.Contains("新增  新增一张单据(F5)", messages[0]);
			Assert.DoesNotContain("引用", messages[0]);
		}

		[Fact]
		public void ExitClosesTheForm()
		{
			Click("ExitButton");
			// Closing a shown form disposes it.
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void RightsFollowTheSignedInUser()
		{
			// In the seed clerk lacks these rights, so each of the four buttons is refused and the
			// bill is left unchanged.
			StaticVariable.OperationUserCode = "clerk";
			NewBill("M1");
			foreach(string tag in new[] { "CheckButton", "AbandonCheckButton", "CloseButton", "OpenButton" })
				Click(tag);
			Assert.Equal(4, messages.FindAll(m => m == "您没有此项操作的权限！").Count);
			Assert.Equal("", Field("Checker"));
			Assert.Equal("0", Field("ClosedownFlag"));
		}

		[Fact]
		public void RowsOfDataType02CannotBeEdited()
		{
			NewBill("M1");
			Click("UpdateButton");
			// Row 2, the third item of type 01, has GetDataType 02, and its cell refuses to begin
			// editing even in Edit state.
			Grid.CurrentCell = Grid.Rows[2].Cells["CheckResult"];
			Assert.False(Grid.BeginEdit(false));
			Grid.CurrentCell = Grid.Rows[0].Cells["CheckResult"];
			Assert.True(Grid.BeginEdit(false));
		}
}
}
