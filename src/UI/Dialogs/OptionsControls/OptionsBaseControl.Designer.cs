namespace Quest.LogReader.SqlServer.UI.Dialogs.OptionsControls
{
    partial class OptionsBaseControl
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsBaseControl));
            this.SuspendLayout();
            // 
            // OptionsBaseControl
            // 
            this.Name = "OptionsBaseControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        #endregion
    }
}
