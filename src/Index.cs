using System;
using System.Collections;
using System.Text;

namespace NoteLens
{
	/// <summary>
	/// The full-text index: finds notes by the words of their text. It lives in memory and is
	/// rebuilt at each start.
	/// </summary>
	public class Index
	{
		/// <summary>
		/// Each word maps to the set of notes that hold it.
		/// </summary>
		private Hashtable notesByWord = new Hashtable();
		/// <summary>
		/// Each indexed note maps to its words, so that it can be taken out again.
		/// </summary>
		private Hashtable wordsByNote = new Hashtable();

		public void AddToIndex(Note note)
		{
			string body = note.Body;
			if (body == null)
				return;
			string[] words = Words(body);
			wordsByNote[note] = words;
			foreach (string word in words)
			{
				Hashtable notes = (Hashtable) notesByWord[word];
				if (notes == null)
				{
					notes = new Hashtable();
					notesByWord[word] = notes;
				}
				notes[note] = note;
			}
		}

		public void UpdateIndex(Note note)
		{
			RemoveFromIndex(note);
			AddToIndex(note);
		}

		public void RemoveFromIndex(Note note)
		{
			string[] words = (string[]) wordsByNote[note];
			if (words == null)
				return;
			foreach (string word in words)
			{
				Hashtable notes = (Hashtable) notesByWord[word];
				notes.Remove(note);
				if (notes.Count == 0)
					notesByWord.Remove(word);
			}
			wordsByNote.Remove(note);
		}

		/// <summary>
		/// Returns the set of notes whose text holds every one of the words.
		/// </summary>
		public Hashtable Search(string[] words)
		{
			Hashtable found = new Hashtable();
			if (words.Length == 0 || notesByWord[words[0]] == null)
				return found;
			foreach (Note note in ((Hashtable) notesByWord[words[0]]).Keys)
			{
				bool holdsAll = true;
				for (int i=1; i<words.Length && holdsAll; i++)
				{
					Hashtable notes = (Hashtable) notesByWord[words[i]];
					holdsAll = notes != null && notes.Contains(note);
				}
				if (holdsAll)
					found[note] = note;
			}
			return found;
		}

		/// <summary>
		/// Splits text into its distinct words: runs of letters and digits, in lower case.
		/// </summary>
		public static string[] Words(string text)
		{
			Hashtable words = new Hashtable();
			StringBuilder word = new StringBuilder();
			foreach (char c in text + " ")
			{
				if (Char.IsLetterOrDigit(c))
				{
					word.Append(Char.ToLower(c));
				}
				else if (word.Length > 0)
				{
					words[word.ToString()] = true;
					word.Length = 0;
				}
			}
			string[] result = new string[words.Count];
			words.Keys.CopyTo(result, 0);
			return result;
		}
	}
}
