/*
 * Base user control for options pages. SaveOptions, RestoreOptions and RestoreDefaults are empty
 * virtual hooks: calling them on the base does nothing, and derived pages override them to act.
 */
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs.OptionsControls
{
    public partial class OptionsBaseControl : UserControl
    {
        #region Constructors

        public OptionsBaseControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public methods

        public virtual void SaveOptions()
        {
        }

        public virtual void RestoreOptions()
        {
        }

        public virtual void RestoreDefaults()
        {
        }

        #endregion
    }
}
