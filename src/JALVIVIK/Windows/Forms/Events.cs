using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JALVIVIK.Windows.Forms
{
	/// <summary>
	/// Event Args for the FolderSelChanged Event
	/// </summary>
	public class FolderSelChangedEventArgs : EventArgs, IDisposable
	{
		/// <summary>
		/// The event args own this PIDL, which Dispose frees.
		/// </summary>
		private IntPtr pidlNewSelect;

		#region Constructor
		internal FolderSelChangedEventArgs(IntPtr pidlNewSelect)
		{
			this.pidlNewSelect = pidlNewSelect;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Return the pidl of the currently
		/// Selected Folder
		/// </summary>
		public IntPtr CurSelFolderPidl
		{
			get{return pidlNewSelect;}
		}

		/// <summary>
		/// Return the path of the currently
		/// selected folder.  Return empty
		/// string if a non-filesystem folder
		/// is selected... e.g.. The Dekstop.
		/// </summary>
		public string CurSelFolderPath
		{
			get
			{
				// 260 characters is the Windows MAX_PATH buffer size.
				StringBuilder sb = new StringBuilder(260);
				
				//See if the Pidl points to a Filesystem item
				UnManagedMethods.SHGetPathFromIDList(this.pidlNewSelect, sb);

				// Returns the empty string when the PIDL is not a file-system item.
				return sb.ToString();
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Frees the PIDL's shell memory, after which CurSelFolderPidl must not be used. Disposing
		/// twice would free it twice.
		/// </summary>
		public void Dispose()
		{
		  UnManagedMethods.SHMemFree (this.pidlNewSelect);
		}
		#endregion
	}


	/// <summary>
	/// Summary description for IUnknownObtainedEventArgs.
	/// </summary>
	public class IUnknownObtainedEventArgs : EventArgs
	{
		private object siteUnknown;

		internal IUnknownObtainedEventArgs(object siteUnknown)
		{
			this.siteUnknown = siteUnknown;
		}

		public object SiteUnknown {get{return siteUnknown;}}
	}


	/// <summary>
	/// Provides the text that was not Valid as well as a mechanism to forcibly
	/// dismiss the dialog... in other words, the Edit Control may indicate
	/// that the Text is invalid (@ title="", for example), but your Validation
	/// routine may decide otherwise.  In this case you need to indicate that the
	/// dialog is to be dismissed
	/// </summary>
	public class ValidateFailedEventArgs
	{
		private string invalidText;
		private bool dismissDialog;

		internal ValidateFailedEventArgs (string invalidText)
		{
			this.invalidText = invalidText;
		}

		public string InvalidText {get{return invalidText;}}
		/// <summary>
		/// Set to true to dismiss the dialog even though the edit control reported invalid text.
		/// </summary>
		public bool DismissDialog {get{return dismissDialog;} set{dismissDialog = value;}}
	}
}
