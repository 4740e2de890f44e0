/*
 * Lets the user pick one committed table drop or truncate from the log reader's commands as the
 * table to restore. The first visit builds the list, or shows a no-data panel when nothing
 * matches. Picking an item fills the command and date labels and signals a change. Leaving saves
 * the pick's record index in the shared wizard properties, and re-entering with Next reselects it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DevExpress.Utils;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	public class TableStep : BaseStep
	{
		private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private DevExpress.XtraEditors.LookUpEdit m_boxTable;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label m_boxCommand;
    private System.Windows.Forms.Label m_boxDate;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Panel m_pnlTable;
    private System.Windows.Forms.Panel m_pnlNoData;
    private System.Windows.Forms.PictureBox m_picNoData;
    private System.Windows.Forms.Label m_lblNoData;

    /// <summary>
    /// Built on the first visit and bound as the lookup's data source; OnSelected searches it by
    /// record index.
    /// </summary>
    private List<CommandDescr> m_commands;

		public TableStep()
		{
			InitializeComponent();
		}

    public override void OnFirstSelect()
    {
      base.OnFirstSelect();
      // The finally block hides the wait indicator even if reading commands throws; the panel
      // switch below then does not run.
      WaitControl.ShowWait(Wizard);
      try
      {
        m_commands = new List<CommandDescr>();
        for (long i = 0; i < Wizard.Properties.Reader.Commands.Count; i++) 
        {
          LogCommand cmd = Wizard.Properties.Reader.Commands[i];
          // Only committed commands of these two types are kept.
          if (cmd.Commited) 
          {
            if (cmd.CommandType == LogCommandType.TableDrop || cmd.CommandType == LogCommandType.TableTruncate)
              m_commands.Add(new CommandDescr(cmd));
          }
        }
        m_boxTable.Properties.DataSource = m_commands;
      }
      finally
      {
        WaitControl.HideWait(Wizard);
      }
      // The panel in front is the one seen, so an empty list shows the no-data message instead of
      // an empty lookup.
      if (m_commands.Count == 0)
        m_pnlNoData.BringToFront();
      else
        m_pnlTable.BringToFront();
    }

    /// <summary>
    /// Snapshot whose Command, Table and Date properties match the lookup's column field names,
    /// with Table as display member.
    /// </summary>
    private class CommandDescr
    {
      public CommandDescr(LogCommand command)
      {
        m_recordIndex = command.RecordIndex;
        m_commandName = command.CommandName;
        m_tableName = command.ObjectName;
        m_date = command.CurrentDate;
      }
      private long m_recordIndex;
      public long RecordIndex { get { return m_recordIndex; } }

      private string m_commandName;
      public string Command { get { return m_commandName; } }

      private string m_tableName;
      public string Table { get { return m_tableName; } }

      private DateTime m_date;
      public DateTime Date { get { return m_date; } }
    }

    public override void OnSelected(Quest.Windows.UI.WizardControlEventArgs e)
    {
      base.OnSelected(e);
      if (e.Direction == Quest.Windows.UI.WizardDirection.Next)
      {
        if (Wizard.Properties.RecordIndex >= 0)
        {
          foreach (CommandDescr item in m_commands)
          {
            if (item.RecordIndex == Wizard.Properties.RecordIndex)
            {
              m_boxTable.EditValue = item;
              // Called directly so the labels and change notification follow the restored
              // selection on this path too.
              m_boxTable_EditValueChanged(m_boxTable, EventArgs.Empty);
              break;
            }
          }
        }
      }
    }

    public override void OnDeselected(Quest.Windows.UI.WizardControlEventArgs e)
    {
      base.OnDeselected (e);
      // A cleared lookup leaves the stored record index unchanged.
      CommandDescr cmd = m_boxTable.EditValue as CommandDescr;
      if (cmd != null)
        Wizard.Properties.RecordIndex = cmd.RecordIndex;
    }

    private void m_boxTable_EditValueChanged(object sender, EventArgs e)
    {
      CommandDescr cmd = m_boxTable.EditValue as CommandDescr;
      if (cmd == null)
      {
        m_boxCommand.Text = string.Empty;
        m_boxDate.Text = string.Empty;
      }
      else
      {
        m_boxCommand.Text = cmd.Command;
        // Same "G" pattern as the lookup's Date column.
        m_boxDate.Text = cmd.Date.ToString("G");
      }

      OnChanged(new Quest.Windows.UI.WizardControlEventArgs(this));
    }

    public override bool IsValid()
    {
      return m_boxTable.EditValue as CommandDescr != null;
    }

		#region Component Designer generated code
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableStep));
      this.label1 = new System.Windows.Forms.Label();
      this.m_boxTable = new DevExpress.XtraEditors.LookUpEdit();
      this.label2 = new System.Windows.Forms.Label();
      this.m_boxCommand = new System.Windows.Forms.Label();
      this.m_boxDate = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.m_pnlTable = new System.Windows.Forms.Panel();
      this.m_pnlNoData = new System.Windows.Forms.Panel();
      this.m_lblNoData = new System.Windows.Forms.Label();
      this.m_picNoData = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.m_boxTable.Properties)).BeginInit();
      this.m_pnlTable.SuspendLayout();
      this.m_pnlNoData.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_picNoData)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // m_boxTable
      // 
      resources.ApplyResources(this.m_boxTable, "m_boxTable");
      this.m_boxTable.Name = "m_boxTable";
      this.m_boxTable.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.m_boxTable.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Command", "Command", 20, DevExpress.Utils.FormatType.None, "", true, DevExpress.Utils.HorzAlignment.Default, DevExpress.Data.ColumnSortOrder.None),
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Table", "Table", 20, DevExpress.Utils.FormatType.None, "", true, DevExpress.Utils.HorzAlignment.Default, DevExpress.Data.ColumnSortOrder.None),
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Date", "Date", 20, DevExpress.Utils.FormatType.DateTime, "G", true, DevExpress.Utils.HorzAlignment.Default, DevExpress.Data.ColumnSortOrder.None)});
      this.m_boxTable.Properties.DisplayMember = "Table";
      this.m_boxTable.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Flat;
      this.m_boxTable.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
      this.m_boxTable.Properties.LookAndFeel.UseWindowsXPTheme = true;
      this.m_boxTable.Properties.NullText = resources.GetString("m_boxTable.Properties.NullText");
      this.m_boxTable.Properties.ShowLines = false;
      this.m_boxTable.EditValueChanged += new System.EventHandler(this.m_boxTable_EditValueChanged);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // m_boxCommand
      // 
      resources.ApplyResources(this.m_boxCommand, "m_boxCommand");
      this.m_boxCommand.Name = "m_boxCommand";
      // 
      // m_boxDate
      // 
      resources.ApplyResources(this.m_boxDate, "m_boxDate");
      this.m_boxDate.Name = "m_boxDate";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // m_pnlTable
      // 
      this.m_pnlTable.Controls.Add(this.label1);
      this.m_pnlTable.Controls.Add(this.m_boxDate);
      this.m_pnlTable.Controls.Add(this.m_boxTable);
      this.m_pnlTable.Controls.Add(this.label4);
      this.m_pnlTable.Controls.Add(this.label2);
      this.m_pnlTable.Controls.Add(this.m_boxCommand);
      resources.ApplyResources(this.m_pnlTable, "m_pnlTable");
      this.m_pnlTable.Name = "m_pnlTable";
      // 
      // m_pnlNoData
      // 
      this.m_pnlNoData.Controls.Add(this.m_lblNoData);
      this.m_pnlNoData.Controls.Add(this.m_picNoData);
      resources.ApplyResources(this.m_pnlNoData, "m_pnlNoData");
      this.m_pnlNoData.Name = "m_pnlNoData";
      // 
      // m_lblNoData
      // 
      resources.ApplyResources(this.m_lblNoData, "m_lblNoData");
      this.m_lblNoData.Name = "m_lblNoData";
      // 
      // m_picNoData
      // 
      resources.ApplyResources(this.m_picNoData, "m_picNoData");
      this.m_picNoData.Name = "m_picNoData";
      this.m_picNoData.TabStop = false;
      // 
      // TableStep
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BannerCaption = "Select Table";
      this.BannerText = "Select table to restore.";
      this.Caption = "Select Table";
      this.Controls.Add(this.m_pnlNoData);
      this.Controls.Add(this.m_pnlTable);
      this.Name = "TableStep";
      this.StepName = "Table";
      ((System.ComponentModel.ISupportInitialize)(this.m_boxTable.Properties)).EndInit();
      this.m_pnlTable.ResumeLayout(false);
      this.m_pnlTable.PerformLayout();
      this.m_pnlNoData.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_picNoData)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
