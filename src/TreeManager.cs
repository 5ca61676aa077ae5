/*
 * Builds and maintains the NoteLens navigation tree: fixed root nodes for item groups, a dotted
 * category hierarchy and a folder hierarchy that loads on demand. It also turns drops and label
 * edits on the tree into changes to notes. Nodes added through AddNode and AddSortedNode are also
 * kept in a hashtable keyed by their ToString() value, so adding, removing and renaming must keep
 * the table and the tree in step. Init builds the roots and must run before LoadTree, which fills
 * categories and folders from the note store. UpdateTree then marks the nodes that apply to the
 * selected note, and folder nodes get a PlaceHolder child so they show an expander until
 * ExpandFilesystemNode fills them.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace NoteLens
{
	public class TreeManager
	{
		/// <summary>
		/// Kinds of tree node; PlaceHolder marks the empty dummy child that gives an unloaded
		/// folder its expander.
		/// </summary>
		public enum Type {All, Favorite, Category, Note, Contacts, Email, Filesystem, Trash, PlaceHolder};

		public static string TREE_ALL = "All Items";
		public static string TREE_FAVORITE = "Favorites";
		public static string TREE_CATEGORY = "Categories";
		public static string TREE_NOTES = "Notes";
		public static string TREE_CONTACTS = "Contacts";
		public static string TREE_EMAIL = "E-mail";
		public static string TREE_FILESYSTEM = "Files";
		public static string TREE_TRASH = "Trash";

		/// <summary>
		/// Notes can carry these category names, but AddCategory never adds them to the category
		/// subtree.
		/// </summary>
		public static string CATEGORY_FAVORITE = "Favorite";
		public static string CATEGORY_TRASH = "Trash";

		private NoteLensForm notelens;
		private TreeView treeView;

		/// <summary>
		/// Maps each node's ToString() value to the node; Hashtable.Add throws on a duplicate key,
		/// so a name can be added only once until it is removed.
		/// </summary>
		private Hashtable nodeTable;

		private MenuItem menuEmptyTrash;
		private MenuItem menuAddCategory;
		private MenuItem menuDeleteCategory;
		private MenuItem menuRenameCategory;
		private MenuItem menuNew;

		private NTreeNode allNode;
		private NTreeNode favoriteNode;
		private NTreeNode categoryNode;
		private NTreeNode noteNode;
		private NTreeNode contactNode;
		private NTreeNode emailNode;
		private NTreeNode fileSystemNode;
		private NTreeNode trashNode;

		public TreeManager(NoteLensForm notelens, TreeView treeView, bool showFullTree)
		{
			this.notelens = notelens;
			this.treeView = treeView;

			nodeTable = new Hashtable();

			treeView.ContextMenu = new ContextMenu();

			// A MenuItem can belong to only one menu, so the tree's context menu, which starts
			// empty, gets clones of the form's items, and ContextMenu_Popup adds them as needed.
			menuEmptyTrash = notelens.MenuEmptyTrash.CloneMenu();
			menuAddCategory = notelens.MenuAddCategory.CloneMenu();
			menuDeleteCategory = notelens.MenuDeleteCategory.CloneMenu();
			menuRenameCategory = notelens.MenuRenameCategory.CloneMenu();
			menuNew = notelens.MenuNew.CloneMenu();
			treeView.ContextMenu.Popup     += new EventHandler(ContextMenu_Popup);
			treeView.BeforeLabelEdit       += new NodeLabelEditEventHandler(treeView_BeforeLabelEdit);
			treeView.AfterLabelEdit        += new NodeLabelEditEventHandler(treeView_AfterLabelEdit);
    
			Init(showFullTree);
		}

		public void Init(bool showFullTree)
		{
			treeView.Nodes.Clear();
			nodeTable.Clear();

			// On an instance that never ran Init(true), categoryNode is null, so AddCategory
			// passes null to AddSubCategoryImpl and AddSortedNode puts the copied categories at
			// the view's top level; they come from the main manager's category subtree.
			if (!showFullTree)
			{
				foreach (NTreeNode catNode in notelens.TreeManager.categoryNode.Nodes)
				{
					AddCategories(catNode);
				}
			}
			else
			{
				// Roots appear in the order of these AddNode calls, not alphabetically.
				allNode = new NTreeNode(this, Type.All, TREE_ALL);
				favoriteNode = new NTreeNode(this, Type.Favorite, TREE_FAVORITE);
				categoryNode = new NTreeNode(this, Type.Category, TREE_CATEGORY);
				noteNode = new NTreeNode(this, Type.Note, TREE_NOTES);
				fileSystemNode = new NTreeNode(this, Type.Filesystem, TREE_FILESYSTEM);
				contactNode = new NTreeNode(this, Type.Contacts, TREE_CONTACTS);
				emailNode = new NTreeNode(this, Type.Email, TREE_EMAIL);
				trashNode = new NTreeNode(this, Type.Trash, TREE_TRASH);

				AddNode(treeView, allNode);
				AddNode(treeView, favoriteNode);
				AddNode(treeView, categoryNode);
				AddNode(treeView, noteNode);
				AddNode(treeView, fileSystemNode);
				AddNode(treeView, contactNode);
				AddNode(treeView, emailNode);
				AddNode(treeView, trashNode);
			}
		}

		/// <summary>
		/// Needs the roots from Init(true); with showFullTree false it does nothing.
		/// </summary>
		public void LoadTree(bool showFullTree)
		{
			if (showFullTree)
			{
				// Load the categories and filesystem items of each note
				foreach (Note note in notelens.Store.Notes)
				{
					AddCategories(note.Categories);

					// Without the full folder cache, only the folders holding file-based notes are
					// shown; AddFilesystemItem builds each one's chain of parent folders.
					if (!notelens.ShowFullFilesystem && note.Source == Note.Sources.FileSystem)
					{
						AddFilesystemItem(note);
					}
				}

				// And lastly, we cache full filesystem
				if (notelens.ShowFullFilesystem)
				{
					NTreeNode fsNode;
					string[] drives = Directory.GetLogicalDrives();

					foreach (string drive in drives)
					{
						// "C:\" gives "C:"; Mono's one root "/" gives "/.", which still names it.
						fsNode = AddFilesystemItemImpl(fileSystemNode, (drive + ".").Substring(0, 2));
						// The placeholder makes the drive show an expander; its real folders are
						// read by ExpandFilesystemNode.
						fsNode.Nodes.Add(new NTreeNode(this, Type.PlaceHolder, ""));
					}
				}
			}
		}

		public void ResetTree()
		{
			treeView.SelectedNode = allNode;
		}

		public bool Favorite
		{
			set
			{
				// Write-only: it highlights or clears the Favorites root.
				SetHilite(favoriteNode, value);
			}
		}

		public void SetHilite(NTreeNode node, bool hilite)
		{
			if (hilite)
				node.BackColor = Constants.TREE_HILIGHT_COLOR;
			else
				node.BackColor = Color.White;
		}

		public int NumberCategories
		{
			get { return NumberCategoriesProc(categoryNode); }
		}

		/// <summary>
		/// Counts every descendant of node but not node itself: a root with one child that has one
		/// child of its own gives 2.
		/// </summary>
		private int NumberCategoriesProc(NTreeNode node)
		{
			int sum = 0;

			foreach (NTreeNode child in node.Nodes)
			{
				sum++;
				sum += NumberCategoriesProc(child);
			}

			return sum;
		}

		public NTreeNode AllNode
		{
			get { return allNode; }
		}

		public NTreeNode FavoriteNode
		{
			get { return favoriteNode; }
		}

		public NTreeNode CategoryNode
		{
			get { return categoryNode; }
		}

		public NTreeNode NoteNode
		{
			get { return noteNode; }
		}

		public NTreeNode ContactNode
		{
			get { return contactNode; }
		}

		public NTreeNode EmailNode
		{
			get { return emailNode; }
		}

		public NTreeNode FileSystemNode
		{
			get { return fileSystemNode; }
		}

		public NTreeNode TrashNode
		{
			get { return trashNode; }
		}

		public DragDropEffects GetDropEffect(Note note, NTreeNode node)
		{
			// Move is returned where the drop changes where the note lives and Copy where it only
			// adds a mark; Email, PlaceHolder and the bare Categories and Files roots give None.
			DragDropEffects effect = DragDropEffects.None;

			switch (node.Type)
			{
				case Type.All :
					effect = DragDropEffects.Move;
					break;

				case Type.Category :
					if (node != categoryNode)
						effect = DragDropEffects.Copy;
					break;

				case Type.Note :
					if (note.Source == Note.Sources.FileSystem || note.Source == Note.Sources.Contact)
						effect = DragDropEffects.Move;
					break;

				case Type.Favorite :
					effect = DragDropEffects.Copy;
					break;

				case Type.Filesystem :
					if (note.Source == Note.Sources.FileSystem || note.Source == Note.Sources.Note)
						if (node != fileSystemNode)
							effect = DragDropEffects.Move;
					break;

				case Type.Contacts :
					if (note.Source == Note.Sources.Note)
						effect = DragDropEffects.Move;
					break;

				case Type.Trash :
					effect = DragDropEffects.Move;
					break;

			}

			return effect;
		}

		/// <summary>
		/// Applies the change for the target's Type; Email and PlaceHolder targets change nothing,
		/// yet the list is still rebuilt and the note reselected.
		/// </summary>
		public void DropNote(Note note, NTreeNode node)
		{
			switch (node.Type)
			{
				case Type.All :
					// Move the note from the trash
					note.Trash = false;
					break;

				case Type.Category :
					// Category and folder targets use the node's ToString() value as the category
					// name or the destination.
					note.AddCategory(node.ToString());
					break;

				case Type.Note :
					note.MoveToNote();
					break;

				case Type.Favorite :
					note.Favorite = true;
					break;

				case Type.Filesystem :
					note.MoveToFilesystem(node.ToString());
					break;

				case Type.Contacts :
					note.Source = Note.Sources.Contact;
					break;
			
				case Type.Trash :
					note.Trash = true;
					break;
			}

			notelens.UpdateNoteList();
			notelens.NoteList.SelectedNote = note;
		}

		public void AddNode(TreeView tree, NTreeNode node)
		{
			tree.Nodes.Add(node);

			// The node is already in the view when Hashtable.Add runs, so a duplicate key throws
			// after the tree has changed.
			nodeTable.Add(node.ToString(), node);
		}

		delegate void AddNodeDelegate(NTreeNode parent, NTreeNode catNode);

		/// <summary>
		/// Inserts node before the first sibling whose Text compares greater; a null parent means
		/// the view's top level. Example: among Alpha and Gamma, Beta passes Alpha (index 1) and
		/// stops at Gamma, so it goes in at 1, and an equal Text goes after the existing one.
		/// </summary>
		public void AddSortedNode(NTreeNode parent, NTreeNode node)
		{
			int comparison;
			Int32 index = 0;

			TreeNodeCollection nodes;

			if (parent == null)
				nodes = treeView.Nodes;
			else
				nodes = parent.Nodes;

			foreach (NTreeNode tmpNode in nodes)
			{
				comparison = tmpNode.Text.CompareTo(node.Text);
				if (comparison > 0)
					break;
				index++;
			}
			nodes.Insert(index, node);

			nodeTable.Add(node.ToString(), node);
		}

		/// <summary>
		/// Removes the subtree depth first so each descendant's table entry goes too; index 0 is
		/// taken every time because each removal shifts the rest down.
		/// </summary>
		public void RemoveNode(NTreeNode node)
		{
			while (node.Nodes.Count > 0)
			{
				RemoveNode((NTreeNode) node.Nodes[0]);
			}

			nodeTable.Remove(node.ToString());
			node.Remove();
		}

		public NTreeNode AddFilesystemItem(Note note)
		{
			// A note that is not file-based gets no folder node, and null is returned.
			if (note.Source != Note.Sources.FileSystem)
				return null;

			return AddFilesystemItemImpl(fileSystemNode, new FileInfo(note.FileName).DirectoryName);
		}

		/// <summary>
		/// Finds or creates the node for fullPath, creating missing ancestors first by splitting on
		/// the last backslash. Example: for an unknown C:\Docs\Work it recurses on C:\Docs and then
		/// on C:, which has no backslash and is added under parent; Docs and Work are then inserted
		/// sorted below it. A path ending in a backslash leaves an empty folder part, and null is
		/// returned.
		/// </summary>
		private NTreeNode AddFilesystemItemImpl(NTreeNode parent, String fullPath)
		{
			NTreeNode node = (NTreeNode) nodeTable[fullPath];

			if (node == null)
			{
				int slashIndex = fullPath.LastIndexOf('\\');

				if (slashIndex != -1)
				{
					String leftPath = fullPath.Substring(0, slashIndex);
					String folder = fullPath.Substring(slashIndex + 1);

					if (!folder.Equals(""))
					{
						NTreeNode leftParent = AddFilesystemItemImpl(parent, leftPath);
				
						node = new NTreeNode(this, Type.Filesystem, folder);
						AddSortedNode(leftParent, node);
					}
				}
				else
				{
					node = new NTreeNode(this, Type.Filesystem, fullPath);
					AddSortedNode(parent, node);
				}
			}

			return node;
		}

		/// <summary>
		/// Reloads a folder node's children from disk on every expand; the Files root itself is
		/// skipped.
		/// </summary>
		public void ExpandFilesystemNode(NTreeNode parent)
		{
			// If this is the root node, skip it
			if (!parent.ToString().Equals(TREE_FILESYSTEM))
			{
				// Delete subnodes
				while (parent.Nodes.Count > 0)
				{
					RemoveNode((NTreeNode) parent.Nodes[0]);
				}
				
				// The trailing backslash makes a bare drive-letter path name the drive's root
				// rather than its current directory.
				String path = parent.ToString() + "\\";

				if (Directory.Exists(path))
				{
					String[] dirs = Directory.GetDirectories(path);

					NTreeNode subNode;

					foreach (String dir in dirs)
					{
						// GetDirectories returns full paths, which AddFilesystemItemImpl splits
						// again to find this parent through the table; each new folder gets a
						// placeholder for its own lazy load.
						subNode = AddFilesystemItemImpl(parent, dir);
						subNode.Nodes.Add(new NTreeNode(this, Type.PlaceHolder, ""));
					}
				}
			}
		}

		/// <summary>
		/// Drops the loaded subtree and puts back one placeholder, so the node keeps its expander
		/// and the next expand reads the disk again.
		/// </summary>
		public void CollapseFilesystemNode(NTreeNode parent)
		{
			// If this is the root node, skip it
			if (!parent.ToString().Equals(TREE_FILESYSTEM))
			{
				while (parent.Nodes.Count > 0)
				{
					RemoveNode((NTreeNode) parent.Nodes[0]);
				}

				parent.Nodes.Add(new NTreeNode(this, Type.PlaceHolder, ""));
			}
		}

		/// <summary>
		/// Adds node's ToString() value as a category, then does the same for each descendant; Init
		/// uses this to copy another tree's categories.
		/// </summary>
		public void AddCategories(NTreeNode node)
		{
			string[] cats = new string[1] { node.ToString() };
			AddCategories(cats);

			foreach (NTreeNode subNode in node.Nodes)
			{
				AddCategories(subNode);
			}
		}

		public void AddCategories(string[] categories)
		{
			// A null array adds nothing.
			if (categories != null)
			{
				foreach (string category in categories)
				{
					AddCategory(category);
				}
			}
		}

		public NTreeNode AddCategory(string category)
		{
			NTreeNode node = null;

			// Favorite and Trash give null and add no node.
			if (!category.Equals(CATEGORY_FAVORITE) && !category.Equals(CATEGORY_TRASH))
			{
				node = AddSubCategoryImpl(categoryNode, category);
			}

			return node;
		}

		/// <summary>
		/// Finds or creates the node for a dotted category, creating parents first. For an unknown
		/// Work.Projects it recurses on Work, adds Work under parent if missing, then inserts
		/// Projects sorted beneath it. When parent is categoryNode, the table lookup keys on the
		/// category text itself.
		/// </summary>
		private NTreeNode AddSubCategoryImpl(NTreeNode parent, String category)
		{
			NTreeNode node = null;

			String fullCategory;

			if (parent == categoryNode)
				fullCategory = category;
			else
				fullCategory = node.FullPath.Substring(TREE_CATEGORY.Length + 1) + '.' + category;

			node = (NTreeNode) nodeTable[fullCategory];

			if (node == null)
			{
				int dotIndex = category.LastIndexOf('.');
				if (dotIndex != -1)
				{
					String leftCategory = category.Substring(0, dotIndex);
					String subCategory = category.Substring(dotIndex + 1);

					NTreeNode leftParent = AddSubCategoryImpl(parent, leftCategory);
					
					node = new NTreeNode(this, Type.Category, subCategory);
					AddSortedNode(leftParent, node);
				}
				else
				{
					node = new NTreeNode(this, Type.Category, category);
					AddSortedNode(parent, node);
				}
			}

			return node;
		}

		public void DeleteCategoryIfUnused(Note note)
		{
			// Each category is checked against every other note; one that only this note uses has
			// its nodes removed.
			string[] categories = note.Categories;

			if (categories != null)
			{
				foreach (string cat in categories)
				{
					bool used = false;

					foreach (Note curNote in notelens.Store.Notes)
					{
						if (curNote != note)
						{
							if (curNote.GetCategoryIndex(cat) != -1)
							{
								used = true;
								break;
							}
						}
					}

					if (!used)
					{
						// Searches the tree view the form exposes and removes every node whose
						// ToString() value equals the category.
						DeleteCategoryNode(notelens.TreeView.Nodes, cat);
					}
				}
			}
		}

		private void DeleteCategoryNode(TreeNodeCollection nodes, string category)
		{
			// Matches are collected and removed after the loop so the collection is not changed
			// while it is enumerated; a matching node's children are not searched, since they are
			// removed with it.
			ArrayList nodesToDel = new ArrayList();
			
			foreach (TreeNode curNode in nodes)
			{
				if (curNode.ToString().Equals(category))
				{
					nodesToDel.Add(curNode);
				}
				else if (curNode.Nodes.Count > 0)
				{
					DeleteCategoryNode(curNode.Nodes, category);
				}
			}

			foreach (NTreeNode delNode in nodesToDel)
			{
				RemoveNode(delNode);
			}
		}

		public void DeleteCategory(NTreeNode node)
		{
			string category = node.ToString();

			ArrayList notesToModify = new ArrayList();
			if (category != null)
			{
				foreach (Note note in notelens.Store.Notes)
				{
					if (note.Categories != null)
					{
						foreach (string noteCategory in note.Categories)
						{
							// StartsWith selects notes whose category begins with this text, which
							// includes its dotted sub-categories.
							if (noteCategory.StartsWith(category))
							{
								notesToModify.Add(note);
								break;
							}
						}
					}
				}
			}

			// A note may hold the category and its sub-categories; each of them goes with the node.
			foreach (Note note in notesToModify)
			{
				while (note.GetCategoryIndex(category) != -1)
					note.DeleteCategory(category);
			}

			// The node and its subtree leave the view and the table once no note refers to the
			// category any more.
			RemoveNode(node);
		}

		/// <summary>
		/// Walks nodes recursively: a null note clears every highlight, otherwise each node is
		/// marked by its Type. All and PlaceHolder nodes are left unchanged.
		/// </summary>
		public void UpdateTree(TreeNodeCollection nodes, Note note)
		{
			foreach (NTreeNode node in nodes)
			{
				if (note == null)
				{
					SetHilite(node, false);
				}
				else
				{
					switch (node.Type)
					{
						case Type.Favorite:
							// This sets the Favorites root through the Favorite property; a
							// trashed favorite is not highlighted.
							Favorite = !note.Trash && note.Favorite;
							break;

						case Type.Category:
                            string nodeCat = node.ToString();

							bool nodeHit = false;
							if (note != null)
							{
								string[] categories = note.Categories;
								if (categories != null)
								{
									foreach (string nodeCategory in categories)
									{
										// A parent category lights up when the note is in one of
										// its subcategories.
										if (nodeCategory.Equals(nodeCat) || nodeCategory.StartsWith(nodeCat + "."))
										{
											nodeHit = true;
											break;
										}
									}
								}
							}

							// With check boxes on, a hit is shown as a check instead of a
							// background colour.
							if (treeView.CheckBoxes)
							{
								node.Checked = nodeHit;
							}
							else
							{
								SetHilite(node, nodeHit);
							}
							break;

						case Type.Note:
						case Type.Contacts:
						case Type.Email:
						case Type.Filesystem:
							SetHilite(node, false);
							break;

						case Type.Trash:
							SetHilite(node, note.Trash);
							break;
					}
				}

				if (node.Nodes.Count > 0)
				{
					UpdateTree(node.Nodes, note);
				}
			}
		}

		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			// Rebuilt on every popup: New always, Empty Trash on Trash, and the category items on
			// category nodes, with delete and rename held back from the Categories root.
			treeView.ContextMenu.MenuItems.Clear();

			treeView.ContextMenu.MenuItems.Add(menuNew);

			NTreeNode selNode = (NTreeNode) treeView.SelectedNode;
			if (selNode != null)
			{
				switch (selNode.Type)
				{
					case Type.Trash :
						treeView.ContextMenu.MenuItems.Add(menuEmptyTrash);
						break;

					case Type.Category :
						treeView.ContextMenu.MenuItems.Add(menuAddCategory);

						if (selNode != categoryNode)
						{
							treeView.ContextMenu.MenuItems.Add(menuDeleteCategory);
							treeView.ContextMenu.MenuItems.Add(menuRenameCategory);
						}
						break;
				}
			}
		}

		private void treeView_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			NTreeNode node = (NTreeNode) e.Node;
			// Only category nodes below the Categories root may be renamed.
			if (node.Type != Type.Category || node == categoryNode)
			{
				e.CancelEdit = true;
			}
		}

		private void treeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// Label is null when the edit was cancelled, and then nothing changes.
			if (e.Label != null)
			{
                string newCategory;
				// Below the top level, the new name is the parent's ToString() value, a dot and
				// the typed label.
				if (e.Node.Parent == categoryNode)
					newCategory = e.Label;
				else
					newCategory = e.Node.Parent.ToString() + '.' + e.Label;

                if (newCategory != null)
				{
					string oldCategory = e.Node.ToString();

					// First of all, check if the new category name already exists.
					// We don't want having 2 nodes with the same name
					if (nodeTable[newCategory] != null)
					{
						e.CancelEdit = true;
						MessageBox.Show(notelens, "Can't rename category from '" + 
							                                 oldCategory + "' to '" + 
							                                      newCategory + "'\n"+
														"because that category already exists.", 
														"NoteLens Warning", 
														MessageBoxButtons.OK, 
														MessageBoxIcon.Asterisk);

						// The edit is cancelled and reopened so the user can type another name.
						e.Node.BeginEdit();
						return;
					}

					// Get the references to the notes to have a snapshot of the current state
					// of the tree, to avoid concurrent modification exceptions
					ArrayList notesToModify = new ArrayList();
					foreach (Note note in notelens.Store.Notes)
					{
						// Trashed notes take the new name too, so a restored note comes back in it.
						if (note.GetCategoryIndex(oldCategory) != -1)
						{
							notesToModify.Add(note);
						}
					}

					// Notes are changed from the snapshot list rather than while enumerating the
					// store. The category and its sub-categories are renamed: "Work.Projects"
					// becomes "Job.Projects".
					foreach (Note note in notesToModify)
					{
						// New names are collected and added only after the loop, so a new name
						// that GetCategoryIndex still matches for oldCategory is not renamed
						// again.
						ArrayList renamed = new ArrayList();
						while (note.GetCategoryIndex(oldCategory) != -1)
						{
							string category = note.Categories[note.GetCategoryIndex(oldCategory)];
							note.DeleteCategory(category);
							renamed.Add(newCategory + category.Substring(oldCategory.Length));
						}
						foreach (string category in renamed)
							note.AddCategory(category);
					}

					// Update the hash table that contains all nodes, the sub-categories' too
					nodeTable.Remove(oldCategory);
					nodeTable.Add(newCategory, e.Node);
					ArrayList subNodes = new ArrayList(e.Node.Nodes);
					// subNodes grows while it is walked, and Count is read on each pass, so every
					// level of the subtree is visited; each key has its oldCategory prefix swapped
					// for newCategory.
					for (int i = 0; i < subNodes.Count; i++)
					{
						NTreeNode subNode = (NTreeNode) subNodes[i];
						subNodes.AddRange(subNode.Nodes);
						nodeTable.Remove(subNode.ToString());
						nodeTable.Add(newCategory + subNode.ToString().Substring(oldCategory.Length), subNode);
					}
				}
			}
		}
	}
}
