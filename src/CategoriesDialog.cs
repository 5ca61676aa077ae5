/*
 * Lets the user set one note's categories: TreeManager fills a check-box tree for the note, and Ok
 * writes the check marks back into it. ok_Click walks the whole tree twice through the recursive
 * SetCategories, taking out unchecked categories first, then adding checked ones.
 */
using System;
using System.Windows.Forms;

namespace NoteLens
{
	/// <summary>
	/// Sets the categories of a note with a check-box tree of all the categories.
	/// </summary>
	public class CategoriesDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView tree;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Note note;

		public CategoriesDialog(NoteLensForm notelens, Note note)
		{
			InitializeComponent();
			Util.SetFlatStyleSystem(this);
			this.note = note;

			TreeManager treeManager = new TreeManager(notelens, tree, false);
			treeManager.UpdateTree(tree.Nodes, note);
			tree.ExpandAll();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tree = new System.Windows.Forms.TreeView();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tree
			// 
			this.tree.CheckBoxes = true;
			this.tree.Location = new System.Drawing.Point(16, 16);
			this.tree.Name = "tree";
			this.tree.Size = new System.Drawing.Size(248, 240);
			this.tree.TabIndex = 0;
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(112, 268);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(72, 24);
			this.ok.TabIndex = 1;
			this.ok.Text = "Ok";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(192, 268);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(72, 24);
			this.cancel.TabIndex = 2;
			this.cancel.Text = "Cancel";
			// 
			// CategoriesDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(280, 306);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.tree);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CategoriesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Categories";
			this.ResumeLayout(false);
		}
		#endregion

		private void ok_Click(object sender, System.EventArgs e)
		{
			// The unchecked ones go first: a sub-category that stays checked is added back after
			// its unchecked parent took it out.
			SetCategories(tree.Nodes, false);
			// The button's DialogResult of OK closes the dialog once this handler returns.
			SetCategories(tree.Nodes, true);
		}

		private void SetCategories(TreeNodeCollection nodes, bool add)
		{
			foreach (NTreeNode node in nodes)
			{
				string category = node.ToString();
				if (add && node.Checked)
				{
					note.AddCategory(category);
				}
				else if (!add && !node.Checked)
				{
					// Deletes every copy, so a category held twice is gone after one pass.
					while (note.GetCategoryIndex(category) != -1)
						note.DeleteCategory(category);
				}
				// Recurses whether or not this node is checked, so sub-categories at any depth are
				// handled.
				SetCategories(node.Nodes, add);
			}
		}
	}
}
