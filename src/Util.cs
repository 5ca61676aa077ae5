/*
 * Imports user32 window functions and gives buttons, group boxes and labels throughout a control
 * tree the system-drawn flat style.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NoteLens
{
	public class Util
	{
		public Util()
		{
		}

		[DllImport("user32.dll")]
		public static extern int FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(int hwnd);
		[DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(int hwnd, int nCmdShow);
		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam); 

		public static int SW_SHOWNORMAL = 1;

		public static void SetFlatStyleSystem(Control parent) {
			foreach (Control child in parent.Controls) {
				// ButtonBase covers buttons, check boxes and radio buttons alike.
				if (child is ButtonBase) {
					((ButtonBase) child).FlatStyle = FlatStyle.System;
				} else if (child is GroupBox) {
					((GroupBox) child).FlatStyle = FlatStyle.System;
				} else if (child is Label) {
					((Label) child).FlatStyle = FlatStyle.System;
				}
				// Recursing into every child, matched or not, reaches controls nested inside
				// panels and group boxes at any depth.
				SetFlatStyleSystem(child);
			}
		}
	}
}
