using System.ComponentModel;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Base of the record detail panes: a user control whose content goes into ContainerPanel,
	/// a panel that fills it inside a thin border.
	/// </summary>
	public class PaneledControl64 : UserControl
	{
		private Panel m_containerPanel;

		public PaneledControl64()
		{
			m_containerPanel = new Panel();
			m_containerPanel.Dock = DockStyle.Fill;
			m_containerPanel.Name = "m_containerPanel";
			Padding = new Padding(1);
			BackColor = System.Drawing.SystemColors.ControlDark;
			m_containerPanel.BackColor = System.Drawing.SystemColors.Control;
			Controls.Add(m_containerPanel);
		}

		/// <summary>
		/// The panel that holds the pane's controls.
		/// </summary>
		[Browsable(false)]
		public Panel ContainerPanel
		{
			get { return m_containerPanel; }
		}
	}
}
