/*
 * Checks what drops on the tree's special nodes do to a note: Favorites marks it without moving
 * it, Contacts and Notes change its source, and a file-system folder node moves its file into that
 * folder. Imported files stay where they are until moved, a clash with a stored file name blocks
 * the move into the store, and Exclude takes the note out without touching the file. Most tests
 * restart the form to show the result was saved.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class FilesTests
	{
		[Fact]
		public void DropsMarkFavoritesMakeContactsAndMoveFilesBetweenTheStoreAndAFolder()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Memo");
				string reportFile = Harness.OutsideFile("report.txt", "report\nfigures");
				notelens.Import(new[] {reportFile});
				TreeManager tree = notelens.TreeManager;
				Note memo = Harness.NoteOf(notelens, "Memo"), report = Harness.NoteOf(notelens, "report");
				// Importing report.txt gives the file-system root a single folder node, the folder
				// the outside files live in.
				TreeNode outside = tree.FileSystemNode.Nodes[0];

				notelens.NoteList.SelectedNote = memo;
				Assert.Equal(DragDropEffects.Copy, Harness.Drop(notelens, memo, tree.FavoriteNode));
				Assert.Equal(Constants.TREE_HILIGHT_COLOR, tree.FavoriteNode.BackColor);
				Assert.Equal(DragDropEffects.Move, Harness.Drop(notelens, memo, tree.ContactNode));
				Assert.Equal(Note.Sources.Contact, memo.Source);
				// A contact can't be dropped on a folder; once Memo is back in Notes, the same
				// drop moves it out as Memo.txt.
				Assert.Equal(DragDropEffects.None, Harness.Drop(notelens, memo, outside));
				Assert.Equal(DragDropEffects.Move, Harness.Drop(notelens, memo, tree.NoteNode));
				// Dropping the imported report on Notes moves its file into the store folder under
				// its own file name.
				Assert.Equal(DragDropEffects.Move, Harness.Drop(notelens, report, tree.NoteNode));
				Assert.False(File.Exists(reportFile));
				Assert.True(File.Exists(Path.Combine(Harness.StoreFolder, "report.txt")));
				Assert.Equal(DragDropEffects.Move, Harness.Drop(notelens, memo, outside));
				Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(reportFile), "Memo.txt")));

				notelens = Harness.Restart(notelens);
				memo = Harness.NoteOf(notelens, "Memo");
				// After the restart Memo is still a favourite, is now a file-system note, and is
				// the only note under the outside folder.
				Assert.True(memo.Favorite);
				Assert.Equal(Note.Sources.FileSystem, memo.Source);
				Assert.Equal(Note.Sources.Note, Harness.NoteOf(notelens, "report").Source);
				notelens.TreeView.SelectedNode = notelens.TreeManager.FileSystemNode.Nodes[0];
				Assert.Equal(new[] {"Memo"}, Harness.Listed(notelens));
				notelens.Close();
			});
		}

		[Fact]
		public void AFileThatCannotMoveIntoTheStoreStaysAFileNote()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Stored");
				// This outside file shares its name with the stored note1.txt, which is what keeps
				// it from moving into the store.
				string file = Harness.OutsideFile("note1.txt", "Outside");
				notelens.Import(new[] {file});
				Note outside = Harness.NoteOf(notelens, "note1");
				bool warned = false;
				// The warning box is matched by its title and closed so the drop can return.
				Harness.WhenOpen<Form>(box => { warned = true; box.Close(); }, "NoteLens Warning");
				Harness.Drop(notelens, outside, notelens.TreeManager.NoteNode);
				Assert.True(warned);
				Assert.Equal(Note.Sources.FileSystem, outside.Source);
				Assert.True(File.Exists(file));
				notelens.Close();
			});
		}

		[Fact]
		public void ImportTakesFilesWhereTheyAreAndTheFullFileSystemListsAndExpands()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew();
				string todo = Harness.OutsideFile("todo.txt", "buy milk");
				notelens.Import(new[] {todo, Harness.OutsideFile("ideas.txt", "ideas\nfly")});
				Assert.Equal(new[] {"ideas", "todo"}, Harness.Listed(notelens).OrderBy(s => s));
				// Import leaves the file's content and place untouched.
				Assert.Equal(new[] {"todo", "buy milk"}, File.ReadAllLines(todo));
				TreeNode folder = notelens.TreeManager.FileSystemNode.Nodes.Cast<TreeNode>().Single();
				// In the default view the root holds one node per imported folder, labelled with
				// the folder's path.
				Assert.Equal(Path.GetDirectoryName(todo), folder.ToString());

				Harness.Click(notelens, "View", "Show Full File System");
				TreeNode node = notelens.TreeManager.FileSystemNode.Nodes.Cast<TreeNode>().Single();
				// In the full view each level is a child labelled with a slash and one path
				// segment; splitting on '/' and skipping the empty first part walks down to the
				// folder, expanding each node so its children exist.
				foreach (string part in Path.GetDirectoryName(todo).Split('/').Skip(1))
				{
					node.Expand();
					node = node.Nodes.Cast<TreeNode>().Single(child => child.Text == "/" + part);
				}
				notelens.TreeView.SelectedNode = node;
				Assert.Equal(new[] {"ideas", "todo"}, Harness.Listed(notelens).OrderBy(s => s));
				TreeNode parent = node.Parent;
				parent.Collapse();
				// A collapsed folder keeps only a single child with empty text.
				Assert.Equal(new[] {""}, parent.Nodes.Cast<TreeNode>().Select(child => child.Text));

				notelens = Harness.Restart(notelens);
				// The reloaded note still points at the original file outside the store.
				Assert.Equal(todo, Path.GetFullPath(Harness.NoteOf(notelens, "todo").FileName));
				notelens.Close();
			});
		}

		[Fact]
		public void ExcludeTakesAnImportedFileOutAndLeavesTheFile()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew();
				string file = Harness.OutsideFile("draft.txt", "draft");
				notelens.Import(new[] {file});
				notelens.NoteList.SelectedNote = Harness.NoteOf(notelens, "draft");
				// Exclude removes the note from the list and, as the restart shows, from what is
				// stored, but the file on disk remains.
				Harness.Click(notelens, "Edit", "Exclude Item");
				Assert.Empty(Harness.Listed(notelens));
				Assert.True(File.Exists(file));
				notelens = Harness.Restart(notelens);
				Assert.Empty(Harness.Listed(notelens));
				notelens.Close();
			});
		}
	}
}
