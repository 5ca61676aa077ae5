using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Threading;
using System.Windows.Forms;
using JALVIVIK.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Store class for NoteLens 
	/// </summary>
	public class Store
	{
		/// <summary>
		/// Static, so the static path helpers can use it; each Store constructed reassigns it for
		/// the whole process.
		/// </summary>
		private static string storeFolder;
		private string storeFileName;
		private NoteLensForm notelens;
		private ArrayList notes;
		private bool indexOutOfDate;
		private ArrayList outOfDateNotes;
		private ArrayList notesToBeRemovedFromIndex;
		/// <summary>
		/// IDs start at 1; ReadStoreProc resets this to one past the highest ID it loaded, and
		/// CreateNote advances it by one per note.
		/// </summary>
		private int nextID = 1;

		/// <summary>
		/// Construct the store for the notes.
		/// </summary>
		/// <param name="notelens">NoteLens Form</param>
		public Store(NoteLensForm notelens)
		{
			this.notelens = notelens;
			// Registered on the form before loading, since ReadStore and ScanNotes call back into
			// the form.
			notelens.Store = this;

			// compute the storeFileName and create the store folder if it does not exist
			storeFolder = NoteLensForm.NoteLensFolder + "\\store";
			// Must run before ScanNotes, which lists the files in this folder.
			if (!Directory.Exists(storeFolder)) Directory.CreateDirectory(storeFolder);
			storeFileName = NoteLensForm.NoteLensFolder + "\\" + Constants.STORE_FILE_NAME;

			// start with empty store and then read from file system
			notes = new ArrayList();

			// read from the store file, if it's there
			if (File.Exists(storeFileName)) {
				// Load before scanning: ScanNotes compares the loaded notes against the folder and
				// against the store file's last write time.
				ReadStore();
				ScanNotes();
			}
			else {
				ScanNotes();
				// With no store file yet, every file in the folder goes to import and an empty
				// catalogue is written out at once.
				WriteStore();
			}
		}


		/// <summary>
		/// Sort the notes.
		/// </summary>
		public void Sort()
		{
			notes.Sort();
		}


		/// <summary>
		/// Notes property.
		/// Return the in-memory array of notes.
		/// </summary>
		public ArrayList Notes
		{
			get { return notes; }
		}


		/// <summary>
		/// StoreFolder property.
		/// Return the path to the folder holding the notes.
		/// </summary>
		public string StoreFolder
		{
			get { return storeFolder; }
		}


		/// <summary>
		/// Return the flag telling whether the full-text index is out-of-date.
		/// </summary>
		public bool IndexOutOfDate { 
			get { return indexOutOfDate; } 
			set
			{
				indexOutOfDate = value;
				// Clearing the flag drops both pending lists, so callers must finish indexing
				// before setting it to false.
				if (indexOutOfDate == false)
				{
					outOfDateNotes = null;
					notesToBeRemovedFromIndex = null;
				}
			}
		}
			
		/// <summary>
		/// Add a note to the list of notes to be indexed later.
		/// </summary>
		public void AddNoteForLaterIndex(Note note)
		{
			// The list is created lazily, so GetNotesToBeIndexed returns null, not an empty list,
			// while nothing is pending.
			if (outOfDateNotes == null)
			{
				outOfDateNotes = new ArrayList();
			}
			outOfDateNotes.Add(note);
		}

		/// <summary>
		/// Add a note for removal from the index
		/// </summary>
		public void AddNoteForLaterIndexRemoval(Note note)
		{
			if (notesToBeRemovedFromIndex == null)
			{
				notesToBeRemovedFromIndex = new ArrayList();
			}
			notesToBeRemovedFromIndex.Add(note);
		}

		/// <summary>
		/// Return the list of notes that wait for indexing.
		/// </summary>
		public ArrayList GetNotesToBeIndexed()
		{
			// Null when nothing is pending or after IndexOutOfDate was set to false.
			return outOfDateNotes;
		}

		/// <summary>
		/// Return the list of notes that wait for removal from the index.
		/// </summary>
		public ArrayList GetNotesToBeRemovedFromIndex()
		{
			// Null when nothing is pending or after IndexOutOfDate was set to false.
			return notesToBeRemovedFromIndex ;
		}

		/// <summary>
		/// From a relative path, return the absolute path for a file in the store
		/// </summary>
		/// <param name="path">Path that might be relative to the notelens folder</param>
		/// <returns>Absolute path</returns>
		public static string GetAbsolutePath(string path)
		{
			// A path is taken as relative unless its second character is a drive colon or it
			// starts with a backslash or a slash. For example "note5.txt" becomes storeFolder +
			// "\note5.txt", while "C:\x.txt", "\\server\x" and "/home/u/x.txt" are left alone.
			// Null or one-character paths come back unchanged.
			if ((path != null) && (path.Length >= 2) && (path[1] != ':') && (path[0] != '\\') && (path[0] != '/') && (path[1] != '\\'))
			{
				path = storeFolder + "\\" + path;
			}
			return path;
		}

		/// <summary>
		/// From an absolute path, return a path relative to the notelens folder 
		/// </summary>
		/// <param name="path">Absolute path</param>
		/// <returns>Path relative to the notelens store folder.</returns>
		public static string GetRelativePath(string path)
		{
			string result = null;
			if (path != null)
			{
				string absolutePath = GetAbsolutePath(path);
				// Only paths that start with the store folder are shortened; the + 1 also drops
				// the separating backslash. Any other path is returned in absolute form.
				int pos = absolutePath.IndexOf(storeFolder);
				if (pos == 0) result = absolutePath.Substring(storeFolder.Length + 1);
				else result = absolutePath;
			}
			return result;
		}


		/// <summary>
		/// Write notes to the store file
		/// </summary>
		public void WriteStore()
		{
			// The file is written on a worker thread while this thread shows the progress
			// notifier, so callers return before the file is complete.
			Thread thread = new Thread(new ThreadStart(WriteStoreProc));
			thread.Start();
			notelens.ProgressNotifier.CancelButtonEnabled = false;
			notelens.ProgressNotifier.Value = 0;
			notelens.ProgressNotifier.Label = "Storing Notes...";
			notelens.ProgressNotifier.SubLabel = "";
			notelens.ProgressNotifier.Minimum = 0;
			// The progress range is the note count, the same scale WriteStoreProc reports on.
			notelens.ProgressNotifier.Maximum = notes.Count;
			notelens.ProgressNotifier.PlaceAndShow();
		}

		public void WriteStoreProc()
		{
			XmlTextWriter writer = new XmlTextWriter(storeFileName, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement("Notes");
			writer.WriteAttributeString("Version", Constants.PRODUCT_VERSION);
			writer.WriteAttributeString("NumNotes", XmlConvert.ToString(notes.Count));
			writer.WriteStartElement("Categories");
			foreach (NTreeNode catNode in notelens.TreeManager.CategoryNode.Nodes)
			{
				WriteCategoriesProc(writer, catNode);
			}
			writer.WriteEndElement();
			int count = 0;
			// Progress is updated about PROGRESS_UPDATE_COUNT times in all. Max(1, ...) keeps the
			// step from reaching zero, which would make count%step divide by zero when there are
			// few notes.
			int step = Math.Max(1, notes.Count/Constants.PROGRESS_UPDATE_COUNT);
			foreach (Note note in notes)
			{
				if (count%step == 0) 
				{
					notelens.ProgressNotifier.Value = count;
					notelens.ProgressNotifier.SubLabel = note.Subject;
				}
				count++;
				
				writer.WriteStartElement("Note");
				writer.WriteAttributeString("ID", XmlConvert.ToString(note.ID));
				// The ID is written first, so it is the first attribute ReadStoreProc sees.
				writer.WriteAttributeString("Subject", note.Subject);
				if (note.Categories != null) {
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					bool first = true;
					foreach (string category in note.Categories) {
						if (first) first = false;
						else sb.Append(", ");
						sb.Append(category);
					}
					// Categories are joined with ", ", and ReadStoreProc splits on ',' and trims.
					// A category name that itself contains a comma will therefore come back as
					// separate categories.
					writer.WriteAttributeString("Category", sb.ToString());
				}
				// Notes inside the store folder are saved with relative paths, so the catalogue
				// still works if the folder moves.
				writer.WriteAttributeString("FileName", GetRelativePath(note.FileName));
				if (note.SourceFileName != null) {
					writer.WriteAttributeString("SourceFileName", note.SourceFileName);
				}
				writer.WriteAttributeString("Source", note.Source.ToString());
				writer.WriteAttributeString("Date", XmlConvert.ToString(note.Date));
				// The Trash, Expunged, Favorite and Synced flags are written only when true;
				// ReadStoreProc resets them to false for each Note element, so a missing attribute
				// reads back as false.
				if (note.Trash) {
					writer.WriteAttributeString("Trash", XmlConvert.ToString(note.Trash));
				}
				if (note.Expunged) {
					writer.WriteAttributeString("Expunged", XmlConvert.ToString(note.Expunged));
				}
				if (note.Favorite) {
					writer.WriteAttributeString("Favorite", XmlConvert.ToString(note.Favorite));
				}
				if (note.Synced) {
					writer.WriteAttributeString("Synced", XmlConvert.ToString(note.Synced));
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			notelens.ProgressNotifier.Hide();
		}

		/// <summary>
		/// Write out the category structure 
		/// </summary>
		/// <param name="w">File writer</param>
		/// <param name="node">Current node in the tree</param>
		private void WriteCategoriesProc(XmlTextWriter w, NTreeNode node)
		{		
			w.WriteStartElement("Category");
			w.WriteAttributeString("Name", node.ToString());
			foreach (NTreeNode child in node.Nodes)
			{
				WriteCategoriesProc(w, child);
			}
			w.WriteEndElement();
		}

		/// <summary>
		/// Read the store file
		/// </summary>
		private void ReadStore()
		{
			Thread thread = new Thread(new ThreadStart(ReadStoreProc));
			thread.Start();
			notelens.ProgressNotifier.CancelButtonEnabled = false;
			notelens.ProgressNotifier.Value = 0;
			notelens.ProgressNotifier.Label = "Loading Notes...";
			notelens.ProgressNotifier.SubLabel = "";
			notelens.ProgressNotifier.Minimum = 0;
			// This is only a starting range; it is replaced once the NumNotes attribute is read.
			notelens.ProgressNotifier.Maximum = 50;
			notelens.ProgressNotifier.PlaceAndShow();
		}

		private void ReadStoreProc()
		{
			// general metadata
			int id = 0;
			int maxID = 0;

			// metadata for a particular note
			string subject = null;
			ArrayList categories = null;
			string name = null;
			string sourceFileName = null;
			Note.Sources source = Note.Sources.Note;
			// Subject, name, source and date are not reset for each note, so a Note element
			// missing one of them takes the value from the note before it.
			DateTime date = System.DateTime.Now;
			bool trash = false;
			bool expunged = false;
			bool favorite = false;
			bool synced = false;

			// pacing for loading
			int count = 0;
			// Used until NumNotes is read. Because NumNotes is written on the root element, it is
			// normally replaced before the first note.
			int step = Constants.PROGRESS_UPDATE_COUNT;


			// read in the notes
			XmlTextReader reader = new XmlTextReader(storeFileName);
			// With no resolver set, no external DTDs or entities are fetched while parsing.
			reader.XmlResolver = null;
			try {
				while (reader.Read()) {
					switch (reader.NodeType) {
						case XmlNodeType.Element:
							// read metadata for notes
							if (reader.Name.Equals("Notes")) {
								while (reader.MoveToNextAttribute()) {
									if (reader.Name.Equals("NumNotes")) 
									{
										int max = XmlConvert.ToInt32(reader.Value);
										notelens.ProgressNotifier.Maximum = max;
										// Max(1, ...) keeps the step from being zero when there
										// are fewer notes than PROGRESS_UPDATE_COUNT.
										step = Math.Max(1, max/Constants.PROGRESS_UPDATE_COUNT);
									}
								}
							} // end Notes
							else if (reader.Name.Equals("Category"))
							{
								while (reader.MoveToNextAttribute()) {
									if (reader.Name.Equals("Name")) 
									{
										// Tree nodes belong to the UI thread, so adding them from
										// this worker thread goes through Invoke. Nested
										// categories are added one by one by name, and their
										// nesting is not passed on.
										notelens.Invoke(new AddCategoryInvoker(AddCategory), new object[] {reader.Value});
									}
								}
							} // end category 
							else if (reader.Name.Equals("Note")) {
								// read metadata for a note 
								categories = null;
								sourceFileName = null;
								trash = false;
								expunged = false;
								favorite = false;
								synced = false;
								if (count % step == 0) notelens.ProgressNotifier.Value = count;
								count++;
								while (reader.MoveToNextAttribute()) {
									if (reader.Name.Equals("ID")) {
										id = XmlConvert.ToInt32(reader.Value);
									}
									else if (reader.Name.Equals("Subject")) {
										subject = reader.Value;
										if (count % step == 0) notelens.ProgressNotifier.SubLabel = subject;
									}
									else if (reader.Name.Equals("Category")) {
										if (categories == null) categories = new ArrayList();
										string[] cats = reader.Value.Split(new char[] {','});
										foreach (string c0 in cats) {
											string c = c0.Trim();
											if (!c.Equals("")) {
												categories.Add(c);
											}
										}
									}
									else if (reader.Name.Equals("FileName")) {
										name = GetAbsolutePath(reader.Value);
									}
									else if (reader.Name.Equals("SourceFileName")) {
										sourceFileName = reader.Value;
									}
									else if (reader.Name.Equals("Source")) {
										source = (Note.Sources) Enum.Parse(typeof(Note.Sources), reader.Value);
									}
									else if (reader.Name.Equals("Date")) {
										date = XmlConvert.ToDateTime(reader.Value);
									}
									else if (reader.Name.Equals("Trash")) {
										trash = XmlConvert.ToBoolean(reader.Value);
									}
									else if (reader.Name.Equals("Expunged")) {
										expunged = XmlConvert.ToBoolean(reader.Value);
									}
									else if (reader.Name.Equals("Favorite")) {
										favorite = XmlConvert.ToBoolean(reader.Value);
									}
									else if (reader.Name.Equals("Synced")) {
										synced = XmlConvert.ToBoolean(reader.Value);
									}
								}
								string[] noteCategories;
								if (categories == null) noteCategories = null;
								else noteCategories = (string[]) categories.ToArray(typeof(string));
								// Notes whose file is gone are dropped unless they are trashed or
								// expunged. maxID only counts notes that are kept.
								if (trash || expunged || File.Exists(name)) {
									if (id > maxID) maxID = id;

									//Create a note in NoteLens based on the info we just read
									Note note = new Note(notelens, id, subject, noteCategories, name, source, date);
									note.Trash = trash;
									if (expunged) note.SetExpungedBit();
									note.Favorite = favorite;
									note.Synced = synced;
									note.SourceFileName = sourceFileName;
									notes.Add(note);
								}
							}	
							break;
					}
				}
			}
			catch (Exception e) {
				notelens.Log.LogError(e);
				MessageBox.Show(notelens,
					"There was an error reading the notes.  No notes have been lost,\n" +
					"but unfortunately, some category and favorite information may have been lost.\n" +
					"In addition, any imported text files will have to be re-imported.\n" +
					"We apologize for the problem, and suggest that you email us at\n" +
					"support@notelens.example and describe what happened.", 
					"NoteLens Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// done!
			reader.Close();
			// Runs even after an error, so new IDs stay above every ID loaded.
			nextID = maxID + 1;
			notelens.ProgressNotifier.Hide();
		}

		delegate void AddCategoryInvoker(string category);
		private void AddCategory(string category)
		{
			notelens.TreeManager.AddCategory(category);
		}

		/// <summary>
		/// Scan all the notes in the store folder.  Trash and remove any deleted notes, update all changed notes.
		/// </summary>
		public void ScanNotes()
		{
			FileInfo fileInfo = new FileInfo(storeFileName);
			// The store file's write time marks the last save. Any note file written after it
			// counts as changed.
			System.DateTime lastWriteTime = fileInfo.LastWriteTime;
			Hashtable noteFiles = new Hashtable();
			ArrayList changedNotes = new ArrayList();
			ArrayList deletedNotes = new ArrayList();
			ArrayList duplicateNotes = new ArrayList();
			string path;
			FileInfo noteFileInfo;

			// separate notes into categories
			foreach (Note note in notes)
				if (noteFiles[note.FileName] != null) {
					duplicateNotes.Add(note);
				}
				else {
					noteFiles.Add(note.FileName, note);

					// if the note has already been trashed, don't bother
					if (note.Trash == false) {
						// if the file has been deleted, it needs to be trashed; 
						// if the file has changed recently, it may have a new subject, and need to be resorted
						path = note.FileName;
						noteFileInfo = new FileInfo(path);
						// Only .txt files are checked for changes or deletion; other note files
						// are left as they are.
						if (path.EndsWith(".txt"))
						{
							if (noteFileInfo.Exists) 
							{
								System.DateTime time = noteFileInfo.LastWriteTime;
								if (time.CompareTo(lastWriteTime) > 0) changedNotes.Add(note);

							}
							else deletedNotes.Add(note);
						}
					}
				}
		
			// remove duplicates, update (resort, if necessary, changed notes), and delete notes with no associated file
			foreach (Note note in duplicateNotes) notes.Remove(note);
			foreach (Note note in deletedNotes) note.Delete();
			//update notes
			foreach (Note note in changedNotes) 
			{
				note.UpdateSubjectFromFile();
				//The index can be null, when we build a new one in NoteLensForm
				if (notelens.Index == null)
				{
					//we are rebuilding breaking the indexOutOfDate()
					//logic so there's manual marking of notes
					IndexOutOfDate = true ;
					AddNoteForLaterIndex(note);
				}
				else
				{
					notelens.Index.UpdateIndex(note);
				}
			} //end foreach

			// add any new notes, checking to see that the file is new 
			string[] paths = Directory.GetFiles(storeFolder);
			// The notes' paths are the store folder, a backslash and the file name, so each file is
			// looked up in that form, whatever separator the directory listing used.
			foreach (string p in paths)
				if (noteFiles[storeFolder + "\\" + Path.GetFileName(p)] == null) notelens.AddNoteToImport(p);
		}

		/// <summary>
		/// Create a new note in the store, and update the TreeManager
		/// </summary>
		public Note CreateNote(string fileName, string[] categories, Note.Sources source, DateTime date, bool updateSubjectFromFilename, bool updateSortAndIndex) 
		{
			Note note = null;
			// Only for FileSystem imports: the file name, minus its extension, is added as the
			// first line unless the trimmed body already starts with it, so that the subject comes
			// from it. Read-only files are left unchanged.
			if (updateSubjectFromFilename && source == Note.Sources.FileSystem) 
			{
				FileInfo fi = new FileInfo(fileName);
				string body = null;
				using (StreamReader reader = new StreamReader(fileName)) 
				{
					body = reader.ReadToEnd();
				}
				if ((fi.Attributes & FileAttributes.ReadOnly) == 0) 
				{
					using (StreamWriter writer = new StreamWriter(fileName, false)) 
					{
						string subject = body.Trim();
						string name = fi.Name;
						int lastPeriod = name.LastIndexOf('.');
						if (lastPeriod != -1) name = name.Substring(0, lastPeriod);
						if (!subject.StartsWith(name)) {
							writer.WriteLine(name);
						}
						writer.Write(body);
					}
				}
			}
			
			// The subject starts empty and is filled from the file on the next line.
			note = new Note(notelens, nextID, "", categories, GetRelativePath(fileName), source, date);
			note.UpdateSubjectFromFile();
			notelens.TreeManager.AddCategories(categories);

			notes.Add(note);
			nextID++;
			// Batch callers pass false and are expected to sort and index afterwards.
			if (updateSortAndIndex) 
			{
				Sort();
				notelens.Index.AddToIndex(note);
			}
			return note;
		}

		/// <summary>
		/// Create a new note in the store
		/// </summary>
		public Note CreateNoteAndFile(string body, string[] categories, Note.Sources source, DateTime date) 
		{
			string name = null;
			string basename;
			if (source == Note.Sources.Contact) {
				basename = Constants.CONTACT_BASENAME;
			}
			else if (source == Note.Sources.Email) {
				basename = Constants.EMAIL_BASENAME;
			}
			else {
				basename = Constants.NOTE_BASENAME;
			}
			// The search for a free name starts at nextID and counts up past existing files. For
			// example, if note7.txt exists and nextID is 7, the new file is note8.txt. The file
			// number can therefore drift away from the note's ID.
			int nextNameLexicalID = nextID;
			do {
				name = storeFolder + @"\" + basename + nextNameLexicalID + ".txt";
				nextNameLexicalID++;
			} while (File.Exists(name));
			StreamWriter writer = new StreamWriter(name, false);
			try 
			{
				writer.Write(body);
			} 
			finally 
			{
				if (writer != null) writer.Dispose();
			}
			return CreateNote(name, categories, source, date, false, true);
		}


		/// <summary>
		/// Save the given note with the given body.
		/// </summary>
		public void SaveNote(Note note, string body) 
		{
			string path = note.FileName;
			try 
			{
				using (StreamWriter writer = new StreamWriter(path, false)) 
				{
					writer.Write(body);
				}
				// The index is updated only after the file is written; if the write fails the
				// index stays as it was and the user is warned.
				notelens.Index.UpdateIndex(note);
			} 
			catch (UnauthorizedAccessException) 
			{
				string message = "Unable to save note: " + path + "\n" +
					"Check permissions on this file.\n\n" +
					"Modifications may have been lost, so check carefully and copy text to another note if possible.";
				MessageBox.Show(notelens, message, "NoteLens Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			} 
			catch (Exception) 
			{
				string message = "Unable to save note: " + path + "\n" +
					"The file system may be full.\n\n" +
					"Modifications may have been lost, so check carefully and copy text to another note if possible.";
				MessageBox.Show(notelens, message, "NoteLens Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}


		/// <summary>
		/// Update the note in the index, and sort the store
		/// </summary>
		public void UpdateNote(Note note) 
		{
			notelens.Index.UpdateIndex(note);
			Sort();
		}


		/// <summary>
		/// Expunge all trashed notes.  You still have to write the notelens file to make sure it's removed.
		/// </summary>
		public void ExpungeTrashedNotes() 
		{
			ArrayList trashedNotes = new ArrayList();
			foreach (Note note in notes) 
			{
				if (note.Trash) trashedNotes.Add(note);
			}
			// Marks each trashed note; the store file still has to be written for this to persist.
			while (trashedNotes.Count > 0) 
			{
				Note note = (Note) trashedNotes[0];
				trashedNotes.RemoveAt(0);
				note.Expunged = true;
			}
		}


	}
}
