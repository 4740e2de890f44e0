// Stand-in for Query Analyzer (isqlw.exe): reads the options the undo/redo wizard starts it with
// (-S server, -U login, -P password, -E, -d database, -f file) and shows the file's script in a
// window titled with the server and database.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace QueryAnalyzerStandIn
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string server = null, database = null, login = null, file = null;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "-S": server = args[++i]; break;
					case "-U": login = args[++i]; break;
					case "-P": i++; break;
					case "-E": login = "(Windows authentication)"; break;
					case "-d": database = args[++i]; break;
					case "-f": file = args[++i]; break;
				}
			}
			// the title names the connection as the options give it, e.g. "[server].[database].[login]"
			List<string> connection = new List<string>();
			foreach (string part in new string[] { server, database, login })
			{
				if (part != null)
					connection.Add(part);
			}
			Form form = new Form();
			form.Text = "Query - " + (connection.Count > 0 ? String.Join(".", connection) : "(not connected)") + " - " + Path.GetFileName(file);
			form.Size = new Size(800, 600);
			TextBox script = new TextBox();
			script.Multiline = true;
			script.ScrollBars = ScrollBars.Both;
			script.WordWrap = false;
			script.Font = new Font(FontFamily.GenericMonospace, 9);
			script.Dock = DockStyle.Fill;
			script.Text = file != null ? File.ReadAllText(file) : String.Empty;
			form.Controls.Add(script);
			// the text box selects all its text when it first takes the focus
			form.Shown += delegate { script.Select(0, 0); };
			Application.Run(form);
		}
	}
}
