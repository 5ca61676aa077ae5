using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NoteLens;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NoteLens.Tests
{
	/// <summary>
	/// Runs the tests' window work on one thread that keeps a message loop, as the program's own
	/// thread does, and starts NoteLens as Main does, on a folder and registry of the test's own.
	/// </summary>
	public static class Harness
	{
		private static Control ui;

		public static void Run(Action action)
		{
			if (ui == null)
			{
				string home = Environment.GetEnvironmentVariable("HOME");
				if (!home.StartsWith(Path.GetTempPath()))
					throw new InvalidOperationException("Run the tests with a HOME of their own (see README).");
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
				// The licence's calls to the vendor go to a port of this machine where nothing answers.
				Constants.TRACK_INSTALL_URL = "http://localhost:" + FreePort() + "/db/trackinstall.php";
				Constants.REGISTERED_NAME_URL = "http://localhost:" + FreePort() + "/db/getname.php";
				ManualResetEvent ready = new ManualResetEvent(false);
				Thread thread = new Thread(delegate ()
				{
					ui = new Control();
					ui.CreateControl();
					ready.Set();
					Application.Run();
				});
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				ready.WaitOne();
			}
			Exception error = null;
			ui.Invoke((MethodInvoker) delegate
			{
				try { action(); }
				catch (Exception e) { error = e; }
				finally { foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Dispose(); }
			});
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// A first start: no NoteLens folder, no licence, and a store folder holding the files given
		/// as name and text pairs.
		/// </summary>
		public static NoteLensForm StartNew(params string[] files)
		{
			if (Directory.Exists(NoteLensForm.NoteLensFolder))
				Directory.Delete(NoteLensForm.NoteLensFolder, true);
			Registry.CurrentUser.DeleteSubKeyTree(Constants.KEY_SOFTWARE, false);
			Directory.CreateDirectory(StoreFolder);
			for (int i = 0; i < files.Length; i += 2)
				File.WriteAllText(Path.Combine(StoreFolder, files[i]), files[i + 1]);
			return Restart(null);
		}

		/// <summary>
		/// Closes the window, as the user does, and starts the program again in what is a new
		/// process to NoteLens: no note of the last run is still known.
		/// </summary>
		public static NoteLensForm Restart(NoteLensForm notelens)
		{
			if (notelens != null)
				notelens.Close();
			((Hashtable) typeof(Note).GetField("idTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			typeof(Note).GetField("numTrash", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
			notelens = NoteLensForm.Start();
			if (notelens != null)
				notelens.Show();
			return notelens;
		}

		/// <summary>
		/// Writes a file in a folder outside the store, under the test's HOME, and returns its path.
		/// </summary>
		public static string OutsideFile(string name, string text)
		{
			string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "outside");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, name), text);
			return Path.Combine(folder, name);
		}

		public static int FreePort()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint) free.LocalEndpoint).Port;
			free.Stop();
			return port;
		}

		public static string StoreFolder
		{
			get { return Path.Combine(NoteLensForm.NoteLensFolder.Replace('\\', '/'), "store"); }
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T) parent.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Clicks the menu item at the path of texts, such as "File", "New".
		/// </summary>
		public static void Click(Form form, params string[] path)
		{
			Menu menu = form.Menu;
			foreach (string text in path)
				menu = menu.MenuItems.Cast<MenuItem>().First(item => item.Text.Replace("&", "") == text);
			((MenuItem) menu).PerformClick();
		}

		public static string[] Listed(NoteLensForm notelens)
		{
			return notelens.NoteList.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
		}

		/// <summary>
		/// Runs the action on the dialog of the type, and of the title when one is given, once it is open.
		/// </summary>
		public static void WhenOpen<T>(Action<T> action, string title = null) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible && (title == null || form.Text == title));
				if (dialog != null)
				{
					timer.Stop();
					action(dialog);
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Drags the note onto the tree node, through the tree's DragOver and DragDrop events;
		/// returns the effect that DragOver allowed.
		/// </summary>
		public static DragDropEffects Drop(NoteLensForm notelens, Note note, TreeNode node)
		{
			TreeView tree = notelens.TreeView;
			node.EnsureVisible();
			System.Drawing.Point point = tree.PointToScreen(new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + node.Bounds.Height / 2));
			DragEventArgs e = new DragEventArgs(new DataObject(note), 0, point.X, point.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.None);
			Raise(tree, "OnDragOver", e);
			if (e.Effect != DragDropEffects.None)
				Raise(tree, "OnDragDrop", e);
			return e.Effect;
		}

		/// <summary>
		/// Types the label into the node's label editor and ends the edit, as the user does.
		/// </summary>
		public static void EditLabel(TreeNode node, string label)
		{
			if (!node.IsEditing)
				node.BeginEdit();
			node.TreeView.Controls.OfType<TextBox>().First().Text = label;
			node.EndEdit(false);
			Application.DoEvents();
		}

		public static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] {e});
		}

		public static Note NoteOf(NoteLensForm notelens, string subject)
		{
			return notelens.Store.Notes.Cast<Note>().First(note => note.Subject == subject);
		}
	}
}
