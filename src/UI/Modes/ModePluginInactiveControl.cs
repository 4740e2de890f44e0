namespace Quest.LogReader.SqlServer.UI.Modes
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for ModePluginInactive.
	/// </summary>
	public class ModePluginInactiveControl : ModesContainerControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructor/Disposal
		public ModePluginInactiveControl()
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
			// ModePluginInactiveControl
			// 
			this.Name = "ModePluginInactiveControl";
			this.ResumeLayout(false);

		}
		#endregion

		#region Base class overrides
		/// <summary>
		/// Only the welcome page is offered while there is no connection.
		/// </summary>
		protected override void registerModes()
		{
			try {base.addMode(new ModePluginWelcomeControl());}
			catch(Exception error) {Settings.WriteLog(error, true);}
		}

		protected override IModeHandler getShowMode(IModeHandler realMode)
		{
			return realMode;
		}
		#endregion

		public override bool ConnectionNeed
		{
			get {return false;}
		}
	}
}
