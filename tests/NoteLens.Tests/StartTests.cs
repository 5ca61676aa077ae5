/*
 * Runs two end-to-end checks of the main form through Harness: a store of notes is listed by first
 * line under the all-items node, a restart picks up an edited file and search narrows the list;
 * and with licensing on, a refused keycode then Cancel gives no form, while OK on empty input
 * starts a trial.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartListsTheStoreFilesOnceEachOnAllItems()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Shopping list\nmilk", "note2.txt", "Meeting notes\nbudget");
				Assert.Equal(Constants.WINDOW_TITLE, notelens.Text);
				Assert.Equal(TreeManager.TREE_ALL, notelens.TreeView.SelectedNode.Text);
				// Sorted before comparing, so listing order does not matter.
				Assert.Equal(new[] {"Meeting notes", "Shopping list"}, Harness.Listed(notelens).OrderBy(s => s));

				notelens.Close();
				// Edited while the form is closed, so the new title can only come from rereading
				// the store on restart.
				File.WriteAllText(Path.Combine(Harness.StoreFolder, "note2.txt"), "Board meeting\nbudget");
				notelens = Harness.Restart(null);
				Assert.Equal(new[] {"Board meeting", "Shopping list"}, Harness.Listed(notelens).OrderBy(s => s));
				Harness.Find<TextBox>(notelens, "searchBox").Text = "board";
				// The lower-case query still finds "Board meeting", so search ignores case.
				Assert.Equal(new[] {"Board meeting"}, Harness.Listed(notelens));
				notelens.Close();
			});
		}

		[Fact]
		public void TrialLicenceDialogRefusesAWrongKeycodeCancelEndsTheProgramAnEmptyOneContinues()
		{
			Harness.Run(delegate
			{
				string message = null;
				// Registered before the dialog opens; it enters a wrong keycode, keeps the refusal
				// text, then cancels.
				Harness.WhenOpen<LicenseDialog>(dialog =>
				{
					Harness.Find<TextBox>(dialog, "input").Text = "4012345678";
					Harness.Find<Button>(dialog, "ok").PerformClick();
					message = Harness.Find<Label>(dialog, "message").Text;
					Harness.Find<Button>(dialog, "cancel").PerformClick();
				});
				Constants.REQUIRES_LICENSE = true;
				try
				{
					Assert.Null(Harness.StartNew());
					Assert.Contains("'4012345678' is invalid", message);
					// OK with the input left empty continues on a trial licence.
					Harness.WhenOpen<LicenseDialog>(dialog => Harness.Find<Button>(dialog, "ok").PerformClick());
					NoteLensForm notelens = Harness.Restart(null);
					Assert.True(notelens.License.IsTrial);
					notelens.Close();
				}
				finally
				{
					// Reset in finally so the shared flag cannot leak into other tests when an
					// assertion fails.
					Constants.REQUIRES_LICENSE = false;
				}
			});
		}
	}
}
