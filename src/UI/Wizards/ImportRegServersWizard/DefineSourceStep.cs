/*
 * Shows the import wizard's page for choosing where registered servers come from, with a panel
 * holding a path box and browse button that apply only to the from-file choice. Click handlers
 * keep the from-file button exclusive with the enterprise manager and central choices. Check and
 * text changes go through isValid, which decides whether Next is enabled. OnSelecting adapts the
 * layout to what is installed and to HideImportFromFile, and OnDeselecting hands the choice and a
 * checked file path to the IRSWizard on forward moves.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Base;
using Quest.Windows.UI;
using Quest.Windows.UI.Wizard;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
	/// <summary>
	/// Summary description for DefineSourceStep.
	/// </summary>
	internal class DefineSourceStep : WizardControl
	{
		private Label m_lbl;
		private RadioButton m_rdbEntManager;
		private RadioButton m_rdbToad;
		private RadioButton m_rdbQuestCentral;
		private RadioButton m_rbdToadStudio;
		private RadioButton m_rdbFromFile;
		private TextBox m_txtFileName;
		private Button btnBrowse;
		private Label label1;
		private OpenFileDialog m_openFileDialog;
		private Panel m_exportFilePanel;
	    private Container components;

		public DefineSourceStep()
		{
			InitializeComponent();

			BannerCaption = Settings.GetString("IRW_SourceCaption");
			BannerText = Settings.GetString("IRW_SourceText");
			TopBanner = Settings.Images.WizardSteps.Images[2];

			m_rdbEntManager.Checked = true;

			m_rdbEntManager_CheckedChanged(m_rdbFromFile, EventArgs.Empty);

			// Runs the from-file handler once so the path box, browse button and label start
			// disabled to match the unchecked from-file button; isValid returns early while
			// WizardForm is still null.
			m_rdbFromFile_CheckedChanged(m_rdbFromFile, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineSourceStep));
            this.m_lbl = new System.Windows.Forms.Label();
            this.m_rdbEntManager = new System.Windows.Forms.RadioButton();
            this.m_rdbToad = new System.Windows.Forms.RadioButton();
            this.m_rdbQuestCentral = new System.Windows.Forms.RadioButton();
            this.m_rbdToadStudio = new System.Windows.Forms.RadioButton();
            this.m_rdbFromFile = new System.Windows.Forms.RadioButton();
            this.m_txtFileName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.m_exportFilePanel = new System.Windows.Forms.Panel();
            this.m_exportFilePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_lbl
            // 
            resources.ApplyResources(this.m_lbl, "m_lbl");
            this.m_lbl.Name = "m_lbl";
            // 
            // m_rdbEntManager
            // 
            resources.ApplyResources(this.m_rdbEntManager, "m_rdbEntManager");
            this.m_rdbEntManager.Checked = true;
            this.m_rdbEntManager.Name = "m_rdbEntManager";
            this.m_rdbEntManager.TabStop = true;
            this.m_rdbEntManager.Click += new System.EventHandler(this.m_rdbEntManager_Click);
            this.m_rdbEntManager.CheckedChanged += new System.EventHandler(this.m_rdbEntManager_CheckedChanged);
            // 
            // m_rdbToad
            // 
            resources.ApplyResources(this.m_rdbToad, "m_rdbToad");
            this.m_rdbToad.Name = "m_rdbToad";
            // 
            // m_rdbQuestCentral
            // 
            resources.ApplyResources(this.m_rdbQuestCentral, "m_rdbQuestCentral");
            this.m_rdbQuestCentral.Name = "m_rdbQuestCentral";
            this.m_rdbQuestCentral.TabStop = true;
            this.m_rdbQuestCentral.Click += new System.EventHandler(this.m_rdbEntManager_Click);
            this.m_rdbQuestCentral.CheckedChanged += new System.EventHandler(this.m_rdbEntManager_CheckedChanged);
            // 
            // m_rbdToadStudio
            // 
            resources.ApplyResources(this.m_rbdToadStudio, "m_rbdToadStudio");
            this.m_rbdToadStudio.Name = "m_rbdToadStudio";
            // 
            // m_rdbFromFile
            // 
            resources.ApplyResources(this.m_rdbFromFile, "m_rdbFromFile");
            this.m_rdbFromFile.Name = "m_rdbFromFile";
            this.m_rdbFromFile.TabStop = true;
            this.m_rdbFromFile.Click += new System.EventHandler(this.m_rdbEntManager_Click);
            this.m_rdbFromFile.CheckedChanged += new System.EventHandler(this.m_rdbFromFile_CheckedChanged);
            // 
            // m_txtFileName
            // 
            resources.ApplyResources(this.m_txtFileName, "m_txtFileName");
            this.m_txtFileName.Name = "m_txtFileName";
            this.m_txtFileName.TextChanged += new System.EventHandler(this.m_txtFileName_TextChanged);
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_exportFilePanel
            // 
            this.m_exportFilePanel.Controls.Add(this.label1);
            this.m_exportFilePanel.Controls.Add(this.btnBrowse);
            this.m_exportFilePanel.Controls.Add(this.m_txtFileName);
            this.m_exportFilePanel.Controls.Add(this.m_rdbFromFile);
            resources.ApplyResources(this.m_exportFilePanel, "m_exportFilePanel");
            this.m_exportFilePanel.Name = "m_exportFilePanel";
            this.m_exportFilePanel.TabStop = true;
            // 
            // DefineSourceStep
            // 
            this.Controls.Add(this.m_exportFilePanel);
            this.Controls.Add(this.m_rbdToadStudio);
            this.Controls.Add(this.m_rdbQuestCentral);
            this.Controls.Add(this.m_rdbToad);
            this.Controls.Add(this.m_rdbEntManager);
            this.Controls.Add(this.m_lbl);
            resources.ApplyResources(this, "$this");
            this.Name = "DefineSourceStep";
            this.m_exportFilePanel.ResumeLayout(false);
            this.m_exportFilePanel.PerformLayout();
            this.ResumeLayout(false);

        }

		private void m_rdbEntManager_CheckedChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Windows Forms groups radio buttons by container, and m_rdbFromFile sits inside
		/// m_exportFilePanel, so checking it does not clear the buttons placed on the page itself;
		/// this handler does that by hand. Example: clicking from-file leaves it checked, so
		/// enterprise manager and central are both set unchecked.
		/// </summary>
		private void m_rdbEntManager_Click(object sender, EventArgs e)
		{
			//radio behavior
            if (sender == m_rdbFromFile)
            {
                m_rdbEntManager.Checked = !m_rdbFromFile.Checked;
                m_rdbQuestCentral.Checked = !m_rdbFromFile.Checked;
            }
            else if (sender == m_rdbEntManager)
            {
                m_rdbFromFile.Checked = !m_rdbEntManager.Checked;
                m_rdbQuestCentral.Checked = !m_rdbEntManager.Checked;
            }
            else if (sender == m_rdbQuestCentral)
            {
                m_rdbEntManager.Checked = !m_rdbQuestCentral.Checked;
                m_rdbFromFile.Checked = !m_rdbQuestCentral.Checked;
            }
		}

		private void m_rdbFromFile_CheckedChanged(object sender, EventArgs e)
		{
			m_txtFileName.Enabled = m_rdbFromFile.Checked;
			btnBrowse.Enabled = m_rdbFromFile.Checked;
			label1.Enabled = m_rdbFromFile.Checked;
			isValid();
		}

		public override void OnSelecting(WizardControlEventArgs e)
		{
			base.OnSelecting (e);

            bool qcinstalled = ImportFromQuestCentral.QuestCentralIsInstalled();
            m_rdbQuestCentral.Enabled = qcinstalled;
            m_rdbQuestCentral.Visible = qcinstalled;

		    m_exportFilePanel.Visible = !((IRSWizard)WizardForm).HideImportFromFile;

            // When the central option is hidden, the file panel moves into its place so no empty
            // gap is left on the page.
            if (!m_rdbQuestCentral.Enabled)
            {
                m_exportFilePanel.Location = m_rdbQuestCentral.Location;
            }
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected (e);
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			m_openFileDialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*" ;
			m_openFileDialog.RestoreDirectory = true;
			if (m_openFileDialog.ShowDialog() == DialogResult.OK)
			{
				m_txtFileName.Text = m_openFileDialog.FileName;
			}
		}

		public override void OnDeselecting(WizardControlEventArgs e)
		{
			// Only forward moves store the choice, so going back leaves the wizard's settings as
			// they were.
			if (e.Direction == WizardDirection.Forward)
			{
				if(WizardForm == null)
				{
					return;
				}
				if (m_rdbEntManager.Checked)
				{
					(WizardForm as IRSWizard).ImportTypeList =  ImportTypeList.EnterpriseManager; 
				}
				else if (m_rdbFromFile.Checked)
				{
					(WizardForm as IRSWizard).ImportTypeList =  ImportTypeList.FromFile;
				}
                else if (m_rdbQuestCentral.Checked)
                {
                    (WizardForm as IRSWizard).ImportTypeList = ImportTypeList.QuestCentral;
                } 
                if (m_rdbFromFile.Checked)
                {
                    // A missing file shows an error and cancels the move, so the page stays open
                    // and FileName is not set.
                    if (!System.IO.File.Exists(m_txtFileName.Text))
                    {
                        MessageBox.Show(WizardForm, "File does not exist.", WizardForm.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                    (WizardForm as IRSWizard).FileName = m_txtFileName.Text;
                }
			}
		}
		
		private void isValid()
		{
			if(WizardForm == null)
			{
				return;
			}
		    if (m_rdbFromFile.Checked)
		    {
		        // Next needs a path with non-blank text: "   " trims to length 0 and keeps Next
		        // disabled. Whether the file exists is checked later, in OnDeselecting.
		        WizardForm.SetButtonEnabled(WizardButtonType.Next, m_txtFileName.Text.Trim().Length > 0);
		    }
		    else
		    {
		        WizardForm.SetButtonEnabled(WizardButtonType.Next, true);
		    }
		}

	    private void m_txtFileName_TextChanged(object sender, EventArgs e)
	    {
	        isValid();
	    }
	}
}
