using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JALVIVIK.Windows.Forms
{
	/// <summary>
	/// The Shell32 entry points used by the folder browser's event args.
	/// </summary>
	internal class UnManagedMethods
	{
		/// <summary>
		/// Fills pszPath with the file-system path of the PIDL; false when it is not a file-system
		/// item.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

		/// <summary>
		/// Frees a PIDL that the shell allocated; the shell allocates with the COM task allocator.
		/// </summary>
		internal static void SHMemFree(IntPtr ptr)
		{
			Marshal.FreeCoTaskMem(ptr);
		}
	}
}
