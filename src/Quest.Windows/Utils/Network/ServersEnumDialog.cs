/*
 * Builds its controls in code, then on first show sends one broadcast request, starts an
 * asynchronous receive loop and a timer. Each answer is parsed off the UI thread into server names
 * and handed to the UI thread with BeginInvoke, where names already listed are dropped. The timer
 * tick or the closing of the form runs stopSearch, which closes the socket; that ends the receive
 * loop and reports how many servers were found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace Quest.Windows.Utils.Network
{
	/// <summary>
	/// Lets the user pick a SQL Server on the local network. While the dialog is open it
	/// broadcasts a SQL Server Resolution Protocol request (UDP port 1434) and lists the
	/// instances that answer within SearchInterval.
	/// </summary>
	public class ServersEnumDialog : Form
	{
		private const int BrowserPort = 1434;
		private const byte ClientBroadcast = 0x02;
		private const byte ServerResponse = 0x05;

		/// <summary>
		/// Static, so it is shared by every dialog; it is read in OnShown, so a change applies to
		/// dialogs shown after it.
		/// </summary>
		private static int s_searchInterval = 5000;

		private ListBox m_list;
		private Label m_status;
		private Button m_btnOk;
		/// <summary>
		/// A Windows Forms timer, so its Tick and therefore stopSearch run on the UI thread.
		/// </summary>
		private Timer m_timer;
		/// <summary>
		/// Null before the first show and after stopSearch, which uses null to tell that the search
		/// is already stopped.
		/// </summary>
		private UdpClient m_udp;

		public ServersEnumDialog()
		{
			m_list = new ListBox();
			m_status = new Label();
			m_btnOk = new Button();
			Button btnCancel = new Button();
			m_timer = new Timer();
			SuspendLayout();

			m_status.Text = "Searching for servers...";
			m_status.Location = new Point(12, 9);
			m_status.Size = new Size(296, 18);
			m_status.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_list.Location = new Point(12, 30);
			m_list.Size = new Size(296, 200);
			m_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_list.Sorted = true;
			// OK stays disabled until an item is selected, so OK can only close the dialog with a
			// server chosen.
			m_list.SelectedIndexChanged += delegate { m_btnOk.Enabled = m_list.SelectedIndex >= 0; };
			// Setting DialogResult closes the modal dialog with OK, as the OK button would.
			m_list.DoubleClick += delegate { if (m_list.SelectedIndex >= 0) DialogResult = DialogResult.OK; };
			m_btnOk.Text = "OK";
			m_btnOk.Enabled = false;
			m_btnOk.DialogResult = DialogResult.OK;
			m_btnOk.Location = new Point(152, 240);
			m_btnOk.Size = new Size(75, 23);
			m_btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(233, 240);
			btnCancel.Size = new Size(75, 23);
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// stopSearch stops the timer, so the tick takes effect once per search.
			m_timer.Tick += delegate { stopSearch(); };

			ClientSize = new Size(320, 275);
			Controls.AddRange(new Control[] { m_status, m_list, m_btnOk, btnCancel });
			AcceptButton = m_btnOk;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Select Server";
			ResumeLayout(false);
		}

		/// <summary>
		/// How long, in milliseconds, the dialog collects answers.
		/// </summary>
		public static int SearchInterval
		{
			get { return s_searchInterval; }
			set { s_searchInterval = value; }
		}

		/// <summary>
		/// "HOST" or "HOST\INSTANCE" of the chosen server; empty if none is chosen.
		/// </summary>
		public string SelectedServer
		{
			// The list holds only the strings added by addServers, so the cast holds.
			get { return m_list.SelectedIndex < 0 ? string.Empty : (string)m_list.SelectedItem; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			try
			{
				m_udp = new UdpClient();
				m_udp.EnableBroadcast = true;
				m_udp.Send(new byte[] { ClientBroadcast }, 1, new IPEndPoint(IPAddress.Broadcast, BrowserPort));
				// The client goes in as the async state, so the callback keeps using this socket
				// even after m_udp is set to null.
				m_udp.BeginReceive(received, m_udp);
			}
			catch (SocketException ex)
			{
				// On a socket error the timer is not started; the error text stays in the status
				// and the list stays empty.
				m_status.Text = ex.Message;
				return;
			}
			// Timer.Interval must be at least 1, so a SearchInterval of 0 or less becomes 1 ms.
			m_timer.Interval = Math.Max(1, s_searchInterval);
			m_timer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Closing the socket here ends the receive loop, so no answer is added to a closed
			// form.
			stopSearch();
			base.OnFormClosed(e);
		}

		private void stopSearch()
		{
			m_timer.Stop();
			// When the tick has already stopped the search, closing the form returns here, so the
			// socket is closed and the status set only once.
			if (m_udp == null)
				return;
			// Closing makes the pending receive complete with ObjectDisposedException in received,
			// which ends the loop.
			m_udp.Close();
			m_udp = null;
			m_status.Text = string.Format("{0} server(s) found.", m_list.Items.Count);
		}

		private void received(IAsyncResult result)
		{
			// Taken from the async state, not from m_udp, which may already be null.
			UdpClient udp = (UdpClient)result.AsyncState;
			IPEndPoint from = null;
			byte[] data;
			try
			{
				data = udp.EndReceive(result, ref from);
				// The next receive is armed before parsing, so answers from further hosts keep
				// arriving while this one is handled.
				udp.BeginReceive(received, udp);
			}
			catch (ObjectDisposedException)
			{
				// Returning without re-arming ends the loop once the socket is closed.
				return;
			}
			catch (SocketException)
			{
				return;
			}
			try
			{
				// ListBox items must only be changed on the UI thread, so the parsed names are
				// queued there.
				BeginInvoke(new Action<string[]>(addServers), new object[] { parseResponse(data) });
			}
			catch (InvalidOperationException)
			{
				// The dialog was closed meanwhile.
			}
		}

		private void addServers(string[] servers)
		{
			foreach (string server in servers)
			{
				// A host that answers more than once would otherwise be listed twice.
				if (!m_list.Items.Contains(server))
					m_list.Items.Add(server);
			}
		}

		/// <summary>
		/// SVR_RESP: 0x05, a 2-byte length, then "ServerName;H;InstanceName;I;...;;" for each
		/// instance of the answering host.
		/// </summary>
		private static string[] parseResponse(byte[] data)
		{
			List<string> servers = new List<string>();
			// A datagram shorter than the header, or of another type, yields no servers.
			if (data.Length < 3 || data[0] != ServerResponse)
				return servers.ToArray();
			// Skips the type byte and the two length bytes; the text runs to the end of the
			// datagram.
			string[] tokens = Encoding.Default.GetString(data, 3, data.Length - 3).Split(';');
			string host = null;
			// i + 1 < tokens.Length keeps tokens[++i] in range for the value after each key.
			for (int i = 0; i + 1 < tokens.Length; i++)
			{
				// For
				// "ServerName;DB1;InstanceName;MSSQLSERVER;...;;ServerName;DB1;InstanceName;SALES;..."
				// the host becomes DB1 and the instances give "DB1" and "DB1\SALES".
				if (tokens[i] == "ServerName")
					host = tokens[++i];
				else if (tokens[i] == "InstanceName" && host != null)
				{
					string instance = tokens[++i];
					// The instance named MSSQLSERVER is listed by its bare host name; any other
					// becomes host\instance.
					servers.Add(string.Compare(instance, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase) == 0 ? host : host + @"\" + instance);
				}
			}
			return servers.ToArray();
		}
	}
}
