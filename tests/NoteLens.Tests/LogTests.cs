/*
 * Checks the weekly log upload: a form whose last send is set eight days back is restarted, and
 * with a local server listening the start asks once through the feedback dialog, posts the usage
 * and error logs and clears them locally. With nothing listening at the port, a transfer fails and
 * leaves both logs and the last-send time as they were.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class LogTests
	{
		private static string Folder
		{
			// Backslashes become slashes so the folder can be joined to log names with '/'.
			get { return NoteLensForm.NoteLensFolder.Replace('\\', '/') + "/"; }
		}

		/// <summary>
		/// Points the log upload at a free port of this machine and returns the port.
		/// </summary>
		private static int PointLogUrlHere()
		{
			int port = Harness.FreePort();
			// Constants.LOG_URL is static, so every later upload in the process goes to this port.
			Constants.LOG_URL = "http://localhost:" + port + "/LogServer/LogServer.aspx";
			return port;
		}

		/// <summary>
		/// A run that logs a new note and an error, and whose last send is over a week old.
		/// </summary>
		private static NoteLensForm RunAWeekAgo()
		{
			NoteLensForm notelens = Harness.StartNew();
			Harness.Click(notelens, "File", "New");
			notelens.Log.LogError("disk hiccup");
			// Eight days back is past the week that triggers an ask and send at the next start.
			notelens.LastUsageLogTransfer = DateTime.Now.AddDays(-8);
			return notelens;
		}

		[Fact]
		public void AWeekAfterTheLastSendTheStartAsksOnceAndSendsTheLogs()
		{
			string received = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "received");
			Stubs.VendorServer server = new Stubs.VendorServer("http://localhost:" + PointLogUrlHere() + "/", received);
			try
			{
				Harness.Run(delegate
				{
					NoteLensForm notelens = RunAWeekAgo();
					int asked = 0;
					Harness.WhenOpen<FeedbackOptions>(dialog =>
					{
						asked++;
						Harness.Find<Button>(dialog, "ok").PerformClick();
					});
					notelens = Harness.Restart(notelens);
					// The send completes while events are pumped; this waits up to 200 rounds of
					// 50 ms, about ten seconds, until the last-send time is within a day of now.
					for (int wait = 0; wait < 200 && DateTime.Now.Subtract(notelens.LastUsageLogTransfer).TotalDays > 1; wait++)
					{
						Application.DoEvents();
						Thread.Sleep(50);
					}
					Application.DoEvents();
					string[] logs = Directory.GetFiles(received).Select(File.ReadAllText).ToArray();
					Assert.Equal(1, asked);
					Assert.Contains(logs, log => log.Contains("NoteLens Usage") && log.Contains("\nNew, 2"));
					Assert.Contains(logs, log => log.Contains("NoteLens Error") && log.Contains("disk hiccup"));
					// After a good send the error log file is gone and the usage log no longer
					// holds the sent entry.
					Assert.False(File.Exists(Folder + Constants.ERROR_LOG_NAME));
					Assert.DoesNotContain("\nNew, 2", File.Exists(Folder + Constants.USAGE_LOG_NAME) ? File.ReadAllText(Folder + Constants.USAGE_LOG_NAME) : "");
					Assert.True(notelens.UsageEverTransferred);
					notelens.Close();
				});
			}
			finally
			{
				// The server is stopped even when an assertion fails.
				server.Stop();
			}
		}

		[Fact]
		public void AFailedSendKeepsTheLogsAndTheTimeOfTheLastSend()
		{
			PointLogUrlHere();
			Harness.Run(delegate
			{
				NoteLensForm notelens = RunAWeekAgo();
				DateTime lastSend = notelens.LastUsageLogTransfer;
				// No server listens at the free port, so this direct transfer fails.
				notelens.Log.TransferLogsProc();
				Assert.Contains("\nNew, 2", File.ReadAllText(Folder + Constants.USAGE_LOG_NAME));
				Assert.Contains("disk hiccup", File.ReadAllText(Folder + Constants.ERROR_LOG_NAME));
				Assert.Equal(lastSend, notelens.LastUsageLogTransfer);
				notelens.Close();
			});
		}
	}
}
