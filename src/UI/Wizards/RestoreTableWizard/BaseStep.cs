/*
 * Shared base for the restore-table wizard pages, giving each page typed access to its hosting
 * RestoreTableWizard. The cast yields null when the page is hosted by another form type.
 */
#region Using directives
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Quest.Windows.UI.Wizard;
using Quest.Windows.UI.Wizard.Controls;
#endregion

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	/// <summary>
	/// Base Step
	/// </summary>
	public class BaseStep : WizardControl
	{
		public BaseStep()
		{}

		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(BaseStep));
			AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			AccessibleName = resources.GetString("$this.AccessibleName");
			AutoScroll = (bool)(resources.GetObject("$this.AutoScroll"));
			AutoScrollMargin = (System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin"));
			AutoScrollMinSize = (System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize"));
			BackgroundImage = (System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
			Enabled = (bool)(resources.GetObject("$this.Enabled"));
			Font = (System.Drawing.Font)(resources.GetObject("$this.Font"));
			ImeMode = (System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode"));
			Location = (System.Drawing.Point)(resources.GetObject("$this.Location"));
			Name = "BaseStep";
			RightToLeft = (System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft"));
			Size = (System.Drawing.Size)(resources.GetObject("$this.Size"));
		}

		#region Properties

		protected RestoreTableWizard Wizard
		{
			get { return WizardForm as RestoreTableWizard; }
		}

		#endregion
	}
}
