/*
 * Runs the main window. Main asks Start to check the licence. The constructor then reads the saved
 * state, creates the Store, takes in the queued files, loads the tree and builds the search Index
 * before the window is shown. Choosing a tree node, typing a search or changing the sort all end
 * in UpdateNoteList, which filters store.Notes by node and search words and refills the list.
 * Choosing a note calls ShowNote, which first saves the edited note through SaveCurrentNote. The
 * updating flag and Note.Changed together keep loads apart from the user's edits. Closing saves
 * the current note, the store and state.xml, then closes the log.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;

namespace NoteLens
{
	/// <summary>
	/// The main window of NoteLens, and the start of the program.
	/// </summary>
	public class NoteLensForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Its member names are written to state.xml and parsed back from it, so renaming a member
		/// stops older state files from loading.
		/// </summary>
		public enum SortFields {Date, Subject};

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuNew;
		private System.Windows.Forms.MenuItem menuImport;
		private System.Windows.Forms.MenuItem menuPrint;
		private System.Windows.Forms.MenuItem menuFileSeparator;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuDelete;
		private System.Windows.Forms.MenuItem menuExclude;
		private System.Windows.Forms.MenuItem menuCategories;
		private System.Windows.Forms.MenuItem menuEmptyTrash;
		private System.Windows.Forms.MenuItem menuCategory;
		private System.Windows.Forms.MenuItem menuAddCategory;
		private System.Windows.Forms.MenuItem menuRenameCategory;
		private System.Windows.Forms.MenuItem menuDeleteCategory;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.MenuItem menuSearchSubjectOnly;
		private System.Windows.Forms.MenuItem menuShowFullFilesystem;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuFeedbackOptions;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.Splitter treeSplitter;
		private System.Windows.Forms.Panel notePanel;
		private System.Windows.Forms.TextBox searchBox;
		private NoteList noteList;
		private System.Windows.Forms.Splitter noteSplitter;
		private System.Windows.Forms.TextBox editor;

		private License license;
		private Log log;
		private ProgressNotifier progressNotifier;
		private TreeManager treeManager;
		private Store store;
		private Index index;
		/// <summary>
		/// AddNoteToImport fills this while the Store is being created. The constructor then
		/// empties it once.
		/// </summary>
		private ArrayList notesToImport = new ArrayList();
		/// <summary>
		/// The note whose text is in the editor. While it is null the editor is read-only.
		/// </summary>
		private Note currentNote;
		/// <summary>
		/// True while the list is refilled or the editor loaded, so their change events are not
		/// taken for the user's.
		/// </summary>
		private bool updating;
		/// <summary>
		/// Set by each UpdateNoteList and read through NumNotesFound.
		/// </summary>
		private int numNotesFound;

		// kept in state.xml
		private SortFields sortField = Constants.DEFAULT_SORT_FIELD;
		private SortOrder sortOrder = Constants.DEFAULT_SORT_ORDER;
		private bool onlySearchSubject;
		private bool showFullFilesystem;
		/// <summary>
		/// Defaults to true when there is no state file. ReadState sets the field directly and
		/// bypasses the LogUsage setter, so loading logs no start or stop.
		/// </summary>
		private bool logUsage = true;
		private bool showUsageDialogOnSend;
		private bool usageEverTransferred;
		private DateTime lastUsageLogTransfer = DateTime.Now;
		/// <summary>
		/// Stays at the undefined marker until ReadState loads a saved value or UsageLogIdentifier
		/// is first read.
		/// </summary>
		private int usageLogIdentifier = Constants.UNDEFINED_USAGE_IDENTIFIER;

		[STAThread]
		static void Main()
		{
			// A null result means there is no valid licence, and the program ends without showing
			// a window.
			NoteLensForm notelens = Start();
			if (notelens != null)
				Application.Run(notelens);
		}

		/// <summary>
		/// Reads the licence, asks for a keycode during a trial, and builds the main window; null
		/// when the licence does not let the program run.
		/// </summary>
		public static NoteLensForm Start()
		{
			License license = License.ReadLicense();
			// The dialog is shown before IsValid is checked, so the check sees whatever the dialog
			// left in the licence.
			if (license != null && license.IsTrial)
				license.ShowLicenseDialog();
			if (license == null || !license.IsValid)
				return null;
			return new NoteLensForm(license);
		}

		public NoteLensForm(License license)
		{
			InitializeComponent();
			this.license = license;
			// The folder has to exist before the Log is made and the state file is read.
			Directory.CreateDirectory(NoteLensFolder);
			log = new Log(this);
			// These defaults stay in place unless ReadState finds and parses state.xml.
			Bounds = Constants.DEFAULT_WINDOW_BOUNDS;
			ReadState();
			menuSearchSubjectOnly.Checked = onlySearchSubject;
			menuShowFullFilesystem.Checked = showFullFilesystem;
			noteList.SortColumn = sortField;

			// The Store's workers pass calls to this window and to the notifier, so both handles
			// are made first.
			CreateHandle();
			progressNotifier = new ProgressNotifier(this);
			treeManager = new TreeManager(this, treeView, true);
			// The return value is discarded. store is read on the next line, so it must already be
			// set through the Store property by then.
			new Store(this);
			// Files the Store passed to AddNoteToImport become plain notes dated by their last
			// write time. The list is then cleared so each file is taken in only once.
			foreach (string fileName in notesToImport)
				store.CreateNote(fileName, null, Note.Sources.Note, File.GetLastWriteTime(fileName), false, false);
			notesToImport.Clear();
			// Sorting comes after the imports so the new notes also take their places.
			store.Sort();
			treeManager.LoadTree(true);

			// The index is built once the store is read; what the store queued meanwhile follows.
			index = new Index();
			foreach (Note note in store.Notes)
				index.AddToIndex(note);
			if (store.IndexOutOfDate)
			{
				// Either queue may be null, which means nothing of that kind is waiting.
				if (store.GetNotesToBeIndexed() != null)
					foreach (Note note in store.GetNotesToBeIndexed())
						index.UpdateIndex(note);
				if (store.GetNotesToBeRemovedFromIndex() != null)
					foreach (Note note in store.GetNotesToBeRemovedFromIndex())
						index.RemoveFromIndex(note);
				// The flag is cleared once both queues have been applied.
				store.IndexOutOfDate = false;
			}
			treeManager.ResetTree();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuNew = new System.Windows.Forms.MenuItem();
			this.menuImport = new System.Windows.Forms.MenuItem();
			this.menuPrint = new System.Windows.Forms.MenuItem();
			this.menuFileSeparator = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuDelete = new System.Windows.Forms.MenuItem();
			this.menuExclude = new System.Windows.Forms.MenuItem();
			this.menuCategories = new System.Windows.Forms.MenuItem();
			this.menuEmptyTrash = new System.Windows.Forms.MenuItem();
			this.menuCategory = new System.Windows.Forms.MenuItem();
			this.menuAddCategory = new System.Windows.Forms.MenuItem();
			this.menuRenameCategory = new System.Windows.Forms.MenuItem();
			this.menuDeleteCategory = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.menuSearchSubjectOnly = new System.Windows.Forms.MenuItem();
			this.menuShowFullFilesystem = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuFeedbackOptions = new System.Windows.Forms.MenuItem();
			this.treeView = new System.Windows.Forms.TreeView();
			this.treeSplitter = new System.Windows.Forms.Splitter();
			this.notePanel = new System.Windows.Forms.Panel();
			this.searchBox = new System.Windows.Forms.TextBox();
			this.noteList = new NoteList();
			this.noteSplitter = new System.Windows.Forms.Splitter();
			this.editor = new System.Windows.Forms.TextBox();
			this.notePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuFile, this.menuEdit, this.menuCategory, this.menuView, this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuNew, this.menuImport, this.menuPrint, this.menuFileSeparator, this.menuExit});
			this.menuFile.Text = "&File";
			// 
			// menuNew
			// 
			this.menuNew.Index = 0;
			this.menuNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuNew.Text = "&New";
			this.menuNew.Click += new System.EventHandler(this.menuNew_Click);
			// 
			// menuImport
			// 
			this.menuImport.Index = 1;
			this.menuImport.Text = "&Import...";
			this.menuImport.Click += new System.EventHandler(this.menuImport_Click);
			// 
			// menuPrint
			// 
			this.menuPrint.Index = 2;
			this.menuPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.menuPrint.Text = "&Print...";
			this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
			// 
			// menuFileSeparator
			// 
			this.menuFileSeparator.Index = 3;
			this.menuFileSeparator.Text = "-";
			// 
			// menuExit
			// 
			this.menuExit.Index = 4;
			this.menuExit.Text = "E&xit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuDelete, this.menuExclude, this.menuCategories, this.menuEmptyTrash});
			this.menuEdit.Text = "&Edit";
			// 
			// menuDelete
			// 
			this.menuDelete.Index = 0;
			this.menuDelete.Text = Constants.MENU_TRASH_NOTE;
			this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
			// 
			// menuExclude
			// 
			this.menuExclude.Index = 1;
			this.menuExclude.Text = "E&xclude Item";
			this.menuExclude.Click += new System.EventHandler(this.menuExclude_Click);
			// 
			// menuCategories
			// 
			this.menuCategories.Index = 2;
			this.menuCategories.Text = "&Categories...";
			this.menuCategories.Click += new System.EventHandler(this.menuCategories_Click);
			// 
			// menuEmptyTrash
			// 
			this.menuEmptyTrash.Index = 3;
			this.menuEmptyTrash.Text = "Empty &Trash";
			this.menuEmptyTrash.Click += new System.EventHandler(this.menuEmptyTrash_Click);
			// 
			// menuCategory
			// 
			this.menuCategory.Index = 2;
			this.menuCategory.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuAddCategory, this.menuRenameCategory, this.menuDeleteCategory});
			this.menuCategory.Text = "&Category";
			// 
			// menuAddCategory
			// 
			this.menuAddCategory.Index = 0;
			this.menuAddCategory.Text = "&Add Category";
			this.menuAddCategory.Click += new System.EventHandler(this.menuAddCategory_Click);
			// 
			// menuRenameCategory
			// 
			this.menuRenameCategory.Index = 1;
			this.menuRenameCategory.Text = "&Rename Category";
			this.menuRenameCategory.Click += new System.EventHandler(this.menuRenameCategory_Click);
			// 
			// menuDeleteCategory
			// 
			this.menuDeleteCategory.Index = 2;
			this.menuDeleteCategory.Text = "&Delete Category";
			this.menuDeleteCategory.Click += new System.EventHandler(this.menuDeleteCategory_Click);
			// 
			// menuView
			// 
			this.menuView.Index = 3;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuSearchSubjectOnly, this.menuShowFullFilesystem});
			this.menuView.Text = "&View";
			// 
			// menuSearchSubjectOnly
			// 
			this.menuSearchSubjectOnly.Index = 0;
			this.menuSearchSubjectOnly.Text = "&Search Subject Only";
			this.menuSearchSubjectOnly.Click += new System.EventHandler(this.menuSearchSubjectOnly_Click);
			// 
			// menuShowFullFilesystem
			// 
			this.menuShowFullFilesystem.Index = 1;
			this.menuShowFullFilesystem.Text = "Show &Full File System";
			this.menuShowFullFilesystem.Click += new System.EventHandler(this.menuShowFullFilesystem_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 4;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuFeedbackOptions});
			this.menuHelp.Text = "&Help";
			// 
			// menuFeedbackOptions
			// 
			this.menuFeedbackOptions.Index = 0;
			this.menuFeedbackOptions.Text = "&Feedback Options...";
			this.menuFeedbackOptions.Click += new System.EventHandler(this.menuFeedbackOptions_Click);
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeView.HideSelection = false;
			this.treeView.LabelEdit = true;
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(180, 600);
			this.treeView.TabIndex = 0;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_AfterLabelEdit);
			this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
			this.treeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCollapse);
			this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
			this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
			// 
			// treeSplitter
			// 
			this.treeSplitter.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeSplitter.Name = "treeSplitter";
			this.treeSplitter.Size = new System.Drawing.Size(3, 600);
			this.treeSplitter.TabIndex = 1;
			this.treeSplitter.TabStop = false;
			// 
			// notePanel
			// 
			this.notePanel.Controls.Add(this.editor);
			this.notePanel.Controls.Add(this.noteSplitter);
			this.notePanel.Controls.Add(this.noteList);
			this.notePanel.Controls.Add(this.searchBox);
			this.notePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.notePanel.Name = "notePanel";
			this.notePanel.TabIndex = 2;
			// 
			// searchBox
			// 
			this.searchBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.searchBox.Name = "searchBox";
			this.searchBox.TabIndex = 0;
			this.searchBox.Text = "";
			this.searchBox.TextChanged += new System.EventHandler(this.searchBox_TextChanged);
			// 
			// noteList
			// 
			this.noteList.Dock = System.Windows.Forms.DockStyle.Top;
			this.noteList.Name = "noteList";
			this.noteList.Size = new System.Drawing.Size(460, 220);
			this.noteList.TabIndex = 1;
			this.noteList.SelectedIndexChanged += new System.EventHandler(this.noteList_SelectedIndexChanged);
			this.noteList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.noteList_ColumnClick);
			this.noteList.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.noteList_ItemDrag);
			// 
			// noteSplitter
			// 
			this.noteSplitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.noteSplitter.Name = "noteSplitter";
			this.noteSplitter.Size = new System.Drawing.Size(460, 3);
			this.noteSplitter.TabIndex = 2;
			this.noteSplitter.TabStop = false;
			// 
			// editor
			// 
			this.editor.AcceptsReturn = true;
			this.editor.AcceptsTab = true;
			this.editor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.editor.Multiline = true;
			this.editor.Name = "editor";
			this.editor.ReadOnly = true;
			this.editor.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.editor.TabIndex = 3;
			this.editor.Text = "";
			this.editor.TextChanged += new System.EventHandler(this.editor_TextChanged);
			// 
			// NoteLensForm
			// 
			this.ClientSize = new System.Drawing.Size(642, 600);
			this.Controls.Add(this.notePanel);
			this.Controls.Add(this.treeSplitter);
			this.Controls.Add(this.treeView);
			this.Menu = this.mainMenu;
			this.MinimumSize = Constants.MINIMUM_WINDOW_SIZE;
			this.Name = "NoteLensForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = Constants.WINDOW_TITLE;
			this.notePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties

		/// <summary>
		/// The folder that holds the store, the state and the logs.
		/// </summary>
		public static string NoteLensFolder
		{
			// Built from the user's roaming application-data folder, so each Windows user has
			// separate NoteLens data.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\NoteLens"; }
		}

		public License License
		{
			get { return license; }
		}

		public Log Log
		{
			get { return log; }
		}

		public ProgressNotifier ProgressNotifier
		{
			get { return progressNotifier; }
		}

		public TreeManager TreeManager
		{
			get { return treeManager; }
		}

		public TreeView TreeView
		{
			get { return treeView; }
		}

		public NoteList NoteList
		{
			get { return noteList; }
		}

		public Store Store
		{
			get { return store; }
			// This is the only way store gets filled. The constructor relies on it being set
			// during new Store(this).
			set { store = value; }
		}

		/// <summary>
		/// Null until the store is read and the index built.
		/// </summary>
		public Index Index
		{
			get { return index; }
		}

		public MenuItem MenuNew
		{
			get { return menuNew; }
		}

		public MenuItem MenuEmptyTrash
		{
			get { return menuEmptyTrash; }
		}

		public MenuItem MenuAddCategory
		{
			get { return menuAddCategory; }
		}

		public MenuItem MenuDeleteCategory
		{
			get { return menuDeleteCategory; }
		}

		public MenuItem MenuRenameCategory
		{
			get { return menuRenameCategory; }
		}

		public Note CurrentNote
		{
			get { return currentNote; }
		}

		public string CurrentSearch
		{
			get { return searchBox.Text; }
		}

		public int NumNotes
		{
			// Counts every note in the store, including trashed and expunged ones, whereas
			// NumNotesFound counts only the listed ones.
			get { return store.Notes.Count; }
		}

		public int NumNotesFound
		{
			get { return numNotesFound; }
		}

		public bool OnlySearchSubject
		{
			get { return onlySearchSubject; }
		}

		public bool ShowFullFilesystem
		{
			get { return showFullFilesystem; }
		}

		public SortFields SortField
		{
			get { return sortField; }
		}

		public SortOrder SortOrder
		{
			get { return sortOrder; }
		}

		/// <summary>
		/// Whether the user takes part in the feedback program; the change is logged.
		/// </summary>
		public bool LogUsage
		{
			get { return logUsage; }
			set
			{
				// The stop is logged before the flag is cleared and the start after it is set, so
				// both are logged while logUsage is true.
				if (logUsage != value)
				{
					if (!value)
						log.LogUsageLogStop();
					logUsage = value;
					if (value)
						log.LogUsageLogStart();
				}
			}
		}

		public bool ShowUsageDialogOnSend
		{
			get { return showUsageDialogOnSend; }
			set { showUsageDialogOnSend = value; }
		}

		public bool UsageEverTransferred
		{
			get { return usageEverTransferred; }
			set { usageEverTransferred = value; }
		}

		public DateTime LastUsageLogTransfer
		{
			get { return lastUsageLogTransfer; }
			set { lastUsageLogTransfer = value; }
		}

		/// <summary>
		/// Made once, the first time it is asked for, and kept in state.xml.
		/// </summary>
		public int UsageLogIdentifier
		{
			get
			{
				// Random.Next excludes its upper bound, so the value lies between 1 and
				// int.MaxValue - 1. It is kept from then on, and WriteState saves it.
				if (usageLogIdentifier == Constants.UNDEFINED_USAGE_IDENTIFIER)
					usageLogIdentifier = new Random().Next(1, int.MaxValue);
				return usageLogIdentifier;
			}
		}

		#endregion

		/// <summary>
		/// The Store hands on each file of its folder that it does not know.
		/// </summary>
		public void AddNoteToImport(string fileName)
		{
			// Only queued here. The constructor creates the notes once the Store exists.
			notesToImport.Add(fileName);
		}

		/// <summary>
		/// Lists the notes of the selected tree node that hold the search words, keeping the
		/// selected note when it is still listed.
		/// </summary>
		public void UpdateNoteList()
		{
			// The edited text is put into the note first, so the note is up to date before the
			// list is rebuilt.
			SaveCurrentNote();
			NTreeNode node = (NTreeNode) treeView.SelectedNode;
			string[] words = Index.Words(CurrentSearch);
			// The full-text index is searched only when there are words and bodies are searched
			// too. Otherwise found stays null, and HoldsWords never reads it in that case.
			Hashtable found = (onlySearchSubject || words.Length == 0) ? null : index.Search(words);
			ArrayList notes = new ArrayList();
			foreach (Note note in store.Notes)
			{
				if (IsInView(note, node) && HoldsWords(note, words, found))
					notes.Add(note);
			}
			numNotesFound = notes.Count;

			// The selection is taken before the refill and put back afterwards, with updating set
			// so the list's selection events are ignored. If the old note is no longer listed, the
			// selection differs from currentNote and ShowNote below shows whatever the list now
			// selects.
			Note selected = noteList.SelectedNote;
			updating = true;
			noteList.ShowNotes(notes);
			noteList.SelectedNote = selected;
			updating = false;
			if (noteList.SelectedNote != currentNote)
				ShowNote(noteList.SelectedNote);
		}

		private bool IsInView(Note note, NTreeNode node)
		{
			// With no tree selection nothing is listed, and expunged notes are never listed.
			if (note.Expunged || node == null)
				return false;
			// Trash works both ways: a trashed note appears only under the Trash node, and the
			// Trash node lists only trashed notes.
			if (note.Trash || node.Type == TreeManager.Type.Trash)
				return note.Trash && node.Type == TreeManager.Type.Trash;
			switch (node.Type)
			{
				case TreeManager.Type.All:
					return true;
				case TreeManager.Type.Favorite:
					return note.Favorite;
				case TreeManager.Type.Category:
					// The top category node lists every note that has at least one category. A
					// child node lists the notes whose categories include its ToString text.
					if (node == treeManager.CategoryNode)
						return note.Categories != null && note.Categories.Length > 0;
					return note.GetCategoryIndex(node.ToString()) != -1;
				case TreeManager.Type.Note:
					return note.Source == Note.Sources.Note;
				case TreeManager.Type.Contacts:
					return note.Source == Note.Sources.Contact;
				case TreeManager.Type.Email:
					return note.Source == Note.Sources.Email;
				case TreeManager.Type.Filesystem:
					// Only file notes are listed here, and the root file-system node lists all of
					// them. For a folder, take node C:\Notes and file C:\Notes\a.txt: both sides
					// become C:\Notes\ and match. C:\Notes\Sub\b.txt does not match, so a folder
					// lists only the files directly inside it.
					if (note.Source != Note.Sources.FileSystem)
						return false;
					// A folder lists the notes whose file lies in it; both paths are made full, as
					// the tree joins them with backslashes.
					return node == treeManager.FileSystemNode
						|| Path.GetFullPath(node.ToString() + "\\").Equals(Path.GetFullPath(new FileInfo(note.FileName).DirectoryName + "\\"));
			}
			// Any node type not handled above lists nothing.
			return false;
		}

		private bool HoldsWords(Note note, string[] words, Hashtable found)
		{
			// An empty search matches every note.
			if (words.Length == 0)
				return true;
			// Full-text mode relies on the Hashtable from Index.Search, which is keyed by note.
			if (!onlySearchSubject)
				return found.Contains(note);
			// Subject-only mode needs every search word to appear among the subject's words. Both
			// sides are split by Index.Words, and the first missing word fails the note.
			ArrayList subjectWords = new ArrayList(Index.Words(note.Subject));
			foreach (string word in words)
			{
				if (!subjectWords.Contains(word))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Puts the note's text in the editor, and lights its places in the tree.
		/// </summary>
		private void ShowNote(Note note)
		{
			// The old note is saved before currentNote moves on, or its edits would be lost.
			SaveCurrentNote();
			currentNote = note;
			string body = (note == null) ? null : note.Body;
			updating = true;
			// Each \n becomes \r\n so the multiline TextBox shows it as a line break. The updating
			// flag keeps this load from marking the note as changed.
			editor.Text = (body == null) ? "" : body.Replace("\n", "\r\n");
			updating = false;
			editor.ReadOnly = (note == null);
			// Only edits made from now on count as changes to this note.
			if (note != null)
				note.Changed = false;
			treeManager.UpdateTree(treeView.Nodes, note);
			// The menu text tells whether Delete will move the note to the trash or remove it for
			// good, matching menuDelete_Click.
			menuDelete.Text = (note != null && note.Trash) ? Constants.MENU_PERM_TRASH_NOTE : Constants.MENU_TRASH_NOTE;
		}

		/// <summary>
		/// Saves the editor's text into the current note when the user changed it; true when saved.
		/// </summary>
		private bool SaveCurrentNote()
		{
			// Returns false when there is no note or no edit. noteList_SelectedIndexChanged uses
			// this to refresh the list only when something was saved.
			if (currentNote == null || !currentNote.Changed)
				return false;
			currentNote.Changed = false;
			log.LogUsageChange();
			currentNote.Body = editor.Text;
			return true;
		}

		private NTreeNode SelectedCategory
		{
			get
			{
				NTreeNode node = (NTreeNode) treeView.SelectedNode;
				// Null unless a real category is selected. The top Category node itself does not
				// count, so the category menus skip it.
				if (node == null || node.Type != TreeManager.Type.Category || node == treeManager.CategoryNode)
					return null;
				return node;
			}
		}

		/// <summary>
		/// Rebuilds the tree, keeping the categories that no note is in.
		/// </summary>
		private void ReloadTree()
		{
			// Names are gathered from the tree before Init is called and passed to AddCategories
			// after it.
			ArrayList categories = new ArrayList();
			AddCategoryNames(treeManager.CategoryNode.Nodes, categories);
			treeManager.Init(true);
			treeManager.AddCategories((string[]) categories.ToArray(typeof(string)));
			treeManager.LoadTree(true);
			treeManager.ResetTree();
		}

		private void AddCategoryNames(TreeNodeCollection nodes, ArrayList categories)
		{
			// Walks the whole subtree depth first, adding each parent before its children.
			foreach (NTreeNode node in nodes)
			{
				categories.Add(node.ToString());
				AddCategoryNames(node.Nodes, categories);
			}
		}

		#region State

		private string StateFileName
		{
			get { return NoteLensFolder + "\\" + Constants.STATE_FILE_NAME; }
		}

		private void ReadState()
		{
			// With no file, the defaults from the fields and the constructor stay in place.
			if (!File.Exists(StateFileName))
				return;
			XmlTextReader reader = new XmlTextReader(StateFileName);
			// With no resolver, the reader fetches no external DTDs or entities.
			reader.XmlResolver = null;
			try
			{
				// All settings are attributes of the root element.
				reader.MoveToContent();
				// Attributes are assigned in order. A missing or malformed one throws, which
				// leaves the earlier ones applied and the later ones at their defaults. The error
				// is logged and startup continues.
				Bounds = new Rectangle(XmlConvert.ToInt32(reader.GetAttribute("Left")), XmlConvert.ToInt32(reader.GetAttribute("Top")),
					XmlConvert.ToInt32(reader.GetAttribute("Width")), XmlConvert.ToInt32(reader.GetAttribute("Height")));
				sortField = (SortFields) Enum.Parse(typeof(SortFields), reader.GetAttribute("SortField"));
				sortOrder = (SortOrder) Enum.Parse(typeof(SortOrder), reader.GetAttribute("SortOrder"));
				onlySearchSubject = XmlConvert.ToBoolean(reader.GetAttribute("OnlySearchSubject"));
				showFullFilesystem = XmlConvert.ToBoolean(reader.GetAttribute("ShowFullFilesystem"));
				logUsage = XmlConvert.ToBoolean(reader.GetAttribute("LogUsage"));
				showUsageDialogOnSend = XmlConvert.ToBoolean(reader.GetAttribute("ShowUsageDialogOnSend"));
				usageEverTransferred = XmlConvert.ToBoolean(reader.GetAttribute("UsageEverTransferred"));
				// Both read and write use local time, so the transfer time round-trips on the same
				// machine.
				lastUsageLogTransfer = XmlConvert.ToDateTime(reader.GetAttribute("LastUsageLogTransfer"), XmlDateTimeSerializationMode.Local);
				usageLogIdentifier = XmlConvert.ToInt32(reader.GetAttribute("UsageLogIdentifier"));
			}
			catch (Exception e)
			{
				log.LogError(e);
			}
			reader.Close();
		}

		private void WriteState()
		{
			// When the window is maximised or minimised, RestoreBounds gives its normal-size
			// rectangle, so the next start does not reopen at that size.
			Rectangle bounds = (WindowState == FormWindowState.Normal) ? Bounds : RestoreBounds;
			XmlTextWriter writer = new XmlTextWriter(StateFileName, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement("State");
			// Written to the file, but ReadState never reads it.
			writer.WriteAttributeString("Version", Constants.PRODUCT_VERSION);
			writer.WriteAttributeString("Left", XmlConvert.ToString(bounds.Left));
			writer.WriteAttributeString("Top", XmlConvert.ToString(bounds.Top));
			writer.WriteAttributeString("Width", XmlConvert.ToString(bounds.Width));
			writer.WriteAttributeString("Height", XmlConvert.ToString(bounds.Height));
			writer.WriteAttributeString("SortField", sortField.ToString());
			writer.WriteAttributeString("SortOrder", sortOrder.ToString());
			writer.WriteAttributeString("OnlySearchSubject", XmlConvert.ToString(onlySearchSubject));
			writer.WriteAttributeString("ShowFullFilesystem", XmlConvert.ToString(showFullFilesystem));
			writer.WriteAttributeString("LogUsage", XmlConvert.ToString(logUsage));
			writer.WriteAttributeString("ShowUsageDialogOnSend", XmlConvert.ToString(showUsageDialogOnSend));
			writer.WriteAttributeString("UsageEverTransferred", XmlConvert.ToString(usageEverTransferred));
			writer.WriteAttributeString("LastUsageLogTransfer", XmlConvert.ToString(lastUsageLogTransfer, XmlDateTimeSerializationMode.Local));
			// This goes through the property, so an identifier is made here if none existed yet.
			writer.WriteAttributeString("UsageLogIdentifier", XmlConvert.ToString(UsageLogIdentifier));
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
		}

		#endregion

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			log.LogUsageLaunch();
		}

		/// <summary>
		/// Saves the work before the window and the notifier it owns are closed.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Base handlers run first so a Closing handler can cancel, in which case nothing is
			// saved.
			base.OnClosing(e);
			if (e.Cancel)
				return;
			// The order matters: the editor's text goes into the note before the store is written,
			// and the log is closed last, after the exit is logged.
			SaveCurrentNote();
			log.LogUsageExit();
			store.WriteStore();
			WriteState();
			log.StopLogTimer();
			log.Close();
		}

		#region Menu handlers

		private void menuNew_Click(object sender, System.EventArgs e)
		{
			NTreeNode node = (NTreeNode) treeView.SelectedNode;
			Note.Sources source = Note.Sources.Note;
			// The new note's source follows the selected node: Contacts or Email give that kind,
			// and anything else gives a plain note. A selected category is given to the new note.
			if (node != null && node.Type == TreeManager.Type.Contacts)
				source = Note.Sources.Contact;
			else if (node != null && node.Type == TreeManager.Type.Email)
				source = Note.Sources.Email;
			string[] categories = null;
			if (SelectedCategory != null)
				categories = new string[] {SelectedCategory.ToString()};

			SaveCurrentNote();
			Note note = store.CreateNoteAndFile(Constants.NEW_NOTE_INIT, categories, source, DateTime.Now);
			log.LogUsageNew();
			// Cleared so that an active search cannot hide the new note.
			searchBox.Text = "";
			UpdateNoteList();
			noteList.SelectedNote = note;
			// A view that does not list the new note gives way to All Items.
			if (noteList.SelectedNote != note)
			{
				treeManager.ResetTree();
				noteList.SelectedNote = note;
			}
			editor.Focus();
			editor.SelectAll();
		}

		private void menuImport_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Title = "Import Text Files";
			dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
			dialog.Multiselect = true;
			if (dialog.ShowDialog(this) == DialogResult.OK)
				Import(dialog.FileNames);
		}

		/// <summary>
		/// Takes the files into NoteLens as file notes, where they are.
		/// </summary>
		public void Import(string[] fileNames)
		{
			foreach (string fileName in fileNames)
			{
				// Each file becomes a FileSystem note dated by its last write time. It gets its
				// own tree entry only when the full file system is not shown.
				Note note = store.CreateNote(fileName, null, Note.Sources.FileSystem, File.GetLastWriteTime(fileName), true, true);
				if (!showFullFilesystem)
					treeManager.AddFilesystemItem(note);
			}
			log.LogUsageImport();
			UpdateNoteList();
		}

		private void menuPrint_Click(object sender, System.EventArgs e)
		{
			if (currentNote == null)
				return;
			SaveCurrentNote();
			PrintNoteDialog dialog = new PrintNoteDialog(new PrintPageEventHandler(PrintPage));
			dialog.ShowDialog(this);
			dialog.Dispose();
		}

		/// <summary>
		/// Draws the current note's text within the page's margins, for the preview and the
		/// printer alike.
		/// </summary>
		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			// The body is printed rather than the editor text. menuPrint_Click saves the note
			// first, so the two match.
			string text = (currentNote == null) ? null : currentNote.Body;
			if (text != null)
				e.Graphics.DrawString(text, editor.Font, Brushes.Black, e.MarginBounds);
			// The note always prints on one page, and DrawString clips any text that falls below
			// the margin rectangle.
			e.HasMorePages = false;
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void menuDelete_Click(object sender, System.EventArgs e)
		{
			Note note = currentNote;
			if (note == null)
				return;
			SaveCurrentNote();
			// Deleting takes two steps: a live note goes to the trash, and a trashed note is
			// marked expunged and leaves every view.
			if (note.Trash)
				note.Expunged = true;
			else
				note.Trash = true;
			log.LogUsageDelete();
			UpdateNoteList();
		}

		private void menuExclude_Click(object sender, System.EventArgs e)
		{
			if (currentNote == null)
				return;
			SaveCurrentNote();
			currentNote.Exclude();
			// Excluding is counted as a delete in the usage log.
			log.LogUsageDelete();
			UpdateNoteList();
		}

		private void menuCategories_Click(object sender, System.EventArgs e)
		{
			if (currentNote == null)
				return;
			CategoriesDialog dialog = new CategoriesDialog(this, currentNote);
			// Only Ok from the dialog refreshes the list and the tree marks.
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				log.LogUsageCatChange();
				UpdateNoteList();
				treeManager.UpdateTree(treeView.Nodes, currentNote);
			}
			dialog.Dispose();
		}

		private void menuEmptyTrash_Click(object sender, System.EventArgs e)
		{
			SaveCurrentNote();
			// Expunged notes are dropped and the store is written at once, not only at closing.
			store.ExpungeTrashedNotes();
			store.WriteStore();
			log.LogUsageDelete();
			UpdateNoteList();
		}

		private void menuAddCategory_Click(object sender, System.EventArgs e)
		{
			string category = Constants.NEW_CATEGORY_INIT;
			// Under a selected category, the new one becomes its child by joining with a dot. For
			// example, Work followed by a dot and the initial name.
			if (SelectedCategory != null)
				category = SelectedCategory.ToString() + "." + category;
			NTreeNode node = treeManager.AddCategory(category);
			log.LogUsageCatChange();
			treeView.SelectedNode = node;
			// The label opens for editing at once, and treeView_AfterLabelEdit handles the
			// outcome.
			node.BeginEdit();
		}

		private void menuRenameCategory_Click(object sender, System.EventArgs e)
		{
			if (SelectedCategory != null)
				SelectedCategory.BeginEdit();
		}

		private void menuDeleteCategory_Click(object sender, System.EventArgs e)
		{
			if (SelectedCategory == null)
				return;
			SaveCurrentNote();
			treeManager.DeleteCategory(SelectedCategory);
			log.LogUsageCatChange();
			// Selection moves to the top category node. That raises AfterSelect, which refreshes
			// the list.
			treeView.SelectedNode = treeManager.CategoryNode;
		}

		private void menuSearchSubjectOnly_Click(object sender, System.EventArgs e)
		{
			onlySearchSubject = !onlySearchSubject;
			menuSearchSubjectOnly.Checked = onlySearchSubject;
			UpdateNoteList();
		}

		private void menuShowFullFilesystem_Click(object sender, System.EventArgs e)
		{
			SaveCurrentNote();
			showFullFilesystem = !showFullFilesystem;
			menuShowFullFilesystem.Checked = showFullFilesystem;
			ReloadTree();
		}

		private void menuFeedbackOptions_Click(object sender, System.EventArgs e)
		{
			FeedbackOptions dialog = new FeedbackOptions(this);
			// The dialog's Ok handler applies the settings, so the result is not checked here.
			dialog.ShowDialog(this);
			dialog.Dispose();
		}

		#endregion

		#region Control handlers

		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			UpdateNoteList();
			// Only choosing a real category is logged as a category filter.
			if (SelectedCategory != null)
				log.LogUsageCatFilter();
		}

		private void treeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// The TreeManager has renamed the category in the notes before this runs.
			if (e.Label != null && !e.CancelEdit)
			{
				log.LogUsageCatChange();
				// BeginInvoke holds the refresh back until the label edit has finished and the
				// node carries its new text.
				BeginInvoke(new MethodInvoker(UpdateNoteList));
			}
		}

		private void treeView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// In full file-system mode, folders are filled when expanded and emptied when
			// collapsed.
			if (showFullFilesystem && ((NTreeNode) e.Node).Type == TreeManager.Type.Filesystem)
				treeManager.ExpandFilesystemNode((NTreeNode) e.Node);
		}

		private void treeView_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (showFullFilesystem && ((NTreeNode) e.Node).Type == TreeManager.Type.Filesystem)
			{
				// A selected folder below gives way to this one before the folders below are
				// dropped; Mono's tree fails when it has to choose another itself.
				if (treeView.SelectedNode != null && treeView.SelectedNode.FullPath.StartsWith(e.Node.FullPath + treeView.PathSeparator))
					treeView.SelectedNode = e.Node;
				treeManager.CollapseFilesystemNode((NTreeNode) e.Node);
			}
		}

		private void noteList_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// The note itself is the drag data, and DragOver and DragDrop read it back by type.
			Note note = (Note) ((ListViewItem) e.Item).Tag;
			noteList.DoDragDrop(note, DragDropEffects.Move | DragDropEffects.Copy);
		}

		private NTreeNode DropTarget(DragEventArgs e)
		{
			// Drag coordinates are in screen space, so they are turned into tree coordinates
			// first.
			return (NTreeNode) treeView.GetNodeAt(treeView.PointToClient(new Point(e.X, e.Y)));
		}

		private void treeView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Note note = (Note) e.Data.GetData(typeof(Note));
			NTreeNode node = DropTarget(e);
			if (note == null || node == null)
				e.Effect = DragDropEffects.None;
			else
				e.Effect = treeManager.GetDropEffect(note, node);
		}

		private void treeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Note note = (Note) e.Data.GetData(typeof(Note));
			NTreeNode node = DropTarget(e);
			// The effect is checked again at drop time, so only drops that DragOver would allow
			// are carried out.
			if (note != null && node != null && treeManager.GetDropEffect(note, node) != DragDropEffects.None)
			{
				SaveCurrentNote();
				treeManager.DropNote(note, node);
				// This refreshes the tree marks for the note being shown, which may not be the
				// dropped one.
				treeManager.UpdateTree(treeView.Nodes, currentNote);
				if (node.Type == TreeManager.Type.Category)
					log.LogUsageCatChange();
			}
		}

		private void searchBox_TextChanged(object sender, System.EventArgs e)
		{
			UpdateNoteList();
			// Every keystroke refreshes the list, but only a non-blank search is logged.
			if (CurrentSearch.Trim().Length > 0)
				log.LogUsageSearch();
		}

		private void noteList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The event is ignored during refills and loads, and when the selection is still the
			// shown note.
			if (updating || noteList.SelectedNote == currentNote)
				return;
			// A changed note is saved, and once this event is over the list shows its new subject
			// in its new place.
			if (SaveCurrentNote())
				BeginInvoke(new MethodInvoker(UpdateNoteList));
			ShowNote(noteList.SelectedNote);
		}

		private void noteList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Column 0 sorts by subject and any other column by date. Clicking the current column
			// flips the order, and a new column starts ascending. For example, Date ascending
			// clicked on Date gives Date descending, and clicking Subject then gives Subject
			// ascending.
			SortFields field = (e.Column == 0) ? SortFields.Subject : SortFields.Date;
			if (field == sortField)
			{
				sortOrder = (sortOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
			}
			else
			{
				sortField = field;
				sortOrder = SortOrder.Ascending;
			}
			noteList.SortColumn = sortField;
			store.Sort();
			UpdateNoteList();
			log.LogUsageView();
		}

		private void editor_TextChanged(object sender, System.EventArgs e)
		{
			// Only the user's typing marks the note, because loads set updating first.
			if (!updating && currentNote != null)
				currentNote.Changed = true;
		}

		#endregion
	}
}
