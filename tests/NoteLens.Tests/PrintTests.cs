/*
 * Opens the print dialog for a note with text and for an empty one, renders its preview panel to a
 * bitmap, and checks that ink appears inside a 30-pixel margin only when there is text and never
 * in the top 29 rows.
 */
using System.Drawing;
using NoteLens;
using Xunit;

namespace NoteLens.Tests
{
	public class PrintTests
	{
		/// <summary>
		/// Counts pixels darker than half brightness; the area's right and bottom edges are
		/// exclusive.
		/// </summary>
		private static int InkIn(Bitmap page, Rectangle area)
		{
			int ink = 0;
			for (int x = area.Left; x < area.Right; x++)
				for (int y = area.Top; y < area.Bottom; y++)
					if (page.GetPixel(x, y).GetBrightness() < 0.5)
						ink++;
			return ink;
		}

		[Fact]
		public void PrintPreviewsTheSelectedNotesTextWithinTheMargins()
		{
			Harness.Run(delegate
			{
				NoteLensForm notelens = Harness.StartNew("note1.txt", "Agenda\nfirst point\nsecond point", "note2.txt", "");
				foreach (string subject in new[] {"Agenda", ""})
				{
					notelens.NoteList.SelectedNote = Harness.NoteOf(notelens, subject);
					Bitmap page = null;
					Harness.WhenOpen<PrintNoteDialog>(dialog =>
					{
						PrintTestPanel preview = Harness.Find<PrintTestPanel>(dialog, "preview");
						page = new Bitmap(preview.Width, preview.Height);
						preview.DrawToBitmap(page, preview.ClientRectangle);
						dialog.Close();
					});
					Harness.Click(notelens, "File", "Print...");
					Rectangle margins = new Rectangle(0, 0, page.Width, page.Height);
					margins.Inflate(-30, -30);
					// Sign maps any ink to 1 and none to 0, so the Agenda page must have some and
					// the empty note none.
					Assert.Equal(subject == "" ? 0 : 1, System.Math.Sign(InkIn(page, margins)));
					Assert.Equal(0, InkIn(page, new Rectangle(0, 0, page.Width, 29)));
				}
				notelens.Close();
			});
		}
	}
}
