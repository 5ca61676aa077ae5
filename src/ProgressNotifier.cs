using System;
using System.Drawing;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Shows the progress of the Store's loading and storing over the main window. The Store sets
	/// it from its worker threads, so every member passes to the thread that made it.
	/// </summary>
	public class ProgressNotifier : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Label subLabel;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button cancel;
		private Form mainWindow;
		/// <summary>
		/// A worker may finish and call Hide before PlaceAndShow is reached; each such Hide lets
		/// the next PlaceAndShow return at once.
		/// </summary>
		private int pendingHides;
		private bool showing;

		public ProgressNotifier(Form mainWindow)
		{
			InitializeComponent();
			Util.SetFlatStyleSystem(this);
			this.mainWindow = mainWindow;
			// The handle is made on this thread, so that the workers' calls can be passed to it.
			CreateHandle();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.subLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(16, 12);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(288, 20);
			this.label.TabIndex = 0;
			// 
			// subLabel
			// 
			this.subLabel.Location = new System.Drawing.Point(16, 36);
			this.subLabel.Name = "subLabel";
			this.subLabel.Size = new System.Drawing.Size(288, 20);
			this.subLabel.TabIndex = 1;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(16, 60);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(288, 20);
			this.progressBar.TabIndex = 2;
			// 
			// cancel
			// 
			this.cancel.Location = new System.Drawing.Point(232, 92);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(72, 24);
			this.cancel.TabIndex = 3;
			this.cancel.Text = "Cancel";
			// 
			// ProgressNotifier
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(320, 128);
			this.ControlBox = false;
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.subLabel);
			this.Controls.Add(this.label);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ProgressNotifier";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "NoteLens";
			this.ResumeLayout(false);
		}
		#endregion

		private void OnOwnThread(MethodInvoker method)
		{
			if (InvokeRequired)
				Invoke(method);
			else
				method();
		}

		public bool CancelButtonEnabled
		{
			set { OnOwnThread(delegate { cancel.Enabled = value; }); }
		}

		public int Value
		{
			set { OnOwnThread(delegate { progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value)); }); }
		}

		public int Minimum
		{
			set { OnOwnThread(delegate { progressBar.Minimum = value; }); }
		}

		public int Maximum
		{
			set { OnOwnThread(delegate { progressBar.Maximum = value; }); }
		}

		public string Label
		{
			set { OnOwnThread(delegate { label.Text = value; }); }
		}

		public string SubLabel
		{
			set { OnOwnThread(delegate { subLabel.Text = value; }); }
		}

		/// <summary>
		/// Shows the notifier modally over the main window; it returns when the worker calls Hide.
		/// </summary>
		public void PlaceAndShow()
		{
			lock (this)
			{
				if (pendingHides > 0)
				{
					pendingHides--;
					return;
				}
				showing = true;
			}
			Location = new Point(mainWindow.Left + (mainWindow.Width - Width) / 2,
				mainWindow.Top + (mainWindow.Height - Height) / 2);
			ShowDialog(mainWindow);
			// Mono lets the handle go when the dialog ends; the next worker needs it.
			if (!IsHandleCreated)
				CreateHandle();
		}

		public new void Hide()
		{
			lock (this)
			{
				if (!showing)
				{
					pendingHides++;
					return;
				}
				showing = false;
			}
			OnOwnThread(delegate { DialogResult = DialogResult.OK; });
		}
	}
}
