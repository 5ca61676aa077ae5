/*
 * Changes the window bounds, both View toggles and the feedback options, then restarts and checks
 * each came back, together with the usage log identifier and last-send time.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void TheWindowViewAndFeedbackSettingsAreKeptAcrossRuns()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew();
				Assert.Equal(Constants.DEFAULT_WINDOW_BOUNDS, notelens.Bounds);
				notelens.Bounds = new Rectangle(40, 50, 700, 520);
				Harness.Click(notelens, "View", "Search Subject Only");
				Harness.Click(notelens, "View", "Show Full File System");
				Harness.WhenOpen<FeedbackOptions>(dialog =>
				{
					// Declining usage logging leaves a LogStop entry in the usage log, which the
					// restart finds.
					Harness.Find<RadioButton>(dialog, "decline").Checked = true;
					Harness.Find<CheckBox>(dialog, "ask").Checked = true;
					Harness.Find<Button>(dialog, "ok").PerformClick();
				});
				Harness.Click(notelens, "Help", "Feedback Options...");
				int identifier = notelens.UsageLogIdentifier;
				System.DateTime lastSend = notelens.LastUsageLogTransfer;

				notelens = Harness.Restart(notelens);
				Assert.Contains("LogStop", File.ReadAllText(notelens.Log.UsageLogName.Replace('\\', '/')));
				Assert.Equal(new Rectangle(40, 50, 700, 520), notelens.Bounds);
				Assert.True(notelens.OnlySearchSubject);
				Assert.True(notelens.ShowFullFilesystem);
				// With the full file system shown, the root's first child is labelled "/.".
				Assert.Equal("/.", notelens.TreeManager.FileSystemNode.Nodes[0].Text);
				Assert.False(notelens.LogUsage);
				Assert.True(notelens.ShowUsageDialogOnSend);
				Assert.Equal(identifier, notelens.UsageLogIdentifier);
				Assert.Equal(lastSend, notelens.LastUsageLogTransfer);
				notelens.Close();
			});
		}
	}
}
