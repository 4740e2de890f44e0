/*
 * Wraps login controls for choosing Windows or SQL Server authentication and exposes their values
 * as properties. The login and password boxes are enabled only while SQL Server authentication is
 * selected.
 */
using System;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Summary description for CredentialControl.
	/// </summary>
	public partial class CredentialControl : System.Windows.Forms.UserControl
	{
		internal bool Promt			
		{
			get{ return chkAlwaysPromtForLogin.Checked;   }
			set { chkAlwaysPromtForLogin.Checked = value; }
		}

		internal string Password
		{
			get{ return txtPassword.Text;    }
			set { txtPassword.Text = value;  }
		}
		
		internal bool NtAuth 
		{
			get { return rdbWindows.Checked;    }
			set { rdbWindows.Checked = value;   
			      rdbSQLServer.Checked = !value;
				}
		}

		internal string Login		
		{
			get{ return txtLoginName.Text;   }
			set { txtLoginName.Text = value; }
		}

		public CredentialControl()
		{
			InitializeComponent();
			// Brings the text boxes' enabled state in line with the designer default, where
			// Windows is checked.
			rdbWindows_CheckedChanged(null, System.EventArgs.Empty);
		}

		public bool IsValid()
		{
			if (rdbWindows.Checked)
			{
				return true;
			}

			// SQL Server authentication needs a non-empty login, but an empty password is
			// accepted.
			if (txtLoginName.Text.Length > 0)
			{
				return true;
			}

			return false;
		}

		private void rdbWindows_CheckedChanged(object sender, System.EventArgs e)
		{
			txtLoginName.Enabled = !rdbWindows.Checked;
			txtPassword.Enabled =  !rdbWindows.Checked;
		}
	}
}
