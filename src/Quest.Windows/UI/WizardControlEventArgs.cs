using System;

using Quest.Windows.UI.Wizard;

namespace Quest.Windows.UI
{
	public delegate void WizardControlEventHandler(object sender, WizardControlEventArgs e);

	/// <summary>
	/// Arguments of the page and wizard events. Setting Cancel keeps the wizard where it is.
	/// </summary>
	public class WizardControlEventArgs : EventArgs
	{
		private WizardControl m_control;
		private WizardDirection m_direction = WizardDirection.Forward;
		private bool m_cancel;

		public WizardControlEventArgs(WizardControl control)
		{
			m_control = control;
		}

		internal WizardControlEventArgs(WizardControl control, WizardDirection direction)
		{
			m_control = control;
			m_direction = direction;
		}

		/// <summary>
		/// The page the event concerns.
		/// </summary>
		public WizardControl Control
		{
			get { return m_control; }
		}

		public WizardDirection Direction
		{
			get { return m_direction; }
		}

		public bool Cancel
		{
			get { return m_cancel; }
			set { m_cancel = value; }
		}
	}
}
