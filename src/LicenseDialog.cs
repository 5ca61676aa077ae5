/*
 * Shows a license prompt that lets the user continue a trial, enter a keycode or cancel. Ok, and
 * Enter in the input box, call Close. Close raises Closing, whose handler runs ProcessOK and
 * cancels the close unless it returns true. A rejected keycode is stored in badCode and shown when
 * UpdateMessage rebuilds the message text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Summary description for LicenseDialog.
	/// </summary>
	public class LicenseDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.TextBox input;
		private System.Windows.Forms.Label message;
		private License license;
		/// <summary>
		/// Chooses the message text and whether an empty keycode may close the dialog.
		/// </summary>
		private bool expired;
		/// <summary>
		/// Last rejected keycode, or null when there is none.
		/// </summary>
		private string badCode;
		private System.Windows.Forms.MainMenu mainMenu1;

	
		/// <summary>
		/// Instantiate License Dialog
		/// </summary>
		public LicenseDialog(License license, bool expired)
		{
			InitializeComponent();
			Util.SetFlatStyleSystem(this);
			this.Closing += new CancelEventHandler(LicenseDialog_Closing);
			input.KeyDown += new KeyEventHandler(LicenseDialog_KeyDown);

			this.license = license;
			this.expired = expired;
			this.badCode = null;

			input.Focus();
			// Runs after license and expired are set, because it reads both.
			UpdateMessage();
		}

		private void UpdateMessage() {
			string m = "Thank you for using NoteLens.\n";
			if (expired) {
				if (badCode != null) {
					m += "But, the keycode '" + badCode + "' is invalid.\n";
				}
				m += "Your trial license has expired.\n";
				m += "Please enter your keycode, or\n";
			}
			else {
				if (badCode != null) {
					m += "But, the keycode '" + badCode + "' is invalid.\n";
				}
				// For example, 5 days left gives "5 days remain", and any count of 1 or less gives
				// "1 day remains".
				if (license.TrialDaysLeft > 1) m += license.TrialDaysLeft + " days remain ";
				else m += "1 day remains ";
				m += "in your free trial period.\n";

				m += "\n";
				m += "Press Ok to continue your trial,\n";
				m += "enter your keycode, or\n";
			}
			m += "visit ";
			m += Constants.NOTELENS_URL;
			m += " to purchase.";
			message.Text = m;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LicenseDialog));
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.message = new System.Windows.Forms.Label();
			this.input = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// ok
			// 
			this.ok.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ok.Location = new System.Drawing.Point(88, 200);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(72, 24);
			this.ok.TabIndex = 3;
			this.ok.Text = "Ok";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cancel.Location = new System.Drawing.Point(184, 200);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(72, 24);
			this.cancel.TabIndex = 2;
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// message
			// 
			this.message.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.message.Location = new System.Drawing.Point(16, 16);
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(320, 136);
			this.message.TabIndex = 1;
			// 
			// input
			// 
			this.input.Location = new System.Drawing.Point(64, 160);
			this.input.Name = "input";
			this.input.Size = new System.Drawing.Size(208, 20);
			this.input.TabIndex = 0;
			this.input.Text = "";
			// 
			// LicenseDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(344, 238);
			this.Controls.Add(this.input);
			this.Controls.Add(this.message);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "LicenseDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "NoteLens License Info";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Uses Hide, which does not raise Closing, so no keycode check runs.
		/// </summary>
		private void cancel_Click(object sender, System.EventArgs e) {
			license.Canceled = true;
			this.Hide();
		}

		private void ok_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Returns true when the dialog may close, either on a registered code or on empty input
		/// during an unexpired trial.
		/// </summary>
		private bool ProcessOK() 
		{
			bool result = false;
			string code = input.Text;
			if (code.Equals("")) {
				// An expired trial cannot be continued, so empty input clears the error and keeps
				// the dialog open.
				if (expired) {
					badCode = null;
					UpdateMessage();
				}
				else {
					result = true;
				}
			}
			else if (license.CheckKeycode(code)) {
				license.Register(code);
				string m = "Thank you.\n";
				m += "You have successfully registered NoteLens.\n";
				MessageBox.Show(m, "NoteLens License Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
				result = true;
			}
			else {
				badCode = code;
				UpdateMessage();
			}
			return result;
		}

		private void LicenseDialog_KeyDown(object sender, KeyEventArgs e) {
			// Makes Enter follow the same path as the Ok button.
			if (e.KeyCode == Keys.Return) {
				ok_Click(this, e);
			}
		}

		private void LicenseDialog_Closing(object sender, CancelEventArgs e) {
			bool ok = ProcessOK();
			if (!ok) e.Cancel = true;
		}
	}
}
