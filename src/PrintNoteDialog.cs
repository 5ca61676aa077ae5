/*
 * Builds a dialog whose docked preview panel and Print button both draw pages through the one
 * PrintPageEventHandler given to the constructor, so what the preview shows and what the printer
 * gets come from the same drawing code.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Shows a note's printed page in a PrintTestPanel and prints it with the same handler.
	/// </summary>
	public class PrintNoteDialog : System.Windows.Forms.Form
	{
		private PrintTestPanel preview;
		private System.Windows.Forms.Button print;
		private PrintPageEventHandler printPageEventHandler;

		public PrintNoteDialog(PrintPageEventHandler printPageEventHandler)
		{
			// The handler must be stored before InitializeComponent, which passes this field to
			// the PrintTestPanel; stored afterwards, the panel would get null.
			this.printPageEventHandler = printPageEventHandler;
			InitializeComponent();
			Util.SetFlatStyleSystem(this);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.preview = new PrintTestPanel(this.printPageEventHandler);
			this.print = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// preview
			// 
			this.preview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.preview.Name = "preview";
			this.preview.TabIndex = 1;
			// 
			// print
			// 
			this.print.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.print.Name = "print";
			this.print.Size = new System.Drawing.Size(72, 28);
			this.print.TabIndex = 0;
			this.print.Text = "&Print...";
			this.print.Click += new System.EventHandler(this.print_Click);
			// 
			// PrintNoteDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(425, 578);
			this.Controls.Add(this.preview);
			this.Controls.Add(this.print);
			this.Name = "PrintNoteDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "NoteLens Print";
			this.ResumeLayout(false);
		}
		#endregion

		private void print_Click(object sender, System.EventArgs e)
		{
			PrintDocument document = new PrintDocument();
			document.PrintPage += printPageEventHandler;
			PrintDialog dialog = new PrintDialog();
			dialog.Document = document;
			try
			{
				// Printing happens only when the user accepts the print dialog; any exception from
				// showing it or printing is shown in an error box instead of escaping the click
				// handler.
				if (dialog.ShowDialog(this) == DialogResult.OK)
					document.Print();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Unable to print: " + ex.Message, "NoteLens Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
