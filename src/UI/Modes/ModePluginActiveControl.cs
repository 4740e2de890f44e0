namespace Quest.LogReader.SqlServer.UI.Modes
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Quest.LogReader.SqlServer.PL;

	/// <summary>
	/// Summary description for ModePluginActive.
	/// </summary>
	public class ModePluginActiveControl : ModesContainerControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructor/Disposal
		public ModePluginActiveControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ModePluginActiveControl
			// 
			this.Name = "ModePluginActiveControl";
			this.ResumeLayout(false);

		}
		#endregion

		#region Base class overrides
		/// <summary>
		/// Used while there is no connection in place of the modes that need one.
		/// </summary>
		protected override IModeHandler getInactiveDefaultMode()
		{
			return new ModeInactiveDefaultControl();
		}

		/// <summary>
		/// Operations
		/// </summary>
		protected override void registerModes()
		{
			try {base.addMode(new ModePluginWelcomeControl());}
			catch(Exception error) {Settings.WriteLog(error, true);}
			try {base.addMode(new ModeLogSummaryControl());}
			catch(Exception error) {Settings.WriteLog(error, true);}
			try {base.addMode(new ModeLoadAnalisysControl());}
			catch (Exception error) { Settings.WriteLog(error, true); }
			try {base.addMode(new ModeLogDMLControl());}
			catch(Exception error) {Settings.WriteLog(error, true);}
			try { base.addMode(new ModeLogFullControl()); }
			catch (Exception error) { Settings.WriteLog(error, true); }
			try { base.addMode(new ModeLogTRNControl()); }
			catch(Exception error) {Settings.WriteLog(error, true);}
		}
		#endregion

		public override bool ConnectionNeed
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Log refresh is always allowed here and every other action goes to the base class.
		/// </summary>
		public override bool ValidateAction(ActionCode action)
		{
			if (action == ActionCode.RefreshLog)
				return true;
			return base.ValidateAction(action);
		}
	}
}
