/*
 * Shows a byte array or a string as text in a read-only box inside a modal dialog. Each Show
 * method fills the box and then blocks in ShowDialog.
 */
using System.Data;
using System.Text;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Summary description for DataViewForm.
	/// </summary>
	public partial class DataViewForm : System.Windows.Forms.Form
	{
		public DataViewForm()
		{
			InitializeComponent();
		}

		public void ShowBinary(byte[] data)
		{
			m_boxText.Text = DataReader.ValueToString(data);
			ShowDialog();
		}

		public void ShowText(byte[] data)
		{
			m_boxText.Text = Encoding.ASCII.GetString(data);
			ShowDialog();
		}

		public void ShowNText(byte[] data)
		{
			// Encoding.Unicode decodes UTF-16 little-endian, two bytes per character.
			m_boxText.Text = Encoding.Unicode.GetString(data);
			ShowDialog();
		}

		public void ShowString(string data)
		{
			m_boxText.Text = data;
			ShowDialog();
		}
	}
}
