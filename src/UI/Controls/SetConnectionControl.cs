using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

using Quest.Windows.Utils.Network;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Summary description for SetConnectionControl.
	/// </summary>
	public class SetConnectionControl : UserControl
	{
		/// <summary>
		/// Event occur when ServerName was changed
		/// </summary>
		public event EventHandler ServerNameChanged;

		#region Designer Members
		private ComboBox m_ServerName;
		private Label label3;
		private Label m_label2;
		private TextBox m_password;
		private TextBox m_login;
		private RadioButton m_checkWin;
		private RadioButton m_checkSql;
		private Button m_btnBrowse;
		private Label m_lblServer;
		private System.ComponentModel.Container components = null;
		#endregion

		#region Data Members
		private ConnectParams m_connectParams = new ConnectParams();
		private string m_savedPassword = string.Empty;
		#endregion

		/// <summary>
		/// Встраивание функционала выбора параметров соединения
		/// с базой данных в другие существующие окна
		/// </summary>
		public SetConnectionControl()
		{
			InitializeComponent();
			
			// Set values from settings
			m_ServerName.Items.Clear();
			// With no registered servers only "(local)" is offered; otherwise each registered
			// entry is added once, with duplicates judged by ConnectParams equality.
			if (Settings.RegisteredServers.Count == 0)
			{
				m_ServerName.Items.Add("(local)");
			}
			else
			{
				foreach (ConnectParams p in Settings.RegisteredServers)
				{
					if (!m_ServerName.Items.Contains(p))
					{
						m_ServerName.Items.Add(p);
					}
				}
			}

			// Инициализация элементов управления
			m_checkWin_CheckedChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetConnectionControl));
			this.m_ServerName = new ComboBox();
			this.label3 = new Label();
			this.m_label2 = new Label();
			this.m_password = new TextBox();
			this.m_login = new TextBox();
			this.m_checkWin = new RadioButton();
			this.m_checkSql = new RadioButton();
			this.m_btnBrowse = new Button();
			this.m_lblServer = new Label();
			this.SuspendLayout();
			// 
			// m_ServerName
			// 
			resources.ApplyResources(this.m_ServerName, "m_ServerName");
			this.m_ServerName.Name = "m_ServerName";
			this.m_ServerName.SelectedIndexChanged += new EventHandler(this.m_ServerName_SelectedIndexChanged);
			this.m_ServerName.TextChanged += new EventHandler(this.m_ServerName_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// m_label2
			// 
			resources.ApplyResources(this.m_label2, "m_label2");
			this.m_label2.Name = "m_label2";
			// 
			// m_password
			// 
			resources.ApplyResources(this.m_password, "m_password");
			this.m_password.Name = "m_password";
			this.m_password.TextChanged += new EventHandler(this.m_password_TextChanged);
			// 
			// m_login
			// 
			resources.ApplyResources(this.m_login, "m_login");
			this.m_login.Name = "m_login";
			this.m_login.TextChanged += new EventHandler(this.m_ServerName_TextChanged);
			// 
			// m_checkWin
			// 
			this.m_checkWin.Checked = true;
			resources.ApplyResources(this.m_checkWin, "m_checkWin");
			this.m_checkWin.Name = "m_checkWin";
			this.m_checkWin.TabStop = true;
			this.m_checkWin.CheckedChanged += new EventHandler(this.m_checkWin_CheckedChanged);
			// 
			// m_checkSql
			// 
			resources.ApplyResources(this.m_checkSql, "m_checkSql");
			this.m_checkSql.Name = "m_checkSql";
			this.m_checkSql.CheckedChanged += new EventHandler(this.m_checkWin_CheckedChanged);
			// 
			// m_btnBrowse
			// 
			resources.ApplyResources(this.m_btnBrowse, "m_btnBrowse");
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Click += new EventHandler(this.m_btnBrowse_Click);
			// 
			// m_lblServer
			// 
			resources.ApplyResources(this.m_lblServer, "m_lblServer");
			this.m_lblServer.Name = "m_lblServer";
			// 
			// SetConnectionControl
			// 
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.m_ServerName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.m_label2);
			this.Controls.Add(this.m_password);
			this.Controls.Add(this.m_login);
			this.Controls.Add(this.m_checkWin);
			this.Controls.Add(this.m_checkSql);
			this.Controls.Add(this.m_btnBrowse);
			this.Controls.Add(this.m_lblServer);
			resources.ApplyResources(this, "$this");
			this.Name = "SetConnectionControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Server name
		/// </summary>
		internal string ServerName
		{
			get { return this.m_ServerName.Text; }
			// The value is trimmed, so a null value throws NullReferenceException.
			set { this.m_ServerName.Text = value.Trim(); }
		}

		/// <summary>
		/// Login name
		/// </summary>
		internal string Login
		{
			get { return (!NTAuth) ? m_login.Text : string.Empty; }
			set
			{ 
				if (!NTAuth)
				{
					m_login.Text = value;
				}
			}
		}

		/// <summary>
		/// Password
		/// </summary>
		internal string Password
		{
			get
			{
				if (NTAuth)
				{
					return string.Empty;
				}
				// Проверяем, проставлено ли кодированное значение
				if (m_password.Text == "**********")
				{
					// The mask means the password came through the setter and is kept in
					// m_savedPassword; any typed text is returned as is.
					return m_savedPassword;
				}
				return m_password.Text;
			}
			set
			{
				if (!NTAuth)
				{
					// The mask must be written before the saved password, because changing the
					// text box runs m_password_TextChanged, which clears m_savedPassword.
					m_password.Text = "**********"; 
					m_savedPassword = value;
				}
			}
		}

		/// <summary>
		/// Is NT Authentication used
		/// </summary>
		internal bool NTAuth
		{
			get { return m_checkWin.Checked; }
			set 
			{ 
				m_checkWin.Checked = value; 
				m_checkSql.Checked = !value;
				// Called directly because assigning an unchanged Checked raises no CheckedChanged,
				// so the login and password are reset on every assignment.
				m_checkWin_CheckedChanged(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Flag shows if the control is valid
		/// </summary>
		internal bool IsValid
		{
			// Same checks as ValidateData but with no message box or focus change.
			get
			{
				// Проверка на пустоту имени сервера
				if (this.m_ServerName.Text.Trim().Length == 0) return false;

				// Проверка наличия имени пользователя в SQL авторизации
				if (m_checkSql.Checked && m_login.Text.Trim().Length == 0) return false;

				return true;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Validate exists data
		/// </summary>
		/// <returns>Exists data is valid</returns>
		public bool ValidateData()
		{
			// Проверка на пустоту имени сервера
			if (m_ServerName.Text.Trim() == string.Empty)
			{
				MessageBox.Show(this, Settings.GetString("Info_SetServerName"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				m_ServerName.Focus();
				return false;
			}

			// Проверка наличия имени пользователя в SQL авторизации
			if (m_checkSql.Checked && m_login.Text.Trim() == string.Empty)
			{
				MessageBox.Show(this, Settings.GetString("Info_SetUserName"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				m_login.Focus();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get connection string using specified parameters
		/// </summary>
		/// <returns>Connection string</returns>
		public string GetConnectionString()
		{
			// Built from the properties, so Windows authentication gives an empty login and
			// password and a masked password resolves to the stored one.
			ConnectParams cParams = new ConnectParams();
			cParams.Server = this.ServerName;
			cParams.NTAuth = this.NTAuth;
			cParams.Login = this.Login;
			cParams.Password = this.Password;
			return cParams.GetConnectionString();
		}

		/// <summary>
		/// Test connection to server
		/// </summary>
		public void TestConnection()
		{
			// Opening is the whole test; a failure reaches the caller as the exception thrown by
			// Open.
			using (SqlConnection conn = new SqlConnection(this.GetConnectionString()))
			{
				conn.Open();
			}
		}

		#endregion

		#region Control Events

		/// <summary>
		/// Обработка нажатия кнопки [Browse] - выбора имени сервера
		/// из сети
		/// </summary>
		private void m_btnBrowse_Click(object sender, EventArgs e)
		{
			// Настраиваем интервал для сбора имен серверов
			ServersEnumDialog.SearchInterval = 30000;

			// SearchInterval is static, so the value set above applies to every ServersEnumDialog.
			ServersEnumDialog dlgServers = new ServersEnumDialog();
			dlgServers.ShowInTaskbar = false;

			if (dlgServers.ShowDialog(this) == DialogResult.OK)
			{
				// This raises TextChanged, which drops a masked stored password.
				this.m_ServerName.Text = dlgServers.SelectedServer;
			}
		}

		private void m_ServerName_TextChanged(object sender, EventArgs e)
		{
			// Clearing the mask also clears m_savedPassword, so a stored password does not carry
			// over to an edited server name or login.
			if (this.m_password.Text == "**********")
			{
				this.m_password.Text = string.Empty;
			}

			// Callback activation
			if (ServerNameChanged != null)
			{
				ServerNameChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Изменение состояния checkbox, выбора проверки подлинности
		/// </summary>
		private void m_checkWin_CheckedChanged(object sender, EventArgs e)
		{
			// Login and password can be edited only under SQL authentication.
			this.m_login.Enabled = this.m_checkSql.Checked;
			this.m_password.Enabled = this.m_checkSql.Checked;

			if (this.m_checkSql.Checked)
			{
				// If an SQL authentication is checked then suggest SysAdmin
				m_login.Text = "sa";
				m_password.Text = string.Empty;
			}
			else
			{
				// For NT authentication suggest a user name
				m_login.Text = System.Windows.Forms.SystemInformation.UserDomainName
					+ @"\"
					+ System.Windows.Forms.SystemInformation.UserName;
				m_password.Text = string.Empty;
			}

			// Any switch of authentication discards the stored password.
			m_savedPassword = string.Empty;

			// Callback activation
			if (ServerNameChanged != null)
			{
				ServerNameChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Текст по полю с паролем был изменен
		/// </summary>
		private void m_password_TextChanged(object sender, EventArgs e)
		{
			m_savedPassword = string.Empty;
		}

		/// <summary>
		/// Изменился выбранный сервер в предложенном списке
		/// </summary>
		private void m_ServerName_SelectedIndexChanged(object sender, EventArgs e)
		{
			ConnectParams param = m_ServerName.SelectedItem as ConnectParams;
			if (param != null)
			{
				this.ServerName = param.Server;
				// NTAuth must be set before Login and Password: its setter resets both fields, and
				// their setters ignore values under Windows authentication.
				this.NTAuth = param.NTAuth;
				this.Login = param.Login;
				this.Password = param.Password;
			}
		}

		#endregion
	}
}
