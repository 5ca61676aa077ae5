using System;
using System.Collections;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// The list of the notes in the current view, with their subject and date.
	/// </summary>
	public class NoteList : System.Windows.Forms.ListView
	{
		private NoteLensForm.SortFields sortColumn = Constants.DEFAULT_SORT_FIELD;

		public NoteList()
		{
			this.View = System.Windows.Forms.View.Details;
			this.FullRowSelect = true;
			this.MultiSelect = false;
			this.HideSelection = false;
			this.Columns.Add("Subject", 260, HorizontalAlignment.Left);
			this.Columns.Add("Date", 130, HorizontalAlignment.Left);
		}

		/// <summary>
		/// The column that the notes are sorted by.
		/// </summary>
		public NoteLensForm.SortFields SortColumn
		{
			get { return sortColumn; }
			set { sortColumn = value; }
		}

		/// <summary>
		/// The note of the selected row, or null. Setting a note that is not listed clears the
		/// selection.
		/// </summary>
		public Note SelectedNote
		{
			get
			{
				if (SelectedItems.Count == 0)
					return null;
				return (Note) SelectedItems[0].Tag;
			}
			set
			{
				foreach (ListViewItem item in Items)
				{
					item.Selected = (item.Tag == value);
					if (item.Selected)
					{
						item.Focused = true;
						item.EnsureVisible();
					}
				}
			}
		}

		/// <summary>
		/// Lists the notes in the order given.
		/// </summary>
		public void ShowNotes(ArrayList notes)
		{
			BeginUpdate();
			Items.Clear();
			foreach (Note note in notes)
			{
				ListViewItem item = new ListViewItem(new string[] {note.Subject, note.Date.ToString("g")});
				item.Tag = note;
				Items.Add(item);
			}
			EndUpdate();
		}
	}
}
