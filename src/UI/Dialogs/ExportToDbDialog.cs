/*
 * Lets the user choose a SQL Server connection, a database and a table, and returns the choices
 * through ConnectParams and TableName once OK passes validation. The database and table combo
 * boxes fill themselves from the server the first time they drop down, and two flags remember that
 * a list is already loaded. Changing the server clears both flags, and changing the database text
 * clears the table flag, so the next drop-down queries again.
 */
namespace Quest.LogReader.SqlServer.UI.Dialogs
{
    using Quest.LogReader.SqlServer.PL;
    using Quest.LogReader.SqlServer.UI.Controls;
    using System;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Windows.Forms;

    public class ExportToDbDialog : Form
    {
        private SetConnectionControl m_setConnectionControl;
        private ComboBox m_dbList;
        private Label m_lblTableName;
        private Button m_btnOk;
        private Button m_btnCancel;
        private Label m_lblDatabase;
        private ConnectParams m_connectParams = new ConnectParams();
        /// <summary>
        /// True once the database list has loaded from the current server. A failed load leaves it
        /// false, so the next drop-down tries again; m_loadTables plays the same role for the table
        /// list.
        /// </summary>
        private bool m_loadDatabases;
        private bool m_loadTables;
        private ComboBox m_boxTableName;

        public ExportToDbDialog()
        {
            this.InitializeComponent();
            this.m_setConnectionControl.ServerNameChanged += new EventHandler(this.m_setConnectionControl_ServerNameChanged);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportToDbDialog));
            this.m_setConnectionControl = new SetConnectionControl();
            this.m_dbList = new ComboBox();
            this.m_lblDatabase = new Label();
            this.m_lblTableName = new Label();
            this.m_btnOk = new Button();
            this.m_btnCancel = new Button();
            this.m_boxTableName = new ComboBox();
            base.SuspendLayout();
            resources.ApplyResources(this.m_setConnectionControl, "m_setConnectionControl");
            this.m_setConnectionControl.BackColor = SystemColors.Control;
            this.m_setConnectionControl.Name = "m_setConnectionControl";
            this.m_setConnectionControl.ServerNameChanged += new EventHandler(this.m_setConnectionControl_ServerNameChanged);
            resources.ApplyResources(this.m_dbList, "m_dbList");
            this.m_dbList.Name = "m_dbList";
            this.m_dbList.DropDown += new EventHandler(this.m_dbList_DropDown);
            this.m_dbList.TextChanged += new EventHandler(this.m_dbList_TextChanged);
            resources.ApplyResources(this.m_lblDatabase, "m_lblDatabase");
            this.m_lblDatabase.FlatStyle = FlatStyle.System;
            this.m_lblDatabase.Name = "m_lblDatabase";
            resources.ApplyResources(this.m_lblTableName, "m_lblTableName");
            this.m_lblTableName.Name = "m_lblTableName";
            resources.ApplyResources(this.m_btnOk, "m_btnOk");
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.UseVisualStyleBackColor = true;
            this.m_btnOk.Click += new EventHandler(this.m_btnOk_Click);
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.m_boxTableName, "m_boxTableName");
            this.m_boxTableName.Name = "m_boxTableName";
            this.m_boxTableName.DropDown += new EventHandler(this.m_boxTableName_DropDown);
            this.AcceptButton = this.m_btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.m_btnCancel;
            base.Controls.Add(this.m_boxTableName);
            base.Controls.Add(this.m_btnCancel);
            base.Controls.Add(this.m_btnOk);
            base.Controls.Add(this.m_lblTableName);
            base.Controls.Add(this.m_lblDatabase);
            base.Controls.Add(this.m_dbList);
            base.Controls.Add(this.m_setConnectionControl);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ExportToDbDialog";
            base.ShowInTaskbar = false;
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void m_boxTableName_DropDown(object sender, EventArgs e)
        {
            // Skips the query when the table list is already loaded or no database is typed; in
            // either case the existing items stay.
            if (!this.m_loadTables && !(this.m_dbList.Text.Trim() == string.Empty))
            {
                this.Cursor = Cursors.WaitCursor;
                this.m_boxTableName.Items.Clear();
                // The database name goes through ScriptGenerator.GetBracketName before it is
                // placed in the three-part name, and type 'U' limits the result to user tables
                // sorted by name.
                string cmdText = string.Format("SELECT name FROM {0}..sysobjects WHERE type = 'U' ORDER BY name", ScriptGenerator.GetBracketName(this.m_dbList.Text));
                SqlConnection connection = new SqlConnection(this.m_setConnectionControl.GetConnectionString());
                SqlCommand command = new SqlCommand(cmdText, connection);
                try
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        this.m_boxTableName.Items.Add((string) reader["name"]);
                    }
                    // Set only after every row was read, so an error partway leaves a partly
                    // filled list that the next drop-down clears and reloads.
                    this.m_loadTables = true;
                }
                catch (Exception ex)
                {
                    this.Cursor = Cursors.Default;
                    MessageBoxAdv.ShowError(this, ex.Message);
                }
                finally
                {
                    connection.Close();
                    this.Cursor = Cursors.Default;
                }
            }
        }

        private void m_btnOk_Click(object sender, EventArgs e)
        {
            // The connection fields are checked first, then the database and then the table must
            // be non-blank; the first blank one gets an error message and the focus.
            if (this.m_setConnectionControl.ValidateData())
            {
                if (this.m_dbList.Text.Trim() == string.Empty)
                {
                    MessageBoxAdv.ShowError(this, Settings.GetString("Error_DbNotSet"));
                    this.m_dbList.Focus();
                }
                else if (this.m_boxTableName.Text.Trim() == string.Empty)
                {
                    MessageBoxAdv.ShowError(this, Settings.GetString("Error_TableNotSet"));
                    this.m_boxTableName.Focus();
                }
                else
                {
                    // Login and password are copied even when Windows authentication is on. The
                    // table name is not stored here; callers read it from TableName.
                    this.m_connectParams.Server = this.m_setConnectionControl.ServerName;
                    this.m_connectParams.NTAuth = this.m_setConnectionControl.NTAuth;
                    this.m_connectParams.Login = this.m_setConnectionControl.Login;
                    this.m_connectParams.Password = this.m_setConnectionControl.Password;
                    this.m_connectParams.Database = this.m_dbList.Text;
                    // Setting DialogResult closes the modal dialog with OK; after any failed check
                    // the dialog stays open.
                    base.DialogResult = DialogResult.OK;
                }
            }
        }

        private void m_dbList_DropDown(object sender, EventArgs e)
        {
            if (!this.m_loadDatabases)
            {
                this.Cursor = Cursors.WaitCursor;
                this.m_dbList.Items.Clear();
                // Database ids 1 through 4 are left out of the list. cmptlevel is selected, but
                // only name is read.
                string cmdText = "SELECT db.name, db.cmptlevel FROM master..sysdatabases db WHERE db.dbid>4 ORDER BY db.name ";
                SqlConnection connection = new SqlConnection(this.m_setConnectionControl.GetConnectionString());
                SqlCommand command = new SqlCommand(cmdText, connection);
                try
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        this.m_dbList.Items.Add((string) reader["name"]);
                    }
                    this.m_loadDatabases = true;
                }
                catch (Exception ex)
                {
                    this.Cursor = Cursors.Default;
                    MessageBoxAdv.ShowError(this, ex.Message);
                }
                finally
                {
                    connection.Close();
                    this.Cursor = Cursors.Default;
                }
            }
        }

        private void m_dbList_TextChanged(object sender, EventArgs e)
        {
            // Any edit of the database text, whether typed or picked from the list, invalidates
            // the cached table list.
            this.m_loadTables = false;
        }

        private void m_setConnectionControl_ServerNameChanged(object sender, EventArgs e)
        {
            // Both lists stay disabled until the connection control reports valid settings. Both
            // caches are dropped so the next drop-down asks the new server.
            this.m_dbList.Enabled = this.m_setConnectionControl.IsValid;
            this.m_boxTableName.Enabled = this.m_setConnectionControl.IsValid;
            this.m_loadDatabases = false;
            this.m_loadTables = false;
        }

        public ConnectParams ConnectParams
        {
            get
            {
                return this.m_connectParams;
            }
            set
            {
                this.m_setConnectionControl.ServerName = value.Server;
                this.m_setConnectionControl.NTAuth = value.NTAuth;
                // With Windows authentication, the login and password already in the control keep
                // their current values.
                if (!value.NTAuth)
                {
                    this.m_setConnectionControl.Login = value.Login;
                    this.m_setConnectionControl.Password = value.Password;
                }
                // This also raises TextChanged, which clears the table cache. The setter leaves
                // the object returned by the getter untouched.
                this.m_dbList.Text = value.Database;
            }
        }

        public string TableName
        {
            get
            {
                return this.m_boxTableName.Text.Trim();
            }
            set
            {
                this.m_boxTableName.Text = value;
            }
        }
    }
}
