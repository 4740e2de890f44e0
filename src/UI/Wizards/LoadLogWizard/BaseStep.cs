/*
 * Base class for the log-loading wizard's steps. Its Wizard property returns the hosting form as a
 * LoadLogWizard, and the `as` cast yields null when the host is missing or of another type.
 */
using System.Drawing;
using System.Windows.Forms;

using Quest.Windows.UI.Wizard;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	public class BaseStep : WizardControl
	{
        #region constructor
            public BaseStep()
            {
            }
        #endregion

        #region protected_properties
            protected LoadLogWizard Wizard
            {
                get
                {
                    return WizardForm as LoadLogWizard;
                }
            }
        #endregion

        #region private_methods
        /// <summary>
        /// Every layout property is read from this class's resources under a "$this." key.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BaseStep));
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "BaseStep";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
        }
        #endregion
	}
}
