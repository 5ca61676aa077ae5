/*
 * Writes two append-only text logs in the application folder. The error log is flushed after every
 * entry; the comma-separated usage log is written only while the user has usage logging switched
 * on. Both writers open lazily, get a header when their file is new, and share one lock with Close
 * and with the file renames done during upload. A Windows Forms timer, scheduled from the form's
 * last-transfer time, periodically calls TransferLogs, which may first ask the user through
 * FeedbackOptions and then uploads both logs on a worker thread. During upload each log is moved
 * aside, and it is restored if sending fails.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
namespace NoteLens
{
	public class Log
	{
		/// <summary>
		/// Supplies the settings read here (LogUsage, transfer times, identifier) and the counts
		/// written into usage lines. It is also the control used to marshal timer work onto the UI
		/// thread.
		/// </summary>
		private NoteLensForm notelens;
		private StreamWriter errorWriter;
		private StreamWriter usageWriter;
		/// <summary>
		/// Created on the first restart and dropped by StopLogTimerProc; it is only touched on the
		/// UI thread, through Invoke.
		/// </summary>
		private System.Windows.Forms.Timer logTimer;

		public Log(NoteLensForm notelens)
		{
			this.notelens = notelens;
		}

		public string ErrorLogName
		{
			get { return NoteLensForm.NoteLensFolder + "\\" + Constants.ERROR_LOG_NAME; }
		}
		public string UsageLogName
		{
			get { return NoteLensForm.NoteLensFolder + "\\" + Constants.USAGE_LOG_NAME; }
		}

		public void LogError(Exception e)
		{
			AppendErrorLog(e.Message + "\r\n" + e.StackTrace);
		}
		public void LogError(string logMessage)
		{
			AppendErrorLog(logMessage);
		}

		/// <summary>
		/// USAGE_LOG_SEND_FREQ is an hour count, since it is TimeSpan's second argument. When the
		/// last transfer is older than that, the logs are sent now; either way the timer is then
		/// rescheduled from the last-transfer time.
		/// </summary>
		public void LogUsageLaunch()
		{
			if (notelens.LogUsage)
			{
				// if more than the send interval since last log transfer,
				// transfer logs
				TimeSpan difference = System.DateTime.Now.Subtract(notelens.LastUsageLogTransfer);
				TimeSpan sendInterval = new TimeSpan(0, Constants.USAGE_LOG_SEND_FREQ, 0, 0);
				if (difference.CompareTo(sendInterval) > 0)
				{
					TransferLogs();
				}
				ReStartLogTimer();
				AppendUsageLog (UsageType.Launch);
			}
		}
	
		public void LogUsageExit()
		{
			if (notelens.LogUsage)
			{
				AppendUsageLog(UsageType.Exit);
			}
		}

		public void LogUsageLogStart()
		{
			if (notelens.LogUsage)
			{
				AppendUsageLog(UsageType.LogStart);
			}
		}

		public void LogUsageLogStop()
		{
			if (notelens.LogUsage)
			{
				AppendUsageLog(UsageType.LogStop);
			}
		}

		/// <summary>
		/// Words are counted as runs of non-whitespace, and characters as non-whitespace
		/// characters; inWord is true while between words. Example: "cat  food" gives 2 words and 7
		/// characters.
		/// </summary>
		public void LogUsageSearch()
		{
			if (notelens.LogUsage)
			{
				string search = notelens.CurrentSearch.Trim();
				int numSearchWords = 0;
				int numSearchChars = 0;
				bool inWord = true;
				foreach (char c in search)
				{
					if (inWord && !char.IsWhiteSpace(c))
					{
						numSearchWords++;
						inWord = false;
					}
					else if (!inWord && char.IsWhiteSpace(c))
					{
						inWord = true;
					}
					if (!char.IsWhiteSpace(c))
					{
						numSearchChars++;
					}
				}
				AppendUsageLog(UsageType.Search,
					notelens.NumNotes.ToString(),
					notelens.NumNotesFound.ToString(),
					numSearchWords.ToString(),
					numSearchChars.ToString(),
					notelens.OnlySearchSubject.ToString());
			}
		}

		/// <summary>
		/// This logger and the ones after it rely on AppendUsageLog to skip everything while
		/// LogUsage is off.
		/// </summary>
		public void LogUsageNew()
		{
			AppendUsageLog(UsageType.New,
				notelens.NumNotes.ToString());
		}

		public void LogUsageDelete()
		{
			AppendUsageLog(UsageType.Delete,
				notelens.NumNotes.ToString());
		}

		public void LogUsageChange()
		{
			AppendUsageLog(UsageType.Change,
				notelens.NumNotes.ToString(),
				notelens.CurrentNote.ID.ToString());
		}

		public void LogUsageImport()
		{
			AppendUsageLog(UsageType.Import,
				notelens.NumNotes.ToString());
		}
	
		public void LogUsageSync()
		{
			AppendUsageLog(UsageType.Sync,
				notelens.NumNotes.ToString());
		}

		public void LogUsageCatChange()
		{
			AppendUsageLog(UsageType.CatChange,
				notelens.NumNotes.ToString(),
				notelens.TreeManager.NumberCategories.ToString());
		}
		
		public void LogUsageCatFilter()
		{
			AppendUsageLog(UsageType.CatFilter,
				notelens.NumNotes.ToString(),
				notelens.TreeManager.NumberCategories.ToString());
		}
		
		public void LogUsageView()
		{
			AppendUsageLog(UsageType.View,
				notelens.NumNotes.ToString(),
				notelens.NoteList.SortColumn.ToString());
		}

		private void AppendUsageLog(UsageType type)
		{
			AppendUsageLog(type, null, null, null, null, null);
		}

		private void AppendUsageLog(UsageType type, string arg1)
		{
			AppendUsageLog(type, arg1, null, null, null, null);
		}

		private void AppendUsageLog(UsageType type, string arg1, string arg2)
		{
			AppendUsageLog(type, arg1, arg2, null, null, null);
		}

		private void AppendUsageLog(UsageType type, string arg1, string arg2, string arg3)
		{
			AppendUsageLog(type, arg1, arg2, arg3, null, null);
		}

		private void AppendUsageLog(UsageType type, string arg1, string arg2, string arg3, string arg4)
		{
			AppendUsageLog(type, arg1, arg2, arg3, arg4, null);
		}

		/// <summary>
		/// Each line is the type name, an XmlConvert timestamp, and then the arguments up to the
		/// last non-null one; a null before that one prints as an empty field. Lines are not
		/// flushed here, so they may stay buffered until Close.
		/// </summary>
		private void AppendUsageLog(UsageType type, string arg1, string arg2, string arg3, string arg4, string arg5)
		{
			// Nothing is logged unless the user takes part in the feedback program.
			if (!notelens.LogUsage)
				return;
			lock (this)
			{
				if (usageWriter == null)
				{
					bool requiresHeader = false;
					if (!File.Exists(UsageLogName))
					{
						requiresHeader = true;
					}
					// The writer stays open between calls; Close sets it to null, so the next call
					// reopens the file and appends.
					usageWriter = File.AppendText(UsageLogName);
					if (requiresHeader)
					{
						usageWriter.WriteLine("NoteLens Usage " + Constants.PRODUCT_VERSION);
						usageWriter.WriteLine("Identifier: " + notelens.UsageLogIdentifier);
						if (Constants.REQUIRES_LICENSE)
						{
							usageWriter.WriteLine("Registered: " + (!notelens.License.IsTrial).ToString());
						}
						usageWriter.WriteLine("Search, date, num items, num found, num search words, num search chars, Search Subject Only");
						usageWriter.WriteLine("New, date, num items");
						usageWriter.WriteLine("Delete, date, num items");
						usageWriter.WriteLine("Change, date, num items, note ID");
						usageWriter.WriteLine("Import, date, num items");
						usageWriter.WriteLine("Sync, date, num items");
						usageWriter.WriteLine("Category Change, date, num items, num categories");
						usageWriter.WriteLine("Category Filter, date, num items, num categories");
						usageWriter.WriteLine("View sort, date, num items, column");
						usageWriter.WriteLine("");
					}
				}
				
				string date = XmlConvert.ToString(System.DateTime.Now);
				if (arg5 != null)
					usageWriter.WriteLine(type.ToString() + ", " + date + ", " + arg1 + ", " + arg2 + ", " + arg3 + ", " + arg4 + ", " + arg5);
				else if (arg4 != null)
					usageWriter.WriteLine(type.ToString() + ", " + date + ", " + arg1 + ", " + arg2 + ", " + arg3 + ", " + arg4);
				else if (arg3 != null)
					usageWriter.WriteLine(type.ToString() + ", " + date + ", " + arg1 + ", " + arg2 + ", " + arg3);
				else if (arg2 != null)
					usageWriter.WriteLine(type.ToString() + ", " + date + ", " + arg1 + ", " + arg2);
				else if (arg1 != null)
					usageWriter.WriteLine(type.ToString() + ", " + date + ", " + arg1);
				else
					usageWriter.WriteLine(type.ToString() + ", " + date);
			}
		}

		/// <summary>
		/// Unlike the usage log, every entry is flushed at once, so it is on disk before the call
		/// returns. Each entry is a timestamp line, the indented message and a blank line.
		/// </summary>
		private void AppendErrorLog(string logMessage)
		{
			lock (this)
			{
				if (errorWriter == null)
				{
					bool requiresHeader = false;
					if (!File.Exists(ErrorLogName))
					{
						requiresHeader = true;
					}
					errorWriter = File.AppendText (ErrorLogName);
					if (requiresHeader)
					{
						errorWriter.WriteLine("NoteLens Error " + Constants.PRODUCT_VERSION);
						errorWriter.WriteLine("Identifier: " + notelens.UsageLogIdentifier);
					}
				}
				errorWriter.WriteLine(XmlConvert.ToString(System.DateTime.Now));
				errorWriter.WriteLine("  => {0}", logMessage);
				errorWriter.WriteLine();
				errorWriter.Flush();
			}
		}

		/// <summary>
		/// TransferLogProc calls this while already holding the lock; the lock is re-entrant on the
		/// same thread, so this does not block.
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				if (errorWriter != null)
				{
					errorWriter.Close();
					errorWriter = null;
				}
				if (usageWriter != null)
				{
					usageWriter.Close();
					usageWriter = null;
				}
			}
		}

		/// <summary>
		/// Runs on the caller's thread, which must be able to show a modal dialog. The dialog
		/// appears before the first upload ever made or when the user asked to be asked each time.
		/// The upload goes ahead only if LogUsage is still on after the dialog closes.
		/// </summary>
		public void TransferLogs()
		{
			bool ok = true;
			if (!notelens.UsageEverTransferred || notelens.ShowUsageDialogOnSend)
			{
				FeedbackOptions fo = new FeedbackOptions(notelens);
				fo.ShowDialog(notelens);
				ok = notelens.LogUsage;
			}
			if (ok)
			{
				notelens.UsageEverTransferred = true;
				Thread t = new Thread(new ThreadStart(this.TransferLogsProc));
				t.Start();
			}
		}

		/// <summary>
		/// Worker-thread body. The error log is sent only after the usage log succeeds, and the
		/// last-transfer time advances only when both succeed, so after a failed attempt the next
		/// timer interval is the resend period.
		/// </summary>
		public void TransferLogsProc()
		{
			string usageFilename = NoteLensForm.NoteLensFolder+@"\"+Constants.USAGE_LOG_NAME;
			string tempUsageFilename = NoteLensForm.NoteLensFolder+@"\temp-"+Constants.USAGE_LOG_NAME;
			string errorFilename = NoteLensForm.NoteLensFolder+@"\"+Constants.ERROR_LOG_NAME;
			string tempErrorFilename = NoteLensForm.NoteLensFolder+@"\temp-"+Constants.ERROR_LOG_NAME;
			bool ok = TransferLogProc(usageFilename, tempUsageFilename);
			if (ok)
			{
				ok = TransferLogProc(errorFilename, tempErrorFilename);
			}
			if (ok)
			{
				notelens.LastUsageLogTransfer = System.DateTime.Now;
			}
			// ReStartLogTimer marshals to the UI thread, because the Windows Forms timer must be
			// created and enabled there.
			ReStartLogTimer();
		}

		/// <summary>
		/// Returns true when the file does not exist or was uploaded, and false on an upload
		/// failure or any other exception.
		/// </summary>
		public bool TransferLogProc(string filename, string tempFilename)
		{
			bool needToReRename = false;
			try
			{
				if (File.Exists(filename))
				{
					lock (this)
					{
						// The writers are closed and the file renamed under the lock. Entries
						// logged during the upload therefore go to a new file at the original
						// name, not into the copy being sent.
						Close();
						if (File.Exists(tempFilename))
						{
							File.Delete(tempFilename);
						}
						File.Move(filename, tempFilename);
					}
					WebClient wc = new WebClient();
					wc.Headers.Add("Content-Type", "text");
					StringBuilder content = new StringBuilder();
					string s;
					using (StreamReader sr = new StreamReader(tempFilename))
					{
						while ((s = sr.ReadLine()) != null)
						{
							// Lines are rejoined with \n endings and sent as UTF-8.
							content.Append(s+"\n");
						}
					}
					byte[] data = System.Text.Encoding.UTF8.GetBytes(content.ToString());
					try
					{
						wc.UploadData (Constants.LOG_URL, data);
					}
					catch(WebException)
					{
						// Only a WebException counts as a failed send whose file is restored;
						// other exceptions go to the outer catch, which returns false.
						needToReRename = true;
					}
					lock (this)
					{
						if (needToReRename)
						{
							Close();
							// What was logged during the upload follows the entries that were not sent.
							if (File.Exists(filename))
								File.AppendAllText(tempFilename, File.ReadAllText(filename));
							File.Delete(filename);
							File.Move(tempFilename, filename);
						}
						else
						{
							File.Delete(tempFilename);
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return !needToReRename;
		}

		/// <summary>
		/// Skipped until the form has a window handle, since Invoke needs one.
		/// </summary>
		public void ReStartLogTimer()
		{
			if (notelens.IsHandleCreated)
			{
				notelens.Invoke(new MethodInvoker(this.ReStartLogTimerProc));
			}
		}

		private void ReStartLogTimerProc()
		{
			if (logTimer == null)
			{
				this.logTimer = new System.Windows.Forms.Timer();
				logTimer.Tick += new EventHandler(logTimer_Tick);
			}
			// Example with a send period of 24 hours and a resend period of 1 hour: a last
			// transfer 20 hours ago leaves 4 hours until the next send. A last transfer 30 hours
			// ago gives -6 hours, which is below the resend period, so the timer waits 1 hour.
			TimeSpan sendTime = new TimeSpan(0, Constants.USAGE_LOG_SEND_FREQ, 0, 0);
			TimeSpan resendTime = new TimeSpan(0, Constants.USAGE_LOG_RESEND_FREQ, 0, 0);
			TimeSpan difference = System.DateTime.Now.Subtract(notelens.LastUsageLogTransfer);
			TimeSpan timeUntilNext = sendTime.Subtract(difference);
			if (timeUntilNext.TotalMilliseconds < resendTime.TotalMilliseconds)
			{
				logTimer.Interval = (int)resendTime.TotalMilliseconds;
			}
			else
			{
				logTimer.Interval = (int)timeUntilNext.TotalMilliseconds;
			}
			logTimer.Enabled = true;
		}

		public void StopLogTimer()
		{
			if (notelens.IsHandleCreated)
			{
				notelens.Invoke(new MethodInvoker(this.StopLogTimerProc));
			}
		}
		
		private void StopLogTimerProc()
		{
			if (logTimer != null)
			{
				logTimer.Enabled = false;
				logTimer = null;
			}
		}

		/// <summary>
		/// The timer is disabled before transferring so it cannot fire again while the dialog or
		/// upload is in progress; TransferLogsProc re-enables it when done. If logging has been
		/// turned off, the timer is discarded instead.
		/// </summary>
		private void logTimer_Tick(object sender, EventArgs e)
		{
			if (notelens.LogUsage)
			{
				logTimer.Enabled = false;
				TransferLogs();
			}
			else
			{
				StopLogTimer();
			}
		}

		/// <summary>
		/// The names are written as they are, as the first field of each usage line.
		/// </summary>
		public enum UsageType
		{
			Launch,
			Exit,
			LogStart,
			LogStop,
			Search,
			New,
			Delete,
			Change,
			Import,
			Sync,
			CatChange,
			CatFilter,
			View
		}
	}
}
