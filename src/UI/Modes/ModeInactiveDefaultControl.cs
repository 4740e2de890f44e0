#region Using directives

using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.PL;

#endregion

namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	///	Client area control for default inactive modes.
	/// </summary>
	public class ModeInactiveDefaultControl : ModeControlBase, IModeHandler
	{
		#region Fields (2) 

		/// <summary>
		/// The panel holds only the message label; the constructor clears its text.
		/// </summary>
		private ExtensionPanel m_panelMain;
		private System.Windows.Forms.Label m_text;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public ModeInactiveDefaultControl()
		{
			// Required initialization
			InitializeComponent();

			// Clears whatever text the designer resources put in, so the page starts blank.
			m_text.Text = string.Empty;
		}

		#endregion Constructors 

		#region Properties (5) 

		private IModeHandler mainModeHandler
		{
			get
			{
				// Same upward search as in the welcome pages: the nearest ancestor implementing
				// the handler interface, or null.
				Control ctrl = this.Parent;
				while(ctrl != null && !(ctrl is IModeHandler))
					ctrl = ctrl.Parent;
				return ctrl as IModeHandler;
			}
		} // mainModeHandler

		public override string ModeName
		{
			// This name is what marks the placeholder shown when a page needs a connection.
			get { return "ConnectionNeed"; }
		} // ModeName

		public override string ModeCaption
		{
			get { return Settings.GetString("Title_Inactive"); }
		} // ModeCaption

		public override int ModeImageIndex
		{
			// Minus one means this page has no image.
			get { return -1; }
		} // ModeImageIndex

		public override bool ConnectionNeed
		{
			// It must not need a connection itself, otherwise the placeholder could not be shown
			// when none exists.
			get { return false; }
		} // ConnectionNeed

		#endregion Properties 

		#region Methods (13) 
		#region Public Methods (7) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Вызывается, после того, как по селекту в дереве выбран элемент
		/// для него этот контрол не определен, поэтому нужно перейти в режим Исключения
		/// </summary>
		public override void ShowControl()
		{
			// Null when the control has not yet been parented, for example at program start.
			IModeHandler mh = mainModeHandler;

			// Сюда будет попадать при старте программы с Context.AC == AC_NONE и ModeCaption = "Столько-то секунд до завершения сеанса"
			//
			if (mh == null)
				return;		// Error
		} // ShowControl

		/// <summary>
		/// Вызывается до того, как будет изменен контрол
		/// для текущего контрола не поддерживается операция, необходимо переключить режим на какой-то другой
		/// </summary>
		/// <returns>bool - false продолжать отображение текущего контрола, true если текущий контрол может быть измен</returns>
		public override bool HideControl()
		{
			// Always lets the container switch away from this page.
			return true;		// Ok
		} // HideControl

		/// <summary>
		/// Call when mode enter to "inactive" state for free resources if needed.
		/// </summary>
		public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
		{
		} // ResetData

		/// <summary>
		/// Call when mode enter to "inactive" state for reload data.
		/// </summary>
		public override void AppendData(long startIndex)
		{
		} // AppendData

		public override void SuspendControl()
		{

		} // SuspendControl

		public override void ResumeControl()
		{

		} // ResumeControl

		#endregion Public Methods 

		#region Private Methods (6) 

		#region ComponentDesigner

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeInactiveDefaultControl));
			this.m_panelMain = new ExtensionPanel();
			this.m_text = new System.Windows.Forms.Label();
			this.m_panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panelMain
			// 
			this.m_panelMain.Controls.Add( this.m_text );
			resources.ApplyResources( this.m_panelMain, "m_panelMain" );
			this.m_panelMain.Name = "m_panelMain";
			this.m_panelMain.ShowBorder = false;
			this.m_panelMain.ShowEdge = true;
			// 
			// m_text
			// 
			this.m_text.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources( m_text, "m_text" );
			m_text.ForeColor = System.Drawing.Color.DimGray;
			m_text.Name = "m_text";
			// 
			// ModeInactiveDefaultControl
			// 
			this.BackColor = Color.White;
			this.Controls.Add( this.m_panelMain );
			this.Name = "ModeInactiveDefaultControl";
			resources.ApplyResources( this, "$this" );
			this.m_panelMain.ResumeLayout( false );
			this.ResumeLayout( false );

		}
		#endregion

		#endregion Private Methods 
		#endregion Methods 
	} // class ModeInactiveDefaultControl
} // Quest.LogReader.SqlServer.UI.Modes
