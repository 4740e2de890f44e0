/*
 * Final page of the import wizard: each time it is shown, it rebuilds its summary from the
 * IRSWizard's input node tree, listing each movable node's text once under a heading chosen by
 * AllowMoveGroups. collectMovableNames walks the tree recursively and also marks each listed node
 * through InernalNewNode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Quest.Windows.UI;
using Quest.Windows.UI.Wizard.Controls;

using System.Resources;

using Quest.Windows.Utils;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
	/// <summary>
	/// Summary description for FinishStep.
	/// </summary>
	internal class FinishStep : Finish
	{
		private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FinishStep));
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Name = "lblTitle";
            // 
            // lblTopText
            // 
            this.lblTopText.Name = "lblTopText";
            // 
            // lblSummary
            // 
            this.lblSummary.Name = "lblSummary";
            // 
            // txtSummary
            // 
            this.txtSummary.Name = "txtSummary";
            // 
            // lblBottom
            // 
            this.lblBottom.Name = "lblBottom";
            this.lblBottom.Text = resources.GetString("lblBottom.Text");
            // 
            // lnkAdvanced
            // 
            this.lnkAdvanced.Name = "lnkAdvanced";
            // 
            // leftPanel
            // 
            this.leftPanel.Name = "leftPanel";
            // 
            // rightPanel
            // 
            this.rightPanel.Name = "rightPanel";
            // 
            // FinishStep
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BottomText = "Click Finish to close wizard.";
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "FinishStep";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		public FinishStep()
		{
			Title = Settings.GetString("IRW_FinishTitle");
			TopText = Settings.GetString("IRW_FinishText");
			LeftBackground = ImagesContainer.Images.ImportWizardLeftFinish;
			BottomText = Settings.GetString("IRW_FinishBottomText");
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected (e);
			MakeStatistic();
		}

		private void MakeStatistic()
		{
			// Cleared first so that showing the page again does not append a second list; with no
			// movable nodes the summary stays empty.
			Summary = string.Empty;
			BaseNode node = (WizardForm as IRSWizard).m_inputNode;
            System.Collections.ArrayList names = new System.Collections.ArrayList();
			collectMovableNames(names, node);
			if ( names.Count > 0 )
			{
                if ((WizardForm as IRSWizard).AllowMoveGroups)
                {
                    Summary += Settings.GetString("IRW_ServersGroupsImported");
                }
                else
                {
                    Summary += Settings.GetString("IRW_ServersImported");
                }
			
				foreach (string serverName in names)
				{
					Summary += Environment.NewLine + serverName;
				}
				Summary += Environment.NewLine + Environment.NewLine;
			}
			
		}

		/// <summary>
		/// Depth-first walk in which children are always visited, so movable nodes under a
		/// non-movable or duplicate parent are still found. A repeated text is listed and marked
		/// only at its first occurrence.
		/// </summary>
		void collectMovableNames(System.Collections.ArrayList names, BaseNode node)
		{
			foreach (BaseNode child in node.Nodes)
			{
				if (!names.Contains(child.Text ) && child.CanMove  )
				{
                    child.InernalNewNode = child.CanMove;
					names.Add(child.Text);
				}
				collectMovableNames(names, child);
			}
		}
	}
}
