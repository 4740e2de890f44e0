/*
 * Drives MainContainerControlEnterprise, hosted in a plain Form, against a StandIn server and
 * checks its server tree. The tests cover connecting, creating and renaming groups, deleting,
 * favourites, a full start through Program.Main, and the import wizard from a file, the registry
 * and an XML registration file. The constructor saves the configuration file's text, deletes the
 * file and registers the StandIn at the root. Dispose writes the saved text back, or deletes the
 * test's file when there was none. Dialogs are answered by Modal.When handlers set up before the
 * action that opens them. show can be called again to rebuild the form, so a test can check what
 * is read back from the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard;
using Quest.LogReader.SqlServer.Wrappers;
using Quest.LogReader.SqlServer.Tests.UI;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.Server
{
	// The enterprise container with its server tree, on a configuration file of the test's own
	// (the user's file is put back afterwards).
	public class ServerTreeTests : IDisposable
	{
		/// <summary>
		/// Null when no configuration file existed, so Dispose deletes instead of restoring.
		/// </summary>
		private readonly string m_saved;
		private readonly StandIn m_server = new StandIn();
		private Form m_form;
		private MainContainerControlEnterprise m_container;
		private TreeView m_tree;

		public ServerTreeTests()
		{
			// Read before the delete, so the text survives for Dispose.
			m_saved = File.Exists(Settings.ConfigFileName) ? File.ReadAllText(Settings.ConfigFileName) : null;
			File.Delete(Settings.ConfigFileName);
			// Every test starts with this server in the root group, which is why tests find it
			// among the root's children.
			register(m_server.Connect(""), "");
		}

		/// <summary>
		/// Registers the server in the group of the configuration file, as its wrapper does (the wrapper
		/// reads the file first, and a missing one is made).
		/// </summary>
		private static void register(Quest.LogReader.SqlServer.PL.ConnectParams connect, string group)
		{
			ConfigWrapper config = new ConfigWrapper(null);
			// Errors from reading are swallowed, so registration goes on whatever state the file
			// is in.
			try { config.EnumServers(delegate { return true; }); } catch (Exception) { }
			config.RegisterServer(new ServerWrapper(connect, group));
			config.Save();
		}

		public void Dispose()
		{
			// m_form is null when a test never called show.
			if (m_form != null)
				m_form.Dispose();
			m_server.Dispose();
			if (m_saved != null)
				File.WriteAllText(Settings.ConfigFileName, m_saved);
			else
				File.Delete(Settings.ConfigFileName);
		}

		private void show()
		{
			m_form = new Form();
			m_form.Size = new System.Drawing.Size(1000, 700);
			m_container = new MainContainerControlEnterprise();
			m_container.Dock = DockStyle.Fill;
			m_form.Controls.Add(m_container);
			m_form.Show();
			// The tree is reached by its position two levels down in the m_pnlServers panel, so a
			// layout change there breaks every test here.
			m_tree = (TreeView)Ui.Find<Control>(m_container, "m_pnlServers").Controls[0].Controls[0];
			Ui.Pump();
		}

		private static bool hasLabel(Control root, string text)
		{
			foreach (Control c in root.Controls)
				if (c.Visible && c.Text == text || hasLabel(c, text))
					return true;
			return false;
		}

		[Fact]
		public void ConnectedServerListsItsDatabasesAndShowsItsVersion()
		{
			show();
			// Nodes[0] is the root, and its first child is the server registered by the
			// constructor.
			TreeNode server = m_tree.Nodes[0].Nodes[0];
			Assert.Equal(m_server.Server, server.Text);
			m_tree.SelectedNode = server;
			// The server page's connect link; the connection dialog comes with the stored login.
			Modal.When(delegate(ConnectionForm dlg) { ((Button)dlg.AcceptButton).PerformClick(); });
			m_container.ExecuteAction(ActionCode.ServerConnect);
			// The wait lets the connection finish before the database nodes are read.
			Ui.WaitFor(() => server.Nodes.Count > 0);
			Assert.Equal(new[] { "master", "sample2008" }, new[] { server.Nodes[0].Text, server.Nodes[1].Text });
			Ui.Pump();
			// The version and agent status appear as labels on the server page after another pump.
			Assert.True(hasLabel(m_container, "10.0.1600.22"));
			Assert.True(hasLabel(m_container, Settings.GetString("Info_AgentNotInstalled")));
			m_tree.SelectedNode = server.Nodes[1];
			// Selecting the database node makes the tree control's connect parameters name that
			// database.
			Assert.Equal("sample2008", ((Quest.LogReader.SqlServer.UI.Controls.ServerTreeControl)m_tree.Parent).GetConnectParams().Database);
		}

		[Fact]
		public void CreatedGroupIsKeptInTheConfigurationFile()
		{
			show();
			Modal.When(delegate(ServerGroupForm dlg)
			{
				Ui.Find<TextBox>(dlg, "txtGroupName").Text = "Prod";
				Ui.Find<Button>(dlg, "btnOk").PerformClick();
			});
			m_container.ExecuteAction(ActionCode.GroupCreate);
			// The new group appears beside the server as a second child of the root.
			Ui.WaitFor(() => m_tree.Nodes[0].Nodes.Count == 2);
			Assert.Contains("<ServerGroup Name=\"Prod\"", File.ReadAllText(Settings.ConfigFileName));
		}

		[Fact]
		public void ASecondGroupOfAnExistingNameIsRefusedAndTheDialogStaysOpen()
		{
			// Writes a Prod group holding SubA (with server a) and SubB straight into the file
			// before show reads it.
			File.WriteAllText(Settings.ConfigFileName, File.ReadAllText(Settings.ConfigFileName).Replace("</Servers>",
				"<ServerGroup Name=\"Prod\"><ServerGroup Name=\"SubA\"><Server Name=\"a\" /></ServerGroup><ServerGroup Name=\"SubB\" /></ServerGroup></Servers>"));
			show();
			string message = null;
			bool open = false;
			Modal.When(delegate(ServerGroupForm dlg)
			{
				// Set up inside the dialog handler, before OK opens the message box.
				Modal.When(Modal.IsMessageBox, delegate(Form box) { message = Modal.CloseMessageBox(box); });
				// Lower-case prod still clashes with Prod, so the name check ignores case.
				Ui.Find<TextBox>(dlg, "txtGroupName").Text = "prod";
				Ui.Find<Button>(dlg, "btnOk").PerformClick();
				// Read before the cancel: the refused OK leaves the dialog shown with no result.
				open = dlg.Visible && dlg.DialogResult == DialogResult.None;
				Modal.Cancel(dlg);
			});
			m_container.ExecuteAction(ActionCode.GroupCreate);
			Ui.WaitFor(() => Modal.Done);
			Modal.Check();
			Assert.Equal("A Server Group with the same name already exists.", message);
			Assert.True(open);
			// a rename in the tree to a name that stands beside the group is refused as well
			TreeNode subB = m_tree.Nodes[0].Nodes[0].Nodes[1];
			message = null;
			Modal.When(Modal.IsMessageBox, delegate(Form box) { message = Modal.CloseMessageBox(box); });
			// suba clashes with its sibling SubA regardless of case.
			rename(subB, ActionCode.GroupRename, "suba");
			Ui.WaitFor(() => Modal.Done);
			Modal.Check();
			Assert.Equal("A Server Group with the same name already exists.", message);
			// The refused rename leaves the node's text as it was.
			Assert.Equal("SubB", subB.Text);
			// saved as on closing, and read again as on starting
			m_container.SaveVision();
			m_form.Dispose();
			show();
			// Prod[SubA[a[]]SubB[]] shows the whole hierarchy read back unchanged after the save
			// and rebuild.
			Assert.Equal("Prod[SubA[a[]]SubB[]]", outline(m_tree.Nodes[0].Nodes[0]));
			Assert.Equal(2, m_tree.Nodes[0].Nodes.Count);
		}

		/// <summary>Renames the node in the tree's edit box, which the action opens, as a user does.</summary>
		private void rename(TreeNode node, ActionCode action, string text)
		{
			m_tree.SelectedNode = node;
			m_container.ExecuteAction(action);
			// The action starts label editing, and the text can only be set once the edit box
			// exists.
			Ui.WaitFor(() => node.IsEditing);
			// Mono keeps the edit box out of the tree's Controls
			((TextBox)Ui.Field(m_tree, "edit_text_box")).Text = text;
			// EndEdit(false) commits the edit instead of cancelling it.
			node.EndEdit(false);
		}

		/// <summary>The description that the container's page header shows.</summary>
		private string header()
		{
			// The private m_description field of the page header is read through Ui.Field.
			return (string)Ui.Field(Ui.Find<PageHeaderControl>(m_container), "m_description");
		}

		/// <summary>
		/// Depth-first, so a node A with children B and C gives A[B[]C[]].
		/// </summary>
		private static string outline(TreeNode node)
		{
			string text = node.Text + "[";
			foreach (TreeNode child in node.Nodes)
				text += outline(child);
			return text + "]";
		}

		[Fact]
		public void DeletedServerAndGroupAreGoneAfterARestart()
		{
			// A second registration of the same server in group prod gives the root two children:
			// the prod group first, then the server.
			register(m_server.Connect(""), "prod");
			show();
			// the Delete that the right-click menu offers on the root's server, then on the group
			foreach (TreeNode node in new[] { m_tree.Nodes[0].Nodes[1], m_tree.Nodes[0].Nodes[0] })
			{
				m_tree.SelectedNode = node;
				// The menu is shown so its items match the selected node, and only an available
				// item titled Delete is clicked.
				m_tree.ContextMenuStrip.Show(m_tree, 0, 0);
				foreach (ToolStripItem item in m_tree.ContextMenuStrip.Items)
					if (item.Available && item.Text == "Delete")
						item.PerformClick();
				m_tree.ContextMenuStrip.Close();
				Ui.Pump();
				// the root, the deleted node's parent, is selected and its page shows
				Assert.Same(m_tree.Nodes[0], m_tree.SelectedNode);
				Assert.Equal("Registered servers", header());
			}
			m_form.Dispose();
			show();
			// After the rebuild the root has no children, and the file names no server.
			Assert.Equal(0, m_tree.Nodes[0].Nodes.Count);
			Assert.DoesNotContain("<Server ", File.ReadAllText(Settings.ConfigFileName));
		}

		[Fact]
		public void RenamedFavouriteShowsItsNameAndADeletedOneShowsTheRoot()
		{
			show();
			// Favourites must be shown before a favourite node appears in the tree.
			m_container.ShowFavorites = true;
			m_tree.SelectedNode = m_tree.Nodes[0].Nodes[0];
			m_container.ExecuteAction(ActionCode.FavoriteAdd);
			// The favourite appears as a second child of the root.
			Ui.WaitFor(() => m_tree.Nodes[0].Nodes.Count == 2);
			rename(m_tree.Nodes[0].Nodes[1], ActionCode.FavoriteRename, "Fav");
			Ui.Pump();
			// After the rename, the page header shows the favourite's new name.
			Assert.Equal("Fav", header());
			m_container.ExecuteAction(ActionCode.FavoriteDelete);
			Ui.WaitFor(() => m_tree.Nodes[0].Nodes.Count == 1);
			Assert.Same(m_tree.Nodes[0], m_tree.SelectedNode);
			Assert.Equal("Registered servers", header());
		}

		[Fact]
		public void ProgramClosesAfterAServerIsRegisteredAndKeepsIt()
		{
			// The program starts with no configuration file, a server is registered in its tree,
			// then its window is closed.
			File.Delete(Settings.ConfigFileName);
			// Picks out the main window by the container it holds, so the handlers below act on
			// that window when it opens.
			Predicate<Form> main = delegate(Form form) { return Ui.Find<MainContainerControlEnterprise>(form) != null; };
			// Once the main window opens, ServerCreate brings up the connection dialog answered
			// below.
			Modal.When(main, delegate(Form form) { Ui.Find<MainContainerControlEnterprise>(form).ExecuteAction(ActionCode.ServerCreate); });
			Modal.When(delegate(ConnectionForm dlg)
			{
				((TextBox)Ui.Field(dlg, "m_boxServer")).Text = m_server.Server;
				CredentialControl credential = (CredentialControl)Ui.Field(dlg, "m_credential");
				credential.NtAuth = false;
				credential.Login = "sa";
				((Button)dlg.AcceptButton).PerformClick();
			});
			// The window is closed only after a server has been registered, so the close has
			// something to save.
			Modal.When(delegate(Form form) { return main(form) && Settings.RegisteredServers.Count > 0; }, delegate(Form form) { form.Close(); });
			Exception thrown = null;
			// An exception in the window's close leaves the window open: the program's loop is ended.
			System.Threading.ThreadExceptionEventHandler caught = delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
			{
				thrown = e.Exception;
				// ExitThread ends Main's message loop, so the test returns and can check thrown.
				Application.ExitThread();
			};
			Application.ThreadException += caught;
			try
			{
				// Main is static and non-public, so it is called by reflection, and it returns
				// when its message loop ends.
				typeof(Settings).Assembly.GetType("Quest.LogReader.SqlServer.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			}
			finally
			{
				// Removed in finally so the handler does not outlive this test.
				Application.ThreadException -= caught;
			}
			Modal.Check();
			Assert.Null(thrown);
			// The file written on closing must name the registered server.
			Assert.Contains(m_server.Server, File.ReadAllText(Settings.ConfigFileName));
		}

		/// <summary>
		/// Runs the import wizard from the tree's Import link: from the file, or from the first
		/// source (Enterprise Manager) when file is null; all servers found are taken.
		/// </summary>
		private void import(string file)
		{
			Modal.When(delegate(IRSWizard wizard)
			{
				// Next leaves the first page; when a file is given, the file source and its name
				// are chosen before the next Next.
				Ui.Find<Button>(wizard, "btnNext").PerformClick();
				if (file != null)
				{
					Ui.Find<RadioButton>(wizard, "m_rdbFromFile").PerformClick();
					Ui.Find<TextBox>(wizard, "m_txtFileName").Text = file;
				}
				Ui.Find<Button>(wizard, "btnNext").PerformClick();
				// The pause lets the source list its servers before all of them are moved across
				// with btnToAll.
				Ui.Pump(300);
				Ui.Find<Button>(wizard, "btnToAll").PerformClick();
				Ui.Find<Button>(wizard, "btnNext").PerformClick();
				Ui.Find<Button>(wizard, "btnOk").PerformClick();
			});
			m_container.ExecuteAction(ActionCode.GroupImport);
		}

		[Fact]
		public void ImportedFileAddsItsServersOnceAndKeepsTheTreesOwn()
		{
			string file = Path.GetTempFileName();
			// The file holds one ungrouped connection to the StandIn server with login sa and one
			// Windows-authenticated connection named other inside group Prod.
			File.WriteAllText(file, "<ToadStudio><ConnectionHierarchy><DbPlatform name=\"SQL Server\"><Connections>"
				+ "<Connection><Host>" + m_server.Server + "</Host><User>sa</User><WinAuth>False</WinAuth></Connection></Connections>"
				+ "<Groups><Group name=\"Prod\"><Connections><Connection><Host>other</Host><WinAuth>True</WinAuth></Connection></Connections></Group></Groups>"
				+ "</DbPlatform></ConnectionHierarchy></ToadStudio>");
			// the tree's server stands in a subgroup of the file's group too, with a login of its own
			var second = m_server.Connect("");
			// A login other than sa, registered under prod\SubA, shows whether the import
			// overwrites an existing entry.
			second.Login = "sb";
			register(second, "prod\\SubA");
			show();
			import(file);
			// The import is done once the file's other server has been written.
			Ui.WaitFor(() => File.ReadAllText(Settings.ConfigFileName).Contains("other"));
			string servers = string.Empty;
			new ConfigWrapper(null).EnumServers(delegate(object data)
			{
				ServerWrapper server = (ServerWrapper)data;
				// Each server is written as group/name/login:password, with an empty login part
				// under Windows authentication.
				servers += server.Group + "/" + server.Name + "/" + (server.Connect.NTAuth ? "" : server.Connect.Login + ":" + server.Connect.Password) + ";";
				return true;
			});
			// The subgroup entry keeps sb, the file's Prod merges into the existing prod and gains
			// other, and the root's server, also in the file at the root, stays once with sa;
			// passwords read back as x.
			Assert.Equal("prod\\SubA/" + m_server.Server + "/sb:x;prod/other/;/" + m_server.Server + "/sa:x;", servers);
			File.Delete(file);
		}

		[Fact]
		public void ImportedManagementStudioServerIsRegisteredAtItsAddress()
		{
			// This folder under the user's application data holds the XML registration file the
			// import reads; any file already there is saved and written back in finally.
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Microsoft SQL Server", "90", "Tools", "Shell");
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "RegSrvr.xml");
			byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
			// The shown name differs from ServerName, and the test expects the node text and
			// connect parameters to take the ServerName address and the DATABASE option.
			File.WriteAllText(file, "<RegisteredServers><ServerType id=\"8c91a03d-f9b4-46c0-a305-b5dcc79ff907\">"
				+ "<Server name=\"Shown name\"><ConnectionInformation><ServerName>" + m_server.Server + "</ServerName><AuthenticationType>1</AuthenticationType>"
				+ "<UserName>sa</UserName><AdvancedOptions><DATABASE>" + StandIn.Database + "</DATABASE></AdvancedOptions></ConnectionInformation></Server>"
				+ "</ServerType></RegisteredServers>");
			// The configuration file is removed before show, so the tree's first server is
			// expected to be the imported one.
			File.Delete(Settings.ConfigFileName);
			try
			{
				show();
				import(null);
				Ui.WaitFor(() => m_tree.Nodes[0].Nodes.Count > 0);
				TreeNode server = m_tree.Nodes[0].Nodes[0];
				// ConnParam holds the connect parameters the import stored for the node.
				var cp = ((Quest.LogReader.SqlServer.PL.TreeObjects.ServerNode)server).ConnParam;
				Assert.Equal(new[] { m_server.Server, m_server.Server, StandIn.Database }, new[] { server.Text, cp.Server, cp.Database });
			}
			finally
			{
				if (saved != null)
					File.WriteAllBytes(file, saved);
				else
					File.Delete(file);
			}
		}

		[Fact]
		public void ImportFromEnterpriseManagerReadsItsRegistryGroups()
		{
			// exists records whether the key was already there, so cleanup removes only what the
			// test made.
			const string key = @"Software\Microsoft\MSSQLServer\SQLEW\Registered Servers X";
			bool existed = Registry.CurrentUser.OpenSubKey(key) != null;
			using (RegistryKey group = Registry.CurrentUser.CreateSubKey(key + @"\emgroup"))
				group.SetValue("emserver", new byte[] { 1 });
			using (RegistryKey group = Registry.CurrentUser.CreateSubKey(key + @"\emgroup\emsub"))
				group.SetValue("emsubserver", new byte[] { 1 });
			try
			{
				show();
				import(null);
				Ui.WaitFor(() => File.ReadAllText(Settings.ConfigFileName).Contains("emserver"));
				string servers = string.Empty;
				new ConfigWrapper(null).EnumServers(delegate(object data) { servers += ((ServerWrapper)data).Group + "/" + ((ServerWrapper)data).Name + ";"; return true; });
				// The root's server comes first, then the imported groups as backslash paths.
				Assert.Equal("/" + m_server.Server + @";emgroup/emserver;emgroup\emsub/emsubserver;", servers);
			}
			finally
			{
				// Deletes only emgroup when the key was already there, else the whole key.
				Registry.CurrentUser.DeleteSubKeyTree(existed ? key + @"\emgroup" : key);
			}
		}
	}
}
