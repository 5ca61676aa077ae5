/*
 * Shows the main window's feedback settings and writes them back only when Ok is clicked. The
 * constructor copies LogUsage and ShowUsageDialogOnSend into the two radio buttons and the check
 * box. It also loads a read-only description from a file in the program's own folder. Cancel, or
 * closing the dialog, leaves the main window's settings as they were.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Lets the user take part in the feedback program or not, and choose to be asked before the
	/// logs are sent.
	/// </summary>
	public class FeedbackOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox description;
		private System.Windows.Forms.RadioButton participate;
		private System.Windows.Forms.RadioButton decline;
		private System.Windows.Forms.CheckBox ask;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private NoteLensForm notelens;

		public FeedbackOptions(NoteLensForm notelens)
		{
			// The controls used below are created here, so this must run first.
			InitializeComponent();
			Util.SetFlatStyleSystem(this);
			this.notelens = notelens;

			participate.Checked = notelens.LogUsage;
			decline.Checked = !notelens.LogUsage;
			ask.Checked = notelens.ShowUsageDialogOnSend;
			// The description ships beside the program.
			string folder = Path.GetDirectoryName(typeof(FeedbackOptions).Assembly.Location);
			// If the description file is missing or unreadable, the error goes to the main
			// window's Log and the dialog still opens with an empty description.
			try
			{
				description.LoadFile(folder + "\\" + Constants.FEEDBACK_OPTIONS_FILE_NAME);
			}
			catch (Exception e)
			{
				notelens.Log.LogError(e);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.description = new System.Windows.Forms.RichTextBox();
			this.participate = new System.Windows.Forms.RadioButton();
			this.decline = new System.Windows.Forms.RadioButton();
			this.ask = new System.Windows.Forms.CheckBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// description
			// 
			this.description.Location = new System.Drawing.Point(16, 16);
			this.description.Name = "description";
			this.description.ReadOnly = true;
			this.description.Size = new System.Drawing.Size(400, 200);
			this.description.TabIndex = 0;
			this.description.Text = "";
			// 
			// participate
			// 
			this.participate.Location = new System.Drawing.Point(16, 228);
			this.participate.Name = "participate";
			this.participate.Size = new System.Drawing.Size(400, 20);
			this.participate.TabIndex = 1;
			this.participate.Text = "Yes, I want to take part in the feedback program";
			// 
			// decline
			// 
			this.decline.Location = new System.Drawing.Point(16, 252);
			this.decline.Name = "decline";
			this.decline.Size = new System.Drawing.Size(400, 20);
			this.decline.TabIndex = 2;
			this.decline.Text = "No, I do not want to take part";
			// 
			// ask
			// 
			this.ask.Location = new System.Drawing.Point(16, 284);
			this.ask.Name = "ask";
			this.ask.Size = new System.Drawing.Size(400, 20);
			this.ask.TabIndex = 3;
			this.ask.Text = "Show these options before the logs are sent";
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(264, 320);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(72, 24);
			this.ok.TabIndex = 4;
			this.ok.Text = "Ok";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(344, 320);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(72, 24);
			this.cancel.TabIndex = 5;
			this.cancel.Text = "Cancel";
			// 
			// FeedbackOptions
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(432, 360);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.ask);
			this.Controls.Add(this.decline);
			this.Controls.Add(this.participate);
			this.Controls.Add(this.description);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FeedbackOptions";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "NoteLens Feedback Options";
			this.ResumeLayout(false);
		}
		#endregion

		private void ok_Click(object sender, System.EventArgs e)
		{
			// This passes through the LogUsage setter, which logs a stop or a start only when the
			// value really changes.
			notelens.LogUsage = participate.Checked;
			notelens.ShowUsageDialogOnSend = ask.Checked;
		}
	}
}
