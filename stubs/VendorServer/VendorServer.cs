// Stand-in for the vendor's web server that Constants names (TRACK_INSTALL_URL,
// REGISTERED_NAME_URL and LOG_URL), so that NoteLens can be run on this machine.
// The licence calls always refuse ("Bad keycode"); each log upload is kept as a file.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
	public class VendorServer
	{
		private HttpListener listener;
		private string folder;
		private int received;

		/// <summary>
		/// Answers on the prefix (such as "http://*:80/") and keeps the uploaded logs in the folder.
		/// </summary>
		public VendorServer(string prefix, string folder)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Thread thread = new Thread(new ThreadStart(Serve));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		static void Main(string[] args)
		{
			string prefix = (args.Length > 0) ? args[0] : "http://*:80/";
			string folder = (args.Length > 1) ? args[1] : "received-logs";
			new VendorServer(prefix, folder);
			Console.WriteLine("Vendor server stand-in on " + prefix + ", logs kept in " + Path.GetFullPath(folder));
			Thread.Sleep(Timeout.Infinite);
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Answer(context);
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			string answer;
			if (path.EndsWith("/db/trackinstall.php") || path.EndsWith("/db/getname.php"))
			{
				answer = "Bad keycode";
			}
			else if (path.EndsWith("/LogServer/LogServer.aspx") && context.Request.HttpMethod == "POST")
			{
				string log;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					log = reader.ReadToEnd();
				}
				int number = Interlocked.Increment(ref received);
				File.WriteAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + number + ".txt"), log);
				answer = "OK";
			}
			else
			{
				context.Response.StatusCode = 404;
				answer = "Not found";
			}
			byte[] body = Encoding.ASCII.GetBytes(answer);
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
