/*
 * Follows notes through the main form: New makes a note whose kind and category follow the
 * selected tree node, editor text is written to the note's file once the selection leaves it,
 * Delete moves notes to the trash, and trashed notes are expunged, emptied or restored by a drop.
 * It also checks that each tree view lists its own set of notes and that selecting a note
 * highlights every node that holds it. Each test restarts to show the result was stored.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class NotesTests
	{
		[Fact]
		public void NewMakesANoteOfTheViewsKindInItsCategoryAndTheEditIsSavedOnLeavingIt()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Older note");
				// With Work selected, New files the note in Work, and the view then lists only the
				// new note.
				notelens.TreeView.SelectedNode = notelens.TreeManager.AddCategory("Work");
				Harness.Click(notelens, "File", "New");
				Note note = notelens.CurrentNote;
				Assert.Equal(Constants.NEW_NOTE_INIT, note.Subject);
				Assert.Equal(Note.Sources.Note, note.Source);
				Assert.Equal(new[] {"Work"}, note.Categories);
				Assert.Equal(new[] {Constants.NEW_NOTE_INIT}, Harness.Listed(notelens));

				// The subject and file are checked only after the selection leaves the note; the
				// first line becomes the subject and the file gets the text exactly, CRLF
				// included.
				Harness.Find<TextBox>(notelens, "editor").Text = "Quarterly plan\r\nhire two";
				notelens.TreeView.SelectedNode = notelens.TreeManager.AllNode;
				notelens.NoteList.SelectedNote = Harness.NoteOf(notelens, "Older note");
				Assert.Equal("Quarterly plan", note.Subject);
				Assert.Equal("Quarterly plan\r\nhire two", File.ReadAllText(note.FileName));

				notelens.TreeView.SelectedNode = notelens.TreeManager.ContactNode;
				Harness.Click(notelens, "File", "New");
				Assert.Equal(Note.Sources.Contact, notelens.CurrentNote.Source);
				// This contact is never left before the restart, yet it is listed afterwards, so
				// closing the form keeps the open note's text.
				Harness.Find<TextBox>(notelens, "editor").Text = "Ada Lovelace";

				notelens = Harness.Restart(notelens);
				Assert.Equal(new[] {"Ada Lovelace", "Older note", "Quarterly plan"}, Harness.Listed(notelens).OrderBy(s => s));
				notelens.TreeView.SelectedNode = notelens.TreeManager.ContactNode;
				Assert.Equal(new[] {"Ada Lovelace"}, Harness.Listed(notelens));
				notelens.Close();
			});
		}

		[Fact]
		public void DeleteTrashesThenExpungesAndTrashIsEmptiedOrRestored()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "One", "note2.txt", "Two", "note3.txt", "Three");
				Note one = Harness.NoteOf(notelens, "One"), two = Harness.NoteOf(notelens, "Two"), three = Harness.NoteOf(notelens, "Three");
				foreach (Note note in new[] {one, two, three})
				{
					notelens.NoteList.SelectedNote = note;
					// Delete Item acts on the selected note, so each note is selected first.
					Harness.Click(notelens, "Edit", "Delete Item");
				}
				Assert.Empty(Harness.Listed(notelens));
				notelens.TreeView.SelectedNode = notelens.TreeManager.TrashNode;
				Assert.Equal(3, Harness.Listed(notelens).Length);

				notelens.NoteList.SelectedNote = one;
				// Permanently deleting a trashed note removes its file.
				Harness.Click(notelens, "Edit", "Permanently Delete Item");
				Assert.False(File.Exists(one.FileName));
				// Dropping a trashed note on All restores it as a move, leaving Three as the only
				// trashed note.
				Assert.Equal(DragDropEffects.Move, Harness.Drop(notelens, two, notelens.TreeManager.AllNode));
				Assert.Equal(new[] {"Three"}, Harness.Listed(notelens));
				Harness.Click(notelens, "Edit", "Empty Trash");
				Assert.False(File.Exists(three.FileName));

				notelens = Harness.Restart(notelens);
				Assert.Equal(new[] {"Two"}, Harness.Listed(notelens));
				notelens.TreeView.SelectedNode = notelens.TreeManager.TrashNode;
				Assert.Empty(Harness.Listed(notelens));
				notelens.Close();
			});
		}

		[Fact]
		public void EachViewListsItsNotesAndSelectingANoteLightsItsPlaces()
		{
			Harness.Run(delegate
			{
				// Kinds are set after start: Bob becomes a contact by a drop, Hello an email by
				// setting Source, Binned goes to the trash and Loose is imported from outside the
				// store.
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Plain", "note2.txt", "Starred", "contact3.txt", "Bob", "email4.txt", "Hello", "note5.txt", "Binned");
				TreeManager tree = notelens.TreeManager;
				Harness.Drop(notelens, Harness.NoteOf(notelens, "Starred"), tree.FavoriteNode);
				Harness.Drop(notelens, Harness.NoteOf(notelens, "Starred"), tree.AddCategory("Work.Projects"));
				Harness.Drop(notelens, Harness.NoteOf(notelens, "Bob"), tree.ContactNode);
				Harness.Drop(notelens, Harness.NoteOf(notelens, "Binned"), tree.TrashNode);
				Harness.NoteOf(notelens, "Hello").Source = Note.Sources.Email;
				notelens.Import(new[] {Harness.OutsideFile("Loose.txt", "Loose")});

				// Expected names are sorted. All leaves out the trashed Binned; the category root
				// and Work both list Starred from Work.Projects; Notes holds only Plain and
				// Starred, as Bob, Hello and Loose are of other kinds.
				var views = new[] {
					new {Node = (TreeNode) tree.AllNode, Notes = new[] {"Bob", "Hello", "Loose", "Plain", "Starred"}},
					new {Node = (TreeNode) tree.FavoriteNode, Notes = new[] {"Starred"}},
					new {Node = (TreeNode) tree.CategoryNode, Notes = new[] {"Starred"}},
					new {Node = tree.CategoryNode.Nodes[0], Notes = new[] {"Starred"}},
					new {Node = (TreeNode) tree.NoteNode, Notes = new[] {"Plain", "Starred"}},
					new {Node = (TreeNode) tree.FileSystemNode, Notes = new[] {"Loose"}},
					new {Node = tree.FileSystemNode.Nodes[0], Notes = new[] {"Loose"}},
					new {Node = (TreeNode) tree.ContactNode, Notes = new[] {"Bob"}},
					new {Node = (TreeNode) tree.EmailNode, Notes = new[] {"Hello"}},
					new {Node = (TreeNode) tree.TrashNode, Notes = new[] {"Binned"}}};
				foreach (var view in views)
				{
					notelens.TreeView.SelectedNode = view.Node;
					Assert.Equal(view.Notes, Harness.Listed(notelens).OrderBy(s => s));
				}

				notelens.TreeView.SelectedNode = tree.AllNode;
				notelens.NoteList.SelectedNote = Harness.NoteOf(notelens, "Starred");
				Assert.Equal(Constants.TREE_HILIGHT_COLOR, tree.FavoriteNode.BackColor);
				// Starred sits in Work.Projects, so the highlighted node is the category root's
				// grandchild; clearing the selection removes the highlights.
				Assert.Equal(Constants.TREE_HILIGHT_COLOR, tree.CategoryNode.Nodes[0].Nodes[0].BackColor);
				notelens.NoteList.SelectedNote = null;
				Assert.NotEqual(Constants.TREE_HILIGHT_COLOR, tree.FavoriteNode.BackColor);
				notelens.Close();
			});
		}
	}
}
