/*
 * Drives the main form through the test harness to check categories: adding them under the
 * selected tree node, assigning them by drop and through the Categories dialog, renaming and
 * deleting them, and reading them back after a restart. A child added under Work gets the dotted
 * name Work.Projects, and a category's view and highlight cover its sub-categories but not
 * siblings that merely share a prefix. Each test starts a fresh form with named note files and
 * closes it at the end.
 */
using System.Linq;
using System.Windows.Forms;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class CategoriesTests
	{
		/// <summary>
		/// Adds a child of whatever node is selected; the new node becomes the selection before its
		/// label is edited, so callers must select the parent first.
		/// </summary>
		private static TreeNode AddCategory(NoteLensForm notelens, string name)
		{
			Harness.Click(notelens, "Category", "Add Category");
			TreeNode node = notelens.TreeView.SelectedNode;
			Harness.EditLabel(node, name);
			return node;
		}

		[Fact]
		public void CategoriesAreAddedRenamedDeletedDroppedOnSetInTheDialogAndKept()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Plan");
				Note plan = Harness.NoteOf(notelens, "Plan");
				// Selecting the category root makes Work top-level; Work is then still selected,
				// so Projects lands under it as Work.Projects.
				notelens.TreeView.SelectedNode = notelens.TreeManager.CategoryNode;
				TreeNode work = AddCategory(notelens, "Work");
				TreeNode projects = AddCategory(notelens, "Projects");
				Assert.Equal("Work.Projects", projects.ToString());
				Assert.Same(work, projects.Parent);
				Assert.Equal(DragDropEffects.Copy, Harness.Drop(notelens, plan, projects));
				Assert.Equal(new[] {"Work.Projects"}, plan.Categories);
				notelens.TreeView.SelectedNode = work;
				// Work lists Plan although Plan was dropped only on Work.Projects, because a
				// category view includes its sub-categories.
				Assert.Equal(new[] {"Plan"}, Harness.Listed(notelens));

				notelens.TreeView.SelectedNode = notelens.TreeManager.CategoryNode;
				AddCategory(notelens, "Home");
				notelens.TreeView.SelectedNode = notelens.TreeManager.AllNode;
				notelens.NoteList.SelectedNote = plan;
				// The handler is registered before the menu click below opens the dialog, so it
				// can act on the dialog while it is open.
				Harness.WhenOpen<CategoriesDialog>(dialog =>
				{
					TreeView tree = Harness.Find<TreeView>(dialog, "tree");
					// Home comes first and Work second; only Work shows checked, since Plan sits
					// in its sub-category. Checking Home and clearing Work and Work.Projects
					// leaves Plan with Home alone.
					Assert.Equal(new[] {false, true}, tree.Nodes.Cast<TreeNode>().Select(node => node.Checked));
					tree.Nodes[0].Checked = true;
					tree.Nodes[1].Checked = false;
					tree.Nodes[1].Nodes[0].Checked = false;
					Harness.Find<Button>(dialog, "ok").PerformClick();
				});
				Harness.Click(notelens, "Edit", "Categories...");
				Assert.Equal(new[] {"Home"}, plan.Categories);

				// Home is the first child of the category root; renaming it to House also changes
				// the name in Plan's category list.
				notelens.TreeView.SelectedNode = notelens.TreeManager.CategoryNode.Nodes[0];
				Harness.Click(notelens, "Category", "Rename Category");
				Harness.EditLabel(notelens.TreeView.SelectedNode, "House");
				Assert.Equal(new[] {"House"}, plan.Categories);
				notelens.TreeView.SelectedNode = projects;
				Harness.Click(notelens, "Category", "Delete Category");
				Assert.Empty(work.Nodes);

				notelens = Harness.Restart(notelens);
				// Work is kept after the restart even though no note is filed under it any more.
				Assert.Equal(new[] {"House", "Work"}, notelens.TreeManager.CategoryNode.Nodes.Cast<TreeNode>().Select(node => node.Text));
				Assert.Equal(new[] {"House"}, Harness.NoteOf(notelens, "Plan").Categories);
				notelens.Close();
			});
		}

		[Fact]
		public void ACategoryMatchesItselfAndItsSubCategoriesOnly()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Lathe", "note2.txt", "Plan");
				Note lathe = Harness.NoteOf(notelens, "Lathe"), plan = Harness.NoteOf(notelens, "Plan");
				TreeNode work = notelens.TreeManager.AddCategory("Work");
				Harness.Drop(notelens, lathe, notelens.TreeManager.AddCategory("Workshop"));
				notelens.NoteList.SelectedNote = lathe;
				// Lathe is only in Workshop, so Work is neither highlighted nor lists it: a shared
				// name prefix does not make a sub-category.
				Assert.NotEqual(Constants.TREE_HILIGHT_COLOR, work.BackColor);
				notelens.TreeView.SelectedNode = work;
				Assert.Empty(Harness.Listed(notelens));

				Harness.Drop(notelens, lathe, work);
				// Categories keep the order in which they were assigned.
				Assert.Equal(new[] {"Workshop", "Work"}, lathe.Categories);

				// A note in a sub-category is put in its parent too, once, and loses both with it.
				Harness.Drop(notelens, plan, notelens.TreeManager.AddCategory("Work.Projects"));
				Harness.Drop(notelens, plan, work);
				Harness.Drop(notelens, plan, work);
				Assert.Equal(new[] {"Work.Projects", "Work"}, plan.Categories);
				notelens.TreeView.SelectedNode = work;
				Harness.Click(notelens, "Category", "Delete Category");
				// Deleting Work leaves Plan's categories null rather than an empty array, while
				// Lathe keeps Workshop.
				Assert.Null(plan.Categories);
				Assert.Equal(new[] {"Workshop"}, lathe.Categories);
				notelens.Close();
			});
		}

		[Fact]
		public void RenamingACategoryRenamesItInTrashedNotesToo()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Old", "note2.txt", "Plan");
				Note old = Harness.NoteOf(notelens, "Old"), plan = Harness.NoteOf(notelens, "Plan");
				TreeNode work = notelens.TreeManager.AddCategory("Work"), projects = notelens.TreeManager.AddCategory("Work.Projects");
				Harness.Drop(notelens, old, work);
				Harness.Drop(notelens, old, notelens.TreeManager.TrashNode);
				Harness.Drop(notelens, plan, projects);
				Harness.Drop(notelens, plan, work);
				// The rename happens while Old is in the trash, so restoring it afterwards shows
				// that trashed notes were renamed as well.
				Harness.EditLabel(work, "Job");
				Harness.Drop(notelens, old, notelens.TreeManager.AllNode);
				Assert.Equal(new[] {"Job"}, old.Categories);

				// The sub-categories are renamed with it, in the notes and in the tree.
				Assert.Equal(new[] {"Job", "Job.Projects"}, plan.Categories.OrderBy(c => c));
				// New with Projects selected files the note there, so Projects lists Plan and the
				// new note while Job still has its one child.
				notelens.TreeView.SelectedNode = projects;
				Harness.Click(notelens, "File", "New");
				Assert.Single(work.Nodes);
				Assert.Equal(2, Harness.Listed(notelens).Length);
				notelens.Close();
			});
		}
	}
}
