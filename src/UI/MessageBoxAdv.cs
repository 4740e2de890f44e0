/*
 * Static helpers that show a MessageBox captioned with the application name, each with a fixed
 * button set and icon. ShowQuery returns true only for Yes.
 */
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI
{
	public abstract class MessageBoxAdv
	{
		static public void ShowError(IWin32Window owner, string message)
		{
			MessageBox.Show(owner, message, Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		static public void ShowWarning(IWin32Window owner, string message)
		{
			MessageBox.Show(owner, message, Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		static public void ShowInfo(IWin32Window owner, string message)
		{
			MessageBox.Show(owner, message, Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		static public bool ShowQuery(IWin32Window owner, string message)
		{
			return MessageBox.Show(owner, message, Settings.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}
		static public bool QueryConfirm(IWin32Window owner, string message)
		{
			// Returns true without asking when confirmations are turned off; otherwise the user's
			// Yes or No decides.
			return (!Settings.ShowConfirmations || ShowQuery(owner, message));
		}
	}
}
