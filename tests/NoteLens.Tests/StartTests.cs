using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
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
				Assert.Equal(new[] {"Meeting notes", "Shopping list"}, Harness.Listed(notelens).OrderBy(s => s));

				notelens = Harness.Restart(notelens);
				Assert.Equal(new[] {"Meeting notes", "Shopping list"}, Harness.Listed(notelens).OrderBy(s => s));
				notelens.Close();
			});
		}

		[Fact]
		public void TrialLicenceDialogRefusesAWrongKeycodeAndCancelEndsTheProgram()
		{
			Harness.Run(delegate
			{
				Registry.CurrentUser.DeleteSubKeyTree(Constants.KEY_SOFTWARE, false);
				string message = null;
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
					Assert.Null(NoteLensForm.Start());
				}
				finally
				{
					Constants.REQUIRES_LICENSE = false;
				}
				Assert.Contains("'4012345678' is invalid", message);
				Assert.True(License.ReadLicense().IsTrial);
			});
		}
	}
}
