/*
 * Checks the search box and list sorting: every search word must occur, case does not matter,
 * subject-only search is a toggle, and an edited note is found by its new text once it is left.
 * Column clicks sort by subject or date and reverse on a second click, favourites stay first, and
 * the sort survives a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class SearchSortTests
	{
		[Fact]
		public void SearchNarrowsTheViewToNotesHoldingEveryWord()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Garden plan\ntomatoes, beans", "note2.txt", "Kitchen\nTomatoes", "note3.txt", "Tomatoes\nrecipe");
				TextBox search = Harness.Find<TextBox>(notelens, "searchBox");
				search.Text = "tomatoes";
				Assert.Equal(new[] {"Garden plan", "Kitchen", "Tomatoes"}, Harness.Listed(notelens).OrderBy(s => s));
				// Extra spaces and upper case still give the two words beans and tomatoes, and
				// only Garden plan holds both.
				search.Text = "beans  TOMATOES";
				Assert.Equal(new[] {"Garden plan"}, Harness.Listed(notelens));
				Assert.Equal(1, notelens.NumNotesFound);
				search.Text = "zucchini";
				Assert.Empty(Harness.Listed(notelens));
				Harness.Click(notelens, "View", "Search Subject Only");
				search.Text = "tomatoes";
				Assert.Equal(new[] {"Tomatoes"}, Harness.Listed(notelens));
				// The menu item toggles, so this second click turns subject-only search off again.
				Harness.Click(notelens, "View", "Search Subject Only");

				search.Text = "";
				notelens.NoteList.SelectedNote = Harness.NoteOf(notelens, "Kitchen");
				Harness.Find<TextBox>(notelens, "editor").Text = "Kitchen\r\nzucchini soup";
				notelens.NoteList.SelectedNote = Harness.NoteOf(notelens, "Tomatoes");
				search.Text = "zucchini";
				Assert.Equal(new[] {"Kitchen"}, Harness.Listed(notelens));
				// The search also applies in the Trash view, which holds nothing here.
				notelens.TreeView.SelectedNode = notelens.TreeManager.TrashNode;
				Assert.Empty(Harness.Listed(notelens));
				search.Text = "";
				notelens.TreeView.SelectedNode = notelens.TreeManager.AllNode;
				Assert.Equal(3, Harness.Listed(notelens).Length);
				notelens.Close();
			});
		}

		[Fact]
		public void ClickingAColumnSortsByItAndAgainReversesWithFavouritesFirst()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Banana", "note2.txt", "Apple", "note3.txt", "Cherry");
				// The form is closed before the file times are changed and the store file is
				// deleted, so the next start reads the notes from their files.
				notelens.Close();
				for (int i = 1; i <= 3; i++)
					File.SetLastWriteTime(Path.Combine(Harness.StoreFolder, "note" + i + ".txt"), DateTime.Now.AddDays(i - 10));
				File.Delete(NoteLensForm.NoteLensFolder.Replace('\\', '/') + "/" + Constants.STORE_FILE_NAME);
				notelens = Harness.Restart(null);
				// Default order is newest first: note3 (Cherry) is seven days old, note2 (Apple)
				// eight, note1 (Banana) nine.
				Assert.Equal(new[] {"Cherry", "Apple", "Banana"}, Harness.Listed(notelens));

				ColumnClickEventArgs subject = new ColumnClickEventArgs(0), date = new ColumnClickEventArgs(1);
				Harness.Raise(notelens.NoteList, "OnColumnClick", subject);
				Assert.Equal(new[] {"Apple", "Banana", "Cherry"}, Harness.Listed(notelens));
				Harness.Raise(notelens.NoteList, "OnColumnClick", subject);
				Assert.Equal(new[] {"Cherry", "Banana", "Apple"}, Harness.Listed(notelens));
				Harness.Raise(notelens.NoteList, "OnColumnClick", date);
				// The first date click sorts oldest first, even after the subject sort was
				// reversed.
				Assert.Equal(new[] {"Banana", "Apple", "Cherry"}, Harness.Listed(notelens));
				Assert.Equal(NoteLensForm.SortFields.Date, notelens.NoteList.SortColumn);
				Harness.Drop(notelens, Harness.NoteOf(notelens, "Cherry"), notelens.TreeManager.FavoriteNode);
				// Cherry moves ahead of the others once it is a favourite, though it is the
				// newest.
				Assert.Equal(new[] {"Cherry", "Banana", "Apple"}, Harness.Listed(notelens));

				notelens = Harness.Restart(notelens);
				// The restart keeps ascending order, the date column and favourites first.
				Assert.Equal(SortOrder.Ascending, notelens.SortOrder);
				Assert.Equal(new[] {"Cherry", "Banana", "Apple"}, Harness.Listed(notelens));
				notelens.Close();
			});
		}
	}
}
