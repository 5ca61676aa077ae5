/*
 * Screen preview control. It paints its client area white and then calls the supplied print-page
 * handler with its own Graphics, so the same drawing code renders on screen as on paper.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// The control that does the printing preview
	/// </summary>
	public class PrintTestPanel : System.Windows.Forms.Control
	{
		#region Private Declarations
		private PrintPageEventHandler printPageEventHandler;

		#endregion
		
		#region Constructor
		public PrintTestPanel(PrintPageEventHandler printPageEventHandler)
		{
			this.printPageEventHandler = printPageEventHandler;
		}
		#endregion

		#region Overriden Methods

		/// <summary> 
		/// Paint the page
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics g = e.Graphics;

			SolidBrush whiteBrush = new SolidBrush(Color.White);
			g.FillRectangle (whiteBrush, this.ClientRectangle);
			whiteBrush.Dispose();

			Rectangle rectangle = this.ClientRectangle;
			// The 30-pixel inset on each side acts as the page margins. Handlers get the inset
			// rectangle as the margin bounds and the full client area as the page bounds, with
			// default page settings.
			rectangle.Inflate(-30, -30);
			
			PageSettings pageSettings = new PageSettings();
			PrintPageEventArgs args = new PrintPageEventArgs (e.Graphics, rectangle, this.ClientRectangle, pageSettings);
			printPageEventHandler(this, args);
		}
		#endregion
	}
}
