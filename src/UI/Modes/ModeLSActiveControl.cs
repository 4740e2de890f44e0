#region Using directives

using System;
using System.Windows.Forms;
using System.ComponentModel;

using Quest.LogReader.SqlServer.PL;

#endregion

namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	///	Client area control for common tasks mode.
	/// </summary>
	public class ModeLSActiveControl : ModesContainerControl
	{
		#region Fields (1)

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public ModeLSActiveControl()
		{
			// Required initialization
			InitializeComponent();
		}

		#endregion Constructors 

		#region Properties (2) 

		public override bool ConnectionNeed
		{
			get { return true; }
		} // ConnectionNeed

		#endregion Properties 

		#region Methods (6) 
		#region Public Methods (2) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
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

		/// <summary>
		/// Validate context Action
		/// Метод срабатывает только если activeControl это где-то в дочерней цепочке классов заменяемых этим контролом
		/// </summary>
		/// <param name="action">action</param>
		/// <returns>true or false</returns>
		public override bool ValidateAction(ActionCode action)
		{
			// Refreshing the log is always allowed here, whatever the active page would decide;
			// every other action goes to the base rules.
			if (action == ActionCode.RefreshLog)
				return true;	// Ok

			return base.ValidateAction(action);
		} // ValidateAction 

		#endregion Public Methods 

		#region Protected Methods (3) 

		/// <summary>
		/// Shown in place of a page that needs a connection while none is available.
		/// </summary>
		protected override IModeHandler getInactiveDefaultMode()
		{
			return new ModeInactiveDefaultControl();
		} // getInactiveDefaultMode

		/// <summary>
		/// Each page is built and added on its own, so a page whose constructor throws is logged
		/// and skipped while the others still register. Pages appear in the order added.
		/// </summary>
		protected override void registerModes()
		{
			// Иницализация видимых контролов
			try { addMode(new ModeLogSummaryControl()); }
			catch(Exception ex) { Settings.WriteLog(ex, true); }

			try { addMode(new ModeLoadAnalisysControl()); }
			catch(Exception ex) { Settings.WriteLog(ex, true); }

            try { addMode(new ModeLogDMLControl()); }
			catch(Exception ex) { Settings.WriteLog(ex, true); }

            try { addMode(new ModeLogFullControl()); }
			catch(Exception ex) { Settings.WriteLog(ex, true); }

            try { addMode(new ModeLogTRNControl()); }
			catch(Exception ex) { Settings.WriteLog(ex, true); }
		} // registerModes

		#endregion Protected Methods 

		#region Private Methods (1) 

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ModeCapacityActiveControl
			// 
			this.Name = "ModeCapacityActiveControl";
			this.ResumeLayout(false);
		}

		#endregion

		#endregion Private Methods 
		#endregion Methods 
	} // class ModeLSActiveControl
} // Quest.LogReader.SqlServer.UI.Modes
