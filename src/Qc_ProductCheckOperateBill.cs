/*
 * A Windows Forms bill screen built on FrmBill that shows, creates, edits and deletes one product
 * check operation bill at a time, using the server operation codes set in InitializeComponent.
 * Toolbar clicks and shortcut keys go through SecurityOperation and then to one method per action.
 * Each action either changes OperationState or calls a base-class server operation (query, save,
 * delete, check, close, open). A change of OperationState runs ToolState, and in Browse state
 * ToolStateData, which narrows the buttons using the loaded bill's Checker and ClosedownFlag
 * fields. Append fetches a new bill ID and code, leaving the CheckOperateTypeCode input reloads
 * the detail grid, and grid rows whose GetDataType is "02" cannot be edited.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;
using C1.Win.C1FlexGrid;
using System.Data;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Qc
{
	/// <summary>
	/// Qc_ProductCheckOperateBill 的摘要说明。
	/// </summary>
	public class Qc_ProductCheckOperateBill : ZENLEREX.Win.Frm.FrmBill
	{
		/// <summary>
		/// Toolbar buttons. Each button's Tag string is the key that toolBarBase_ButtonClick and
		/// SecurityOperation switch on, so a changed Tag must be changed in both switches.
		/// </summary>
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton UpdateButton;
		private System.Windows.Forms.ToolBarButton DelButton;
		private System.Windows.Forms.ToolBarButton SaveButton;
		private System.Windows.Forms.ToolBarButton QuitButton;
		/// <summary>
		/// toolBarButton1 through toolBarButton5 are separators with no Tag, so the click handler
		/// ignores them; toolBarButton1 is also hidden and disabled.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton HeadRowButton;
		private System.Windows.Forms.ToolBarButton TopRowButton;
		private System.Windows.Forms.ToolBarButton DownRowButton;
		private System.Windows.Forms.ToolBarButton EndRowButton;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton AbandonCheckButton;
		private System.Windows.Forms.ToolBarButton CheckButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton CloseButton;
		private System.Windows.Forms.ToolBarButton OpenButton;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
        private System.Windows.Forms.ToolBarButton QuoteButton;
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		public Qc_ProductCheckOperateBill()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
            InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal; FrmBill then releases
			// its own resources.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Qc_ProductCheckOperateBill));
            this.AddButton = new System.Windows.Forms.ToolBarButton();
            this.UpdateButton = new System.Windows.Forms.ToolBarButton();
            this.DelButton = new System.Windows.Forms.ToolBarButton();
            this.SaveButton = new System.Windows.Forms.ToolBarButton();
            this.QuitButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
            this.TopRowButton = new System.Windows.Forms.ToolBarButton();
            this.DownRowButton = new System.Windows.Forms.ToolBarButton();
            this.EndRowButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
            this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
            this.CheckButton = new System.Windows.Forms.ToolBarButton();
            this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
            this.CloseButton = new System.Windows.Forms.ToolBarButton();
            this.OpenButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
            this.QuoteButton = new System.Windows.Forms.ToolBarButton();
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
            this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.AddButton,
            this.UpdateButton,
            this.DelButton,
            this.SaveButton,
            this.QuitButton,
            this.toolBarButton1,
            this.QuoteButton,
            this.toolBarButton3,
            this.CheckButton,
            this.AbandonCheckButton,
            this.toolBarButton5,
            this.CloseButton,
            this.OpenButton,
            this.toolBarButton4,
            this.HeadRowButton,
            this.TopRowButton,
            this.DownRowButton,
            this.EndRowButton,
            this.toolBarButton2,
            this.SysHelpButton,
            this.ExitButton});
            this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.Size = new System.Drawing.Size(678, 43);
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            // 
            // AddButton
            // 
            this.AddButton.ImageIndex = 0;
            this.AddButton.Tag = "AddButton";
            this.AddButton.Text = "新增";
            this.AddButton.ToolTipText = "新增一张单据(F5)";
            // 
            // UpdateButton
            // 
            this.UpdateButton.ImageIndex = 1;
            this.UpdateButton.Tag = "UpdateButton";
            this.UpdateButton.Text = "修改";
            this.UpdateButton.ToolTipText = "修改当前单据(F3)";
            // 
            // DelButton
            // 
            this.DelButton.ImageIndex = 3;
            this.DelButton.Tag = "DelButton";
            this.DelButton.Text = "删除";
            // 
            // SaveButton
            // 
            this.SaveButton.ImageIndex = 2;
            this.SaveButton.Tag = "SaveButton";
            this.SaveButton.Text = "保存";
            this.SaveButton.ToolTipText = "保存单据(F6)";
            // 
            // QuitButton
            // 
            this.QuitButton.ImageIndex = 4;
            this.QuitButton.Tag = "QuitButton";
            this.QuitButton.Text = "放弃";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Enabled = false;
            this.toolBarButton1.Pushed = true;
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButton1.Visible = false;
            // 
            // HeadRowButton
            // 
            this.HeadRowButton.ImageIndex = 8;
            this.HeadRowButton.Tag = "HeadRowButton";
            this.HeadRowButton.Text = "首张";
            this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
            // 
            // TopRowButton
            // 
            this.TopRowButton.ImageIndex = 9;
            this.TopRowButton.Tag = "TopRowButton";
            this.TopRowButton.Text = "上张";
            this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
            // 
            // DownRowButton
            // 
            this.DownRowButton.ImageIndex = 10;
            this.DownRowButton.Tag = "DownRowButton";
            this.DownRowButton.Text = "下张";
            this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
            // 
            // EndRowButton
            // 
            this.EndRowButton.ImageIndex = 11;
            this.EndRowButton.Tag = "EndRowButton";
            this.EndRowButton.Text = "末张";
            this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.Pushed = true;
            this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // ExitButton
            // 
            this.ExitButton.ImageIndex = 13;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            // 
            // toolBarButton3
            // 
            this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // AbandonCheckButton
            // 
            this.AbandonCheckButton.ImageIndex = 6;
            this.AbandonCheckButton.Tag = "AbandonCheckButton";
            this.AbandonCheckButton.Text = "弃复";
            // 
            // CheckButton
            // 
            this.CheckButton.ImageIndex = 5;
            this.CheckButton.Tag = "CheckButton";
            this.CheckButton.Text = "复核";
            // 
            // SysHelpButton
            // 
            this.SysHelpButton.ImageIndex = 12;
            this.SysHelpButton.Tag = "SysHelpButton";
            this.SysHelpButton.Text = "帮助";
            this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
            // 
            // toolBarButton4
            // 
            this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // CloseButton
            // 
            this.CloseButton.ImageIndex = 17;
            this.CloseButton.Tag = "CloseButton";
            this.CloseButton.Text = "关闭";
            // 
            // OpenButton
            // 
            this.OpenButton.ImageIndex = 16;
            this.OpenButton.Tag = "OpenButton";
            this.OpenButton.Text = "打开";
            // 
            // toolBarButton5
            // 
            this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // QuoteButton
            // 
            this.QuoteButton.Enabled = false;
            this.QuoteButton.ImageIndex = 7;
            this.QuoteButton.Tag = "QuoteButton";
            this.QuoteButton.Text = "引用";
            this.QuoteButton.Visible = false;
            // 
            // Qc_ProductCheckOperateBill
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BillCodeObjectCode = "ProductOperateCode";
            this.BillIdNumberCode = "1532";
            this.BillIDObjectCode = "ProductOperateMainID";
            this.CheckObjectCode = "Checker";
            this.ClientSize = new System.Drawing.Size(680, 403);
            this.GetKyYearPeriodDateObjectCode = "MakeDate";
            this.InputTextStylesCode = "Qc_ProductCheckOperateBill";
            this.Name = "Qc_ProductCheckOperateBill";
            this.QueryConditionObjectCode = "ProductOperateMainID";
            this.ServerAbandonCheckOperationObjectCode = "Qc_ProductCheckOperate_AbandonCheck";
            this.ServerCheckOperationObjectCode = "Qc_ProductCheckOperate_Check";
            this.ServerDelOperationObjectCode = "Qc_ProductCheckOperate_Delete";
            this.ServerInsertOperationObjectCode = "Qc_ProductCheckOperate_Insert";
            this.ServerQueryOperationObjectCode = "Qc_ProductCheckOperate_QueryOne";
            this.ServerUpdateOperationObjectCode = "Qc_ProductCheckOperate_Update";
            this.Text = "FrmBill---新增";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Qc_ProductCheckOperateBill_KeyDown);
            this.InputTextTextChangedLeave += new System.EventHandler(this.Qc_ProductCheckOperateBill_InputTextTextChangedLeave);
            this.OperationStateChange += new System.EventHandler(this.Qc_ProductCheckOperateBill_OperationStateChange);
            this.Load += new System.EventHandler(this.Qc_ProductCheckOperateBill_Load);

        }
		#region Function

		/// <summary>
		/// Sets the buttons from OperationState alone. Append and Edit leave Save, Quit and Quote
		/// enabled and disable the rest. Browse enables editing, navigation and both check buttons
		/// but not Close or Open, which ToolStateData decides from the loaded bill. Any other state
		/// leaves the buttons as they are.
		/// </summary>
		private void ToolState()
		{
			switch(OperationState)
			{
				case (int)FrmBill.OperationStateType.Append :
					AddButton.Enabled = false;
					UpdateButton.Enabled = false;
					DelButton.Enabled = false;
					SaveButton.Enabled = true;
					QuitButton.Enabled = true;
					HeadRowButton.Enabled = false;
					TopRowButton.Enabled = false;
					DownRowButton.Enabled = false;
					EndRowButton.Enabled = false;
					CheckButton.Enabled = false;
					AbandonCheckButton.Enabled = false;
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					QuoteButton.Enabled = true;
					break;
				case (int)FrmBill.OperationStateType.Edit :
					AddButton.Enabled = false;
					UpdateButton.Enabled = false;
					DelButton.Enabled = false;
					SaveButton.Enabled = true;
					QuitButton.Enabled = true;
					HeadRowButton.Enabled = false;
					TopRowButton.Enabled = false;
					DownRowButton.Enabled = false;
					EndRowButton.Enabled = false;
					CheckButton.Enabled = false;
					AbandonCheckButton.Enabled = false;
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					QuoteButton.Enabled = true;
					break;
				case (int)FrmBill.OperationStateType.Browse :
					AddButton.Enabled = true;
					UpdateButton.Enabled = true;
					DelButton.Enabled = true;
					SaveButton.Enabled = false;
					QuitButton.Enabled = false;
					HeadRowButton.Enabled = true;
					TopRowButton.Enabled = true;
					DownRowButton.Enabled = true;
					EndRowButton.Enabled = true;
					CheckButton.Enabled = true;
					AbandonCheckButton.Enabled = true;
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					QuoteButton.Enabled = false;
					break;
				default :
					break;
			}
		}

		/// <summary>
		/// Adjusts the Browse defaults from the bill's fields, so it must run after ToolState. A
		/// Checker text that is neither empty nor the literal "null" counts as checked: Check is
		/// turned off and AbandonCheck on. Otherwise the reverse applies.
		/// </summary>
		private void ToolStateData()
		{
			if(FindControl(CheckObjectCode).Text.Trim() != "" && FindControl(CheckObjectCode).Text.Trim() != "null")
			{
				CheckButton.Enabled = false;
				AbandonCheckButton.Enabled = true;
			}
			else
			{
				CheckButton.Enabled = true;
				AbandonCheckButton.Enabled = false;
			}

			// ClosedownFlag text must parse as an integer. With 0, Close is offered only when the
			// bill is checked; 1 disables Close, Open and AbandonCheck; 2 disables Close and
			// AbandonCheck and offers Open. Example: Checker "u01" with flag 0 gives Check off,
			// AbandonCheck on, Close on, Open off. Any other value changes nothing.
			switch(int.Parse(FindControl("ClosedownFlag").Text))
			{
				case 0 :
				{
					if(CheckButton.Enabled)
						CloseButton.Enabled = false;
					else
						CloseButton.Enabled = true;

					OpenButton.Enabled = false;

					break;
				}
				case 1 :
				{
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					AbandonCheckButton.Enabled = false;

					break;
				}
				case 2 :
				{
					CloseButton.Enabled = false;
					OpenButton.Enabled = true;
					AbandonCheckButton.Enabled = false;

					break;
				}
				default :
					break;
			}
		}


		/// <summary>
		/// Queries the bill that QueryCondition points to and shows it in the form. When Copy is
		/// set, ClosedownFlag is forced to "0" instead of recomputing the buttons from the loaded
		/// fields.
		/// </summary>
		private void BrowseOperation()				//浏览单据
		{
			DataSet outBillSetData;
			if(QueryOperation(ServerQueryOperationObjectCode,out outBillSetData))
			{
				BillBrowseData(outBillSetData,false);
				if(!Copy)
					ToolStateData();
				else
					FindControl("ClosedownFlag").Text = "0";
			}
			else
			{
				// On a failed query, Browse state resets the input controls. When a DataSet came
				// back, the error text is read from the first row of its Exception table.
				if(OperationState == (int)OperationStateType.Browse)
					BillInputControlResume();
				if(outBillSetData!=null)
					MessageWindow.Show(outBillSetData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// The result set is disposed whether the query succeeded or failed.
			if(outBillSetData!=null)
				outBillSetData.Dispose();

		}

		/// <summary>
		/// Validates the inputs, then posts GetBillData to the insert or update operation chosen by
		/// OperationState. On success it binds the server's BillSubDataTable to the grid, shows
		/// CheckResult and returns to Browse. In any other state nothing is sent.
		/// </summary>
		private void SaveButtonOperation()			//保存OperationStateType.Append . OperationStateType.Edit新增修改状态的操作
		{
			GridInput MyGridInput = (GridInput)this.FindControl("Grid");

			if(!this.BillDataValidity())
				return;

			DataSet myDataSetResult = new DataSet();
			DataSet postData = this.GetBillData;
			switch(OperationState)
			{
				case (int)OperationStateType.Append :
					if(this.SaveOperation(ServerInsertOperationObjectCode,postData,out myDataSetResult))							//基类[新增单据操作]
					{
						// Cutting the row count down to the fixed header rows clears the old
						// detail rows before rebinding. If the server returns no tables, the grid
						// stays empty.
						MyGridInput.Rows.Count = MyGridInput.Rows.Fixed;
						MyGridInput.Cols["CheckResult"].Visible = true;
						if(myDataSetResult!=null && myDataSetResult.Tables.Count>0)
							MyGridInput.GridDataSource = myDataSetResult.Tables["BillSubDataTable"];
						this.OperationState = (int)OperationStateType.Browse;
					}
					else
					{
						// Unlike the other methods, the message here is read from the first table,
						// not from the table named Exception.
						MessageWindow.Show(myDataSetResult.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
					break;
				// Same steps as Append, but sent through the update operation.
				case (int)OperationStateType.Edit :
					if(this.SaveOperation(ServerUpdateOperationObjectCode,postData,out myDataSetResult))						//基类[修改单据操作]
					{
						MyGridInput.Rows.Count = MyGridInput.Rows.Fixed;
						MyGridInput.Cols["CheckResult"].Visible = true;
						if(myDataSetResult!=null && myDataSetResult.Tables.Count>0)
							MyGridInput.GridDataSource = myDataSetResult.Tables["BillSubDataTable"];
						this.OperationState = (int)OperationStateType.Browse;
					}
					else
					{
						MessageWindow.Show(myDataSetResult.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
					break;
				default :
					break;
			}

			if(myDataSetResult!=null)
				myDataSetResult.Dispose();
		}

		/// <summary>
		/// Deletes the current bill only if an ID is shown, ClosedownFlag is 0, the bill is not
		/// checked and the user confirms. After a successful delete the inputs are reset and, if
		/// QueryCondition is still set, that bill is loaded.
		/// </summary>
		private void DelButtonOperation()			//删除单据
		{
			DataSet myDataSet;
			if(FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			if(int.Parse(FindControl("ClosedownFlag").Text) != 0)
			{
				MessageWindow.Show("当前单据已关闭,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			if(FindControl(CheckObjectCode).Text.Trim() != "" && FindControl(CheckObjectCode).Text.Trim() != "null")
			{
				MessageWindow.Show("当前单据已复核,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			// A null QueryCondition stops the delete silently, without a message.
			if(this.QueryCondition==null)
				return;
			if(MessageWindow.Show("是否删除当前单据？",StaticVariable.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				return;


			if(DeleteOperation(ServerDelOperationObjectCode,out myDataSet))
			{
				BillInputControlResume();
				// QueryCondition is checked again after the delete; when it is null the form stays
				// empty instead of browsing.
				if(this.QueryCondition!=null)
					BrowseOperation();
			}
			else
			{
				MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Uses the same three guards as delete but asks no confirmation. Setting Edit then applies
		/// the Edit button layout through the state change handler.
		/// </summary>
		private void UpdateButtonOperation()			//修改单据
		{
			if(FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			if(int.Parse(FindControl("ClosedownFlag").Text) != 0)
			{
				MessageWindow.Show("当前单据已关闭,不能修改！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			if(FindControl(CheckObjectCode).Text.Trim() != "" && FindControl(CheckObjectCode).Text.Trim() != "null")
			{
				MessageWindow.Show("当前单据已复核,不能修改！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
		
			OperationState = (int)OperationStateType.Edit;
		}
		/// <summary>
		/// OperationState is set to Browse before the inputs are reset and the bill reloaded.
		/// BrowseOperation then sets Check, AbandonCheck, Close and Open from the reloaded fields.
		/// </summary>
		private void QuitButtonOperation()			//放弃操作
		{
			OperationState = (int)OperationStateType.Browse;
			BillInputControlResume();
			if(this.QueryCondition!=null)
				BrowseOperation();
		}
		/// <summary>
		/// Sends a copy of QueryCondition with two extra Name/Value rows: Checker set to the
		/// current user code and CheckDate set to the current time. Because it is a copy, the
		/// base's QueryCondition does not gain these rows. On success the same values are written
		/// into the form, so the buttons switch without a reload.
		/// </summary>
		private void CheckButtonOperation()			//复核
		{
			if(FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			DataSet myDataSet;
			DataTable queryTable = this.QueryCondition.Copy();
			DataRow NewRow = queryTable.NewRow();
			NewRow["Name"] = "Checker";
			NewRow["Value"] = StaticVariable.OperationUserCode;
			queryTable.Rows.Add(NewRow);
			NewRow = queryTable.NewRow();
			NewRow["Name"] = "CheckDate";
			NewRow["Value"] = StaticVariable.NewDateTime.ToString();
			queryTable.Rows.Add(NewRow);

			if(this.CheckOperation(ServerCheckOperationObjectCode,queryTable,out myDataSet))
			{
				FindControl(CheckObjectCode).Text = StaticVariable.OperationUserCode;
				FindControl("CheckerName").Text = StaticVariable.OperationUserName;
				FindControl("CheckDate").Text = StaticVariable.NewDateTime.ToString();
				ToolStateData();
			}
			else
				MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			
		}

		/// <summary>
		/// Withdraws the check with an unchanged copy of QueryCondition. On success Checker,
		/// CheckDate and CheckerName are blanked, so ToolStateData turns Check back on and
		/// AbandonCheck off.
		/// </summary>
		private void AbandonCheckButtonOperation()	//弃复核
		{
			if(FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			DataSet myDataSet;
			DataTable queryTable = this.QueryCondition.Copy();

			if(this.CheckOperation(ServerAbandonCheckOperationObjectCode,queryTable,out myDataSet))
			{
				FindControl(CheckObjectCode).Text = "";
				FindControl("CheckDate").Text = "";
				FindControl("CheckerName").Text = "";
				ToolStateData();
			}
			else
				MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			
			if(myDataSet!=null)
				myDataSet.Dispose();
		}

		/// <summary>
		/// On a successful server close, ClosedownFlag is set to "2" locally. ToolStateData then
		/// offers only Open and disables AbandonCheck.
		/// </summary>
		private void CloseButtonOperation()			//关闭
		{
			if(FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			DataSet myDataSet;
			DataTable queryTable = this.QueryCondition.Copy();

			if(this.PublicServerOperation("Qc_ProductCheckOperate_Close",queryTable,out myDataSet))
			{
				FindControl("ClosedownFlag").Text = "2";
				ToolStateData();
			}
			else
				MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			
			if(myDataSet!=null)
				myDataSet.Dispose();
		}

		/// <summary>
		/// On a successful server open, ClosedownFlag is set back to "0". Close is offered again
		/// only if the bill is still checked.
		/// </summary>
		private void OpenButtonOperation()			//打开
		{
			if(FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			DataSet myDataSet;
			DataTable queryTable = this.QueryCondition.Copy();

			if(this.PublicServerOperation("Qc_ProductCheckOperate_Open",queryTable,out myDataSet))
			{
				FindControl("ClosedownFlag").Text = "0";
				ToolStateData();
			}
			else
				MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			
			if(myDataSet!=null)
				myDataSet.Dispose();
		}

		/// <summary>
		/// The base class moves the bill cursor; the bill is reloaded only when the move succeeds.
		/// </summary>
		private void HeadRowButtonOperation()		//定位到首单
		{
			if(HeadPage())
				BrowseOperation();
		}

		private void EndRowButtonOperation()		//定位到末单
		{
			if(EndPage())
				BrowseOperation();
		}

		/// <summary>
		/// When TopPage returns false, HeadPage is tried, so a failed step back can still land on
		/// the first bill.
		/// </summary>
		private void TopRowButtonOperation()		//定位到上一单
		{
			if(TopPage())
				BrowseOperation();
			else if(HeadPage())
				BrowseOperation();
		}

		/// <summary>
		/// Mirror of TopRowButtonOperation: when DownPage fails it falls back to EndPage.
		/// </summary>
		private void DownRowButtonOperation()		//定位到下一单
		{
			if(DownPage())
				BrowseOperation();
			else if(EndPage())
				BrowseOperation();
		}

		/// <summary>
		/// Requests a new bill ID and code using the selected company value, BillIdNumberCode and
		/// the MakeDate text. Both results are written to the form only when the call succeeds.
		/// With no company selected, nothing is requested.
		/// </summary>
		private void GetBillIdCodeOperation()		//自动取ID和编码
		{
			//取公司缩写
			InputComboBox MyICb = (InputComboBox)FindControl("CompanyID");
			if(MyICb.SelectedValue==null)
				return;
			string CompanyCode = MyICb.SelectedValue.ToString().Trim();


			string ID;
			string strCode;
			if(GetBillIdCode(CompanyCode,  BillIdNumberCode, FindControl(this.GetKyYearPeriodDateObjectCode).Text, "", false, out ID, out strCode))
			{
				FindControl(this.BillCodeObjectCode).Text = strCode;
				FindControl(this.BillIDObjectCode).Text = ID;
			}

		}
		#endregion
		#region 操作状态变化引发操作
		/// <summary>
		/// ToolState runs first because ToolStateData only adjusts the Browse defaults that
		/// ToolState sets. Append then fetches a fresh ID and code.
		/// </summary>
		private void Qc_ProductCheckOperateBill_OperationStateChange(object sender, EventArgs e)
		{
			ToolState();
			if(this.OperationState == (int)OperationStateType.Append)
			{
				GetBillIdCodeOperation();
			}
			if(OperationState == (int)OperationStateType.Browse)
				ToolStateData();

		}
		#endregion

		/// <summary>
		/// Dispatches on the button's Tag. Buttons without a Tag are ignored, and SecurityOperation
		/// can refuse the action before any case runs. Add only switches to Append; the state
		/// change handler does the rest.
		/// </summary>
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button.Tag == null)
				return;
			if(!SecurityOperation(sender, e.Button.Tag.ToString()))
				return;

			switch(e.Button.Tag.ToString())
			{
				case "AddButton" :
					OperationState = (int)OperationStateType.Append;
					break;
				case "UpdateButton" :
					UpdateButtonOperation();
					break;
				case "QuitButton" :
					QuitButtonOperation();
					break;
				case "SaveButton" :
					SaveButtonOperation();
					break;
				case "DelButton" :
					DelButtonOperation();
					break;

				case "CheckButton":
					CheckButtonOperation();
					break;
				case "AbandonCheckButton":
					AbandonCheckButtonOperation();
					break;
				case "CloseButton" :
					CloseButtonOperation();
					break;
				case "OpenButton" :
					OpenButtonOperation();
					break;
				case "HeadRowButton" :
					HeadRowButtonOperation();
					break;
				case "EndRowButton" :
					EndRowButtonOperation();
					break;
				case "TopRowButton" :
					TopRowButtonOperation();
					break;
				case "DownRowButton" :
					DownRowButtonOperation();
					break;
				case "SysHelpButton" :
					// Help is shown by simulating an F1 key press.
					System.Windows.Forms.SendKeys.Send("{F1}");
					break;
				case "ExitButton" :
					Close();
					break;
				case "QuoteButton" :
					break;
				default :
					break;
			}
		}

		/// <summary>
		/// Sets grid merging to restricted columns and hooks BeforeEdit for the GetDataType lock,
		/// then applies ToolState.
		/// </summary>
		private void Qc_ProductCheckOperateBill_Load(object sender, System.EventArgs e)
		{
			GridInput myGrid = (GridInput)FindControl(this.GridInputName);
			myGrid.AllowMerging = C1.Win.C1FlexGrid.AllowMergingEnum.RestrictCols;
			myGrid.BeforeEdit += new C1.Win.C1FlexGrid.RowColEventHandler(this._GridInput_BeforeEdit);
			ToolState();
			// Copy is cleared only after BrowseOperation, because BrowseOperation reads it to
			// decide how to treat the loaded bill.
			if(OperationState == (int)OperationStateType.Browse || Copy)//为了第二次打开时刷新数据
			{
				BrowseOperation();			//浏览单据
				Copy = false;
			}
		}

		/// <summary>
		/// Each shortcut acts only while its button is enabled, so the keys follow ToolState and
		/// ToolStateData; navigation keys also need Ctrl held. Only F5 and F3 call
		/// SecurityOperation, which returns true anyway for the Save and navigation tags.
		/// </summary>
		private void Qc_ProductCheckOperateBill_KeyDown(object sender, KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.F5 ://新增
					if(AddButton.Enabled)
					{
						if(!SecurityOperation(sender, AddButton.Tag.ToString()))
							return;
						OperationState = (int)OperationStateType.Append;
					}
					break;
				case Keys.F3 ://修改
					if(UpdateButton.Enabled)
					{
						if(!SecurityOperation(sender, UpdateButton.Tag.ToString()))
							return;
						UpdateButtonOperation();
					}
					break;
				case Keys.F6 ://保存
					if(SaveButton.Enabled)
						SaveButtonOperation();
					break;
				case Keys.PageDown ://下张
					if((ModifierKeys & Keys.Control)==Keys.Control && DownRowButton.Enabled)
						DownRowButtonOperation();
					break;
				case Keys.PageUp ://上张
					if((ModifierKeys & Keys.Control)==Keys.Control && TopRowButton.Enabled)
						TopRowButtonOperation();
					break;
				case Keys.Home ://首张
					if((ModifierKeys & Keys.Control)==Keys.Control && HeadRowButton.Enabled)
						HeadRowButtonOperation();
					break;
				case Keys.End ://末张
					if((ModifierKeys & Keys.Control)==Keys.Control && EndRowButton.Enabled)
						EndRowButtonOperation();
					break;
				case Keys.F4 :
					break;
			}
		}

		/// <summary>
		/// Only the CheckOperateTypeCode input reloads the detail grid; other inputs are ignored
		/// here.
		/// </summary>
		private void Qc_ProductCheckOperateBill_InputTextTextChangedLeave(object sender, EventArgs e)
		{
			MyInputText MyITb = (MyInputText)sender;
			if(MyITb.Name == "CheckOperateTypeCode")
			{
				AddButtonOperate();

			}

		}

		#region 组员安全操作

		/// <summary>
		///  组员安全操作(返回是否有相应按钮的权限)
		///  按钮Tag的字符串
		/// </summary>
		private bool SecurityOperation(object sender, string KeyString)
		{
			// An empty tag passes without a rights check.
			if(KeyString.Trim()=="")
			    return true;

			string editStr = "Qc_ProductCheckOperate_Edit";
			string checkStr = "Qc_ProductCheckOperate_Check";
			string closeStr = "Qc_ProductCheckOperate_Close";

			// Add, Update and Delete share the edit right; Check and AbandonCheck share the check
			// right; Close and Open share the close right. Every other tag, including Save, Quit,
			// navigation, Help and Exit, is allowed.
			switch(KeyString)
			{
				case "AddButton":
					return CommonFunction.Security(editStr);
				case "UpdateButton":
					return CommonFunction.Security(editStr);
				case "DelButton":
					return CommonFunction.Security(editStr);

				case "CheckButton":
					return CommonFunction.Security(checkStr);
				case "AbandonCheckButton":
					return CommonFunction.Security(checkStr);
				case "CloseButton":
					return CommonFunction.Security(closeStr);
				case "OpenButton":
					return CommonFunction.Security(closeStr);
				default:
					break;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Reloads the detail grid from the server for the entered check operation type. When
		/// MaterialCode is empty, the grid is set to an empty table and nothing is sent.
		/// </summary>
		private void AddButtonOperate()
		{
			GridInput MyInputGrid = (GridInput)FindControl("Grid");
			if(FindControl("MaterialCode").Text =="")
			{
				MyInputGrid.GridDataSource = new DataTable();
				return;
			}
			
			// The parameter table uses the same Name/Value layout as QueryCondition but carries
			// only CheckOperateTypeCode.
			DataTable dtParameter = new DataTable("QueryCondition");
			dtParameter.Columns.Add("Name");
			dtParameter.Columns.Add("Value");

			DataRow MyRowQuery =  dtParameter.NewRow();
			MyRowQuery["Name"] =  "CheckOperateTypeCode";
			MyRowQuery["Value"] = FindControl("CheckOperateTypeCode").Text;
			dtParameter.Rows.Add(MyRowQuery);
			DataSet outDataSet;
			if(PublicServerOperation("Qc_ProductCheckOperate_AddQuery",dtParameter,out outDataSet))
			{
				MyInputGrid.Rows.Count = MyInputGrid.Rows.Fixed;
				// CheckResult is hidden while the new rows are being entered; the save path shows
				// it again.
				MyInputGrid.Cols["CheckResult"].Visible = false;
				if(outDataSet!=null && outDataSet.Tables.Count>0)
					MyInputGrid.GridDataSource = outDataSet.Tables["BillSubDataTable"];
				else
					MyInputGrid.GridDataSource = new DataTable();
			}
			else
			{
				// On failure the grid is emptied before the server message is shown.
				MyInputGrid.GridDataSource = new DataTable();
				MessageWindow.Show(outDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}

			if(outDataSet!=null)
				outDataSet.Dispose();
		}

		private void ExitButtonOperate()
		{
			this.Close();
		}

		#region 不可编辑
		/// <summary>
		/// Cancels editing of any row whose GetDataType cell trims to "02". Null or blank cells
		/// leave the row editable. Example: " 02 " locks the row, while "01" does not.
		/// </summary>
		private void _GridInput_BeforeEdit(object sender, C1.Win.C1FlexGrid.RowColEventArgs e)
		{
			GridInput _GridInput = (GridInput)sender;

			if(_GridInput[e.Row,"GetDataType"] != null && _GridInput[e.Row,"GetDataType"].ToString().Trim() != "" && _GridInput[e.Row,"GetDataType"].ToString().Trim() == "02")
			{
				e.Cancel = true;
			}
		}
		#endregion

	}
}
