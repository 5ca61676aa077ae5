using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Represents a note in NoteLens.
	/// </summary>
	public class Note : IComparable
	{
		public enum Sources {Note, Contact, FileSystem, Email, Help};
		
		private NoteLensForm notelens;
		private int id;
		private string subject;
		private string[] categories;
		private string fileName;
		private DateTime date;
		private bool changed;
		private Sources source;
		
		public const String READONLY_DETAILS_SEPARATOR_NOLINEBREAK = "------- These details are read-only -------";
		public const String READONLY_DETAILS_SEPARATOR = READONLY_DETAILS_SEPARATOR_NOLINEBREAK + "\n";
		private static Hashtable idTable = new Hashtable();
		private string sourceFileName;
		private bool synced;
		private bool favorite;
		private bool trash;
		private bool expunged;
		/// <summary>
		/// Static and shared by every note; only the Trash setter and Delete change it.
		/// </summary>
		private static int numTrash = 0;
		
		public static Note GetNote(int id)
		{
			return (Note)idTable[id];
		}

		public static int NumTrash
		{
			get{ return numTrash; }
		}

		public Note(NoteLensForm notelens, int id, string subject, string[] categories, string fileName, Sources source, DateTime date)
		{
			this.notelens = notelens;
			this.id = id;
			this.source = source;
			// remove any beginning or trailing line breaks
			if (subject == null)
				subject = "";
			this.subject = subject.Trim("\r\n".ToCharArray());
			this.FileName = fileName;
			this.Categories = categories;
			this.date = date;
			// Hashtable.Add throws on a duplicate key, so each id may belong to only one live note
			// until Delete removes it.
			idTable.Add(id, this);
		}

		public string SourceFileName
		{
			get{ return sourceFileName; }
			set{ sourceFileName = value; }
		}

		public Sources Source
		{
			get{ return source; }
			set
			{
				source = value;
				date = DateTime.Now;
			}
		}

		public bool Favorite
		{
			get{ return favorite; }
			set
			{ 
				// Re-sorting only on a real change avoids needless sorts, because favourites sort
				// ahead of other notes.
				if (favorite != value)
				{
					favorite = value;
					if (notelens.Store != null)
						notelens.Store.Sort();
				}
			}
		}

		public bool Trash
		{
			get{ return trash; }
			set
			{ 
				// Counting only real transitions stops repeated sets of the same value from
				// drifting numTrash.
				if (trash != value)
				{
					trash = value;
					if (trash)
						numTrash++;
					else
						numTrash--;
				}
			}
		}

		public bool Expunged
		{
			get{ return expunged; }
			set
			{ 
				if (!value)
					throw new Exception("Can't un-expunge a note");
				// File-system notes and notes that were never synced are deleted outright; synced
				// notes are only marked trashed and expunged, so the record survives until a later
				// sync.
				if (source == Sources.FileSystem || !synced)
					Delete();
				else 
					if (!expunged)
					{
						Trash = true;
						expunged = true;
					} 
			}
		}

		public void SetExpungedBit()
		{
			Trash = true;
			expunged = true;
		}

		public void Delete()
		{
			// Keeps the static trash counter consistent, because a deleted note no longer passes
			// through the Trash setter.
			if (Trash)
				numTrash--;
			// remove it from the hash table
			idTable.Remove(id);
			// if there are other notes with the same category, leave it 
			// there.  Otherwise, remove it from the tree view.
			notelens.TreeManager.DeleteCategoryIfUnused(this);
			// if the index is not open, the removal is deferred.
			string f = FileName;
			// While the index is closed, removal is queued on the store and the index is marked
			// stale.
			if (notelens.Index == null)
			{
				notelens.Store.IndexOutOfDate = true;
				notelens.Store.AddNoteForLaterIndexRemoval(this);
			}
			else
				notelens.Index.RemoveFromIndex(this);
			// The path is captured before the note leaves the store, and a missing file is
			// tolerated.
			if (File.Exists(f))
				File.Delete(f);
			// remove it from our notes list
			notelens.Store.Notes.Remove(this);
		}

		public void Exclude()
		{
			if (source == Sources.FileSystem)
				notelens.Store.Notes.Remove(this);
		}

		public bool Synced
		{
			set{ synced = value; }
			get{ return synced; }
		}

		public void UpdateSubjectFromFile()
		{
			// see if the note's subject ever differed.
			string prevSubject = subject;
			if (File.Exists(FileName))
			{
				// The subject becomes the first non-blank trimmed line; a file that is all blank,
				// or that begins with the read-only separator, gives an empty subject.
				using (StreamReader sr = new StreamReader(FileName))
				{
					// set the subject of the note - the first line that
					// has text in it
					while ((subject = sr.ReadLine()) != null)
					{
						subject = subject.Trim();
						if (!subject.Equals(""))
							break;
					}
					if (subject == null || subject.StartsWith(Note.READONLY_DETAILS_SEPARATOR_NOLINEBREAK))
						subject = "";
				}
				if (!prevSubject.Equals(subject) && notelens.Store != null)
					notelens.Store.Sort();
			}
		}

		public int ID
		{
			get{ return id; }
		}

		public string Subject
		{
			get{ return subject; }
		}

		public string FileName
		{
			// Stored relative to the store folder and made absolute on every read, so notes follow
			// the store if it moves.
			get{ return Store.GetAbsolutePath(fileName); }
			set
			{ 
				// convert to be relative to the Store folder.
				fileName = Store.GetRelativePath(value);
			}
		}
		
		public string[] Categories
		{
			get{ return categories; }
			set{ categories = value; }
		}

		public DateTime Date
		{
			get{ return date; }
		}
		
		/// <summary>
		/// retrieves, and sets the body of this note in the filesystem.
		/// </summary>
		public String Body
		{
			get
			{
				// first check to see if the latest edit date is more
				// up to date than this.Date - if so, update the subject
				// and the search index
				if (source == Sources.FileSystem &&
					File.GetLastWriteTime(FileName).CompareTo(date) > 0)
				{
					date = File.GetLastWriteTime(FileName);
					UpdateSubjectFromFile();
					// While the index is closed, the update is queued on the store, as ScanNotes does.
					if (notelens.Index == null)
					{
						notelens.Store.IndexOutOfDate = true;
						notelens.Store.AddNoteForLaterIndex(this);
					}
					else
						notelens.Index.UpdateIndex(this);
				}
				string body = null;
				try
				{
					using (StreamReader sr = new StreamReader(FileName))
					{
						body = sr.ReadToEnd();
					}
					body = body.Replace("\r", "");
				}
				catch (Exception){ body = null; }
				return body;
			}
			set
			{
				string newBody = value;
				// Line endings are normalised to "\n" for parsing the subject and turned back into
				// "\r\n" before saving.
				newBody = newBody.Replace("\r", "");
				string sj = newBody.Trim();
				// set the subject to the first line.
				int idx = sj.IndexOf('\n');
				// idx is never 0 here because sj is trimmed, so the subject is the first line, or
				// the whole text when there is only one line.
				if (idx > 0)
					subject = sj.Substring(0, idx);
				else
					subject = sj;
				// blank out the subject if it matches the read-only separator.
				if (subject.StartsWith(Note.READONLY_DETAILS_SEPARATOR_NOLINEBREAK))
						subject = "";
				newBody = newBody.Replace("\n", "\r\n");
				notelens.Store.SaveNote(this, newBody);
				date = DateTime.Now;
				notelens.Store.Sort();
			}
		}

		/// <summary>
		/// indicates whether the sequence of details has been changed since
		/// the note has been loaded.
		/// </summary>
		public bool Changed
		{
			get{ return changed; }
			set{ changed = value; }
		}

		public void AddCategory(string category)
		{
			int catIdx = GetCategoryIndex(category);
			// if the note does not hold it yet; holding a sub-category of it does not count...
			if (catIdx == -1 || !categories[catIdx].ToLower().Equals(category.ToLower()))
			{
				int size = 1;
				if (categories != null)
					size = categories.Length+1;
				string[] newCats = new string[size];
				if (size > 1)
					Array.Copy(categories, newCats, size-1);
				newCats[size-1] = category;
				Categories = newCats;
				if (notelens.Store != null)
					notelens.Store.UpdateNote(this);
			}
		}

		public int GetCategoryIndex(string category)
		{
			int catIdx = -1;
			int idx = 0;
			// if the category already exists on the note...
			if (categories != null)
			{
				category = category.ToLower();
				foreach (string cat in categories)
				{
					// Ignoring case, the category matches itself and its sub-categories: looking up
					// "work" matches "work" and "work.projects", but not "workshop". The category
					// itself comes first, so a note in "work.projects" and "work" gives "work".
					if (cat.ToLower().Equals(category))
						return idx;
					if (catIdx == -1 && cat.ToLower().StartsWith(category + "."))
						catIdx = idx;
					idx++;
				}
			}
			return catIdx;
		}

		public void DeleteCategory(string category)
		{
			int catIdx = GetCategoryIndex(category);
			if (catIdx != -1)
			{
				string[] newCats = null;
				// Removing the last category leaves categories null, not an empty array.
				if (categories.Length > 1)
				{
					int destIdx = 0;
					newCats = new string[categories.Length-1];
					for (int i=0; i<categories.Length; i++)
					{
						if (i != catIdx)
						{
							newCats[destIdx] = categories[i];
							destIdx++;
						}
					}
				}
				Categories = newCats;
				if (notelens.Store != null)
					notelens.Store.UpdateNote(this);
			}		
		}

		
		/// <summary>
		/// Convert a note to a storable note by moving it and changing its
		/// file name if necessary.
		/// </summary>
		public void MoveToNote()
		{
			try
			{
				if (source == Sources.FileSystem)
				{
					string fName = (new FileInfo(FileName)).Name;
					string storeFolder = notelens.Store.StoreFolder;
					// The source is switched after the move, so a failed move leaves the note as
					// it was.
					string destFile = storeFolder + "\\" + fName;
					File.Move(FileName, destFile);
					this.source = Sources.Note;
					FileName = destFile;
				}
				else if (source == Sources.Contact)
					this.source = Sources.Note;
			}
			catch (Exception e)
			{
				MessageBox.Show(notelens, "Unable to move note: " + FileName + "\n" + e.Message,
					"NoteLens Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Converts this note to a notepad file, moving it to the indicated
		/// directory.
		/// </summary>
		public void MoveToFilesystem(string dirName)
		{
			// translate the 'My Computer' directory if it is passed in.
			if (dirName.Equals(TreeManager.TREE_FILESYSTEM))
				dirName = "c:";
			if (source == Sources.Note || source == Sources.FileSystem)
			{
				string fname;
				// if we're converting from a note, create a file name.
				if (source == Sources.Note)
				{
					StringBuilder fileNameSb = new StringBuilder();
					// Only letters and whitespace are kept, so "Q3: plan!" becomes "Q plan.txt"; a
					// subject with no letters gives ".txt".
					for (int i=0; i<subject.Length; i++)
					{
						char c = subject[i];
						if (Char.IsLetter(c))
							fileNameSb.Append(c);
						else if (Char.IsWhiteSpace(c))
							fileNameSb.Append(" ");
					}
					fileNameSb.Append(".txt");
					fname = fileNameSb.ToString();
				}
				else // strip it from the file name
					fname = (new FileInfo(FileName)).Name;
				string destFileName = dirName + @"\" + fname;
				// while there is a filename of the current same, append
				// '-n' where n is incrementing count until there is a
				// destination filename that does not exist.
				int incrementCount = 1;
				while (File.Exists(destFileName))
				{
					// Suffixes go before the last dot: "a.txt" becomes "a-1.txt", then "a-2.txt";
					// a name with no dot takes the suffix at its end.
					int idx = fname.LastIndexOf(".");
					if (idx < 0)
						idx = fname.Length;
					destFileName = dirName + @"\" + fname.Substring(0, idx)  
						+ "-" + incrementCount + fname.Substring(idx);
					incrementCount++;
				}
				File.Move(FileName, destFileName);
				// Switched after the move, so a failed move leaves a stored note as it was.
				source = Sources.FileSystem;
				FileName = destFileName;
			}
		}

		public override string ToString()
		{
			return subject;
		}

		public int CompareTo(Object obj)
		{
			if (obj is Note)
			{
				int compare = 0;
				Note n = (Note)obj;
				// Favourites always sort ahead of non-favourites, and this grouping is applied
				// before SortOrder, so a descending sort still lists favourites first.
				if (Favorite && !n.Favorite)
					compare = -1;
				else if (!Favorite && n.Favorite)
					compare = 1;
				else
				{
					if (notelens.SortField == NoteLensForm.SortFields.Date)
						compare = DateTime.Compare(Date, n.Date);
					else if (notelens.SortField == NoteLensForm.SortFields.Subject)
						compare = String.Compare(subject, n.Subject);
					// Only the date or subject result is negated; if SortField is neither, compare
					// stays 0 and every non-favourite pair ties.
					if (notelens.SortOrder == SortOrder.Descending)
						compare *= -1;
				}
				return compare;
			}
			throw new ArgumentException("Object is not a Note: " + obj);
		}
	}
}
