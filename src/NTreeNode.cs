/*
 * A tree node carrying its TreeManager and type, whose ToString turns the full tree path into a
 * label relative to its section root.
 */
using System;
using System.Windows.Forms;

namespace NoteLens
{
	public class NTreeNode : TreeNode
	{
		private TreeManager treeMgr;
		private TreeManager.Type type;
		public NTreeNode(TreeManager treeMgr, TreeManager.Type type, string text) : base(text)
		{
			this.treeMgr = treeMgr;
			this.type = type;
		}

		public TreeManager.Type Type {
			get {return type;}
		}

		public override string ToString() {
			if (this.Parent == null) {
				return this.Text;
			} else {
				// Strips the root name plus one separator, so for categories
				// TREE_CATEGORY\Work\Home becomes Work.Home; filesystem paths keep backslashes.
				string txt = this.FullPath;
				switch (Type) {
					case TreeManager.Type.Category:
						txt = txt.Replace('\\', '.');
						if (txt.StartsWith(TreeManager.TREE_CATEGORY)) {
							txt = txt.Substring(TreeManager.TREE_CATEGORY.Length + 1);
						}
						break;
					case TreeManager.Type.Filesystem:
						if (txt.StartsWith(TreeManager.TREE_FILESYSTEM)) {
							txt = txt.Substring(TreeManager.TREE_FILESYSTEM.Length + 1);
						}
						break;
				}
				return txt;
			}
		}
	}
}
