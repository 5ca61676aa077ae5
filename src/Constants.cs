using System;
using System.Windows.Forms;
using System.Drawing;

namespace NoteLens
{
	/// <summary>
	/// Defines all the notelens constants.
	/// </summary>
	public class Constants
	{
		public Constants()
		{
		}

		public static bool REQUIRES_LICENSE = false;
		public static string PRODUCT_CODE = "40";
		/// <summary>
		/// Kept to two decimal places, e.g. "1.07", so every version string has the same shape
		/// wherever it is written or compared.
		/// </summary>
		public static string PRODUCT_VERSION = "1.07"; //This must always have two decimal places
		public static string LICENSE_VERSION = "1.0"; //doesn't really have to match anything
		public static int TRIAL_DAYS = 14;
		public static string STORE_FILE_NAME = "store.xml";
		public static string STATE_FILE_NAME = "state.xml";
		/// <summary>
		/// Renaming this file would leave previously saved Outlook sync data unread.
		/// </summary>
		public static string OUTLOOK_SYNC_FILE_NAME = "outlook-sync-data.xml"; //don't change
		public static string EXEC_FILE_NAME = "NoteLens.exe";
		public static string HELP_FILE_NAME = @"Help\notelens-help.chm";
		public static string EULA_FILE_NAME = @"Resources\EULA.rtf";
		public static string FEEDBACK_OPTIONS_FILE_NAME = @"Resources\Feedback Program.rtf";
		public static string WELCOME_NOTE_FILE_NAME = @"Resources\Welcome Note.txt";
		public static string ERROR_LOG_NAME = "error-log.txt";
		public static string USAGE_LOG_NAME = "usage-log.txt";
		public static string NOTELENS_URL = "www.product-site.example";
		public static string TRACK_INSTALL_URL = "http://www.vendor.example/db/trackinstall.php";
		public static string REGISTERED_NAME_URL = "http://www.vendor.example/db/getname.php";
		public static string FENROFEN_SUPPORT_EMAIL = "mailto:support@vendor.example";
		public static string LOG_URL = "http://logs.vendor.example/LogServer/LogServer.aspx";

		public static string WINDOW_TITLE = "NoteLens - Fenrofen Interfaces";
		public static string NEW_NOTE_INIT = "New Note";
		public static int DEFAULT_MAX_NOTES = 200;
		/// <summary>
		/// Progress is reported about this many times while the notes are loaded or stored, so 200
		/// notes give an update every four notes.
		/// </summary>
		public static int PROGRESS_UPDATE_COUNT = 50; //# notes to load
		/// <summary>
		/// Position 100,100 and size 650 by 650, used when no saved bounds are available.
		/// </summary>
		public static Rectangle DEFAULT_WINDOW_BOUNDS = new Rectangle(100, 100, 650, 650);
		public static Size MINIMUM_WINDOW_SIZE = new Size(300, 200);
		public static string NEW_CATEGORY_INIT = "New Category";
		public static int UNDEFINED_USAGE_IDENTIFIER = -1;
		public static NoteLensForm.SortFields DEFAULT_SORT_FIELD = NoteLensForm.SortFields.Date;
		public static SortOrder DEFAULT_SORT_ORDER = SortOrder.Descending;

		public static Color TREE_HILIGHT_COLOR = Color.FromArgb(255, 255, 153);
		/// <summary>
		/// 168 hours is 7 days times 24 hours.
		/// </summary>
		public static int USAGE_LOG_SEND_FREQ = 168; //1 week in hrs
		/// <summary>
		/// Used after a failed send, so a retry comes a day later instead of a week later.
		/// </summary>
		public static int USAGE_LOG_RESEND_FREQ = 24; //hrs to wait for resend
		public static int MAX_QUERY_CLAUSES = 10000;

		public static string NOTE_BASENAME = "note";
		public static string CONTACT_BASENAME = "contact";
		public static string EMAIL_BASENAME = "email";

		// Reg storage keys
		public static string KEY_SOFTWARE = "Software";
		/// <summary>
		/// Together with KEY_SOFTWARE and KEY_PRODUCT this forms the registry path Software\Fenrofen
		/// Interfaces\NoteLens, and the value names below are read from there.
		/// </summary>
		public static string KEY_COMPANY = "Fenrofen Interfaces";
		public static string KEY_PRODUCT = "NoteLens";
		public static string KEY_VALUE_LICENSE_VERSION = "License Version";
		public static string KEY_VALUE_PRODUCT_CODE = "Product Code";
		public static string KEY_VALUE_PRODUCT_VERSION = "Product Version";
		public static string KEY_VALUE_INSTALLATION_DATE = "Installation Date";
		public static string KEY_VALUE_IS_TRIAL = "Is Trial";
		public static string KEY_VALUE_REGISTERED_NAME = "Registered Name";
		public static string KEY_VALUE_REGISTRATION_CODE = "Registration Code";

		//ImageList Indicies
		public static int ICON_INDEX_EMPTY = 0;
		/// <summary>
		/// These indices must match the image order in the tree's ImageList; inserting an image
		/// shifts every later icon.
		/// </summary>
		public static int ICON_INDEX_NOTE = 1;
		public static int ICON_INDEX_CONTACT = 2;
		public static int ICON_INDEX_MAIL = 3;
		public static int ICON_INDEX_CALENDAR = 4;
		public static int ICON_INDEX_TASK = 5;
		public static int ICON_INDEX_FILESYSTEM = 6;

		public static string MENU_TRASH_NOTE = "&Delete Item";
		public static string MENU_PERM_TRASH_NOTE = "Permanently &Delete Item";
	}
}
