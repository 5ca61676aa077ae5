/*
 * Keeps the application's trial or registration state under the current user's registry key,
 * stored through the nested Coder encoding, and decides whether the program may run. ReadLicense
 * is the entry point. On first run it writes a fresh trial record and pings the install-tracking
 * URL, and then it always reads the values back from the registry. IsValid combines the user's
 * cancel flag, the presence of the registry key and the trial clock from TrialDaysLeft. Register
 * stores a code that CheckKeycode can verify, and a background thread then looks up the registered
 * name online and writes the license again.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;
namespace NoteLens
{
	public class License
	{
		/// <summary>
		/// Null after ReadLicense when the registry holds no license-version value, which selects
		/// the older date parsing there.
		/// </summary>
		private string licenseVersion;
		private string productCode;
		private string productVersion;
		private DateTime installationDate;
		/// <summary>
		/// Starts true so a bare instance counts as a trial; ReadLicense overwrites it from the
		/// registry.
		/// </summary>
		private bool isTrial = true;
		private bool canceled;
	
		private string registrationCode = "";
		private string registeredName = "";

		#region Constructor
		public License()
		{
			this.installationDate = System.DateTime.Now;
		}
		#endregion

		/// <summary>
		/// Query string for the one-time install ping, carrying the product code and the OS version
		/// text.
		/// </summary>
		private string TrackInstallURL
		{
			get
			{
				string osPlatform = System.Environment.OSVersion.ToString();
				return Constants.TRACK_INSTALL_URL+"?product="+Constants.PRODUCT_CODE+"&platform="+osPlatform;
			}
		}

		private string FetchNameURL
		{
			get
			{
				return Constants.REGISTERED_NAME_URL+"?keycode="+registrationCode.Trim();
			}
		}

		/// <summary>
		/// The ping runs on a new thread so a slow or missing network does not hold up startup; the
		/// thread proc swallows any failure.
		/// </summary>
		private void RegisterInstallation()
		{
			Thread t = new Thread(new ThreadStart(this.RegisterInstallationProc));
			t.Start();
		}

		private void RegisterInstallationProc()
		{
			try
			{
				WebClient wc = new WebClient();
				wc.DownloadData(TrackInstallURL);
			}
			catch (Exception)
			{
			}
		}

		private void FetchRegisteredName()
		{
			Thread t = new Thread(new ThreadStart(this.FetchRegisteredNameProc));
			t.Start();
		}

		/// <summary>
		/// Runs on the thread started by FetchRegisteredName. The reply is read as ASCII and kept
		/// as the name unless it is the server's "Bad keycode" text or blank. The license is
		/// written back in both of those cases, but not when the download throws, since every
		/// exception is swallowed.
		/// </summary>
		private void FetchRegisteredNameProc()
		{
			try
			{
				WebClient wc = new WebClient();
				byte[] rawName = wc.DownloadData(FetchNameURL);
				string name = Encoding.ASCII.GetString (rawName);
				if (!name.Equals("Bad keycode") && !name.Trim().Equals(""))
				{
					registeredName = name.ToString();
				}
				WriteLicense();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The dialog is told whether the trial has run out (!IsDateValid). It is returned after it
		/// closes so the caller can read its result.
		/// </summary>
		public LicenseDialog ShowLicenseDialog()
		{
			LicenseDialog licenseDialog = new LicenseDialog(this, !IsDateValid);
			licenseDialog.ShowDialog();
			return licenseDialog;
		}

		#region Properties

		public bool Canceled
		{
			get { return canceled; }
			set { canceled = value; }
		}
		
		public bool IsTrial
		{
			get { return isTrial; }
		}
		
		public string ProductVersion
		{
			get { return productVersion; }
		}
		
		public string RegisteredName
		{
			get { return registeredName; }
		}

		/// <summary>
		/// Canceled is checked first; IsInstalled reads the registry on each call and IsDateValid
		/// runs the trial clock.
		/// </summary>
		public bool IsValid
		{
			get { return !canceled && IsInstalled && this.IsDateValid; }
		}
		
		/// <summary>
		/// True only when the software, company and product subkeys all exist under the current
		/// user; the values inside are not examined, so an empty product key still counts.
		/// </summary>
		public static bool IsInstalled
		{
			get
			{
				bool isInstalled = false;
				RegistryKey currentUser = Registry.CurrentUser;
				RegistryKey software = currentUser.OpenSubKey(Constants.KEY_SOFTWARE);
				if (software != null)
				{
					RegistryKey fenrofen = software.OpenSubKey(Constants.KEY_COMPANY);
					if (fenrofen != null)
					{
						RegistryKey notelens = fenrofen.OpenSubKey(Constants.KEY_PRODUCT);
						if (notelens != null)
						{
							isInstalled = true;
						}
					}
				}
				return isInstalled;
			}
		}

		/// <summary>
		/// Registered copies are always date-valid. A trial becomes invalid once TrialDaysLeft is
		/// 0, or whenever the clock reads earlier than the stored installation date, so setting the
		/// clock back before installation also ends the trial.
		/// </summary>
		public bool IsDateValid
		{
			get
			{
				bool isDateValid;
				if (isTrial)
				{
					bool daysHaveExpired = this.TrialDaysLeft == 0;
					bool invalidTime = System.DateTime.Now < this.installationDate;
					isDateValid = !daysHaveExpired && !invalidTime;
				}
				else
				{
					isDateValid = true;
				}
				return isDateValid;
			}
		}

		/// <summary>
		/// Returns -1 for a registered copy. The trial window is TRIAL_DAYS plus one day, and
		/// TimeSpan.Days truncates, so the count drops to 0 as soon as less than one whole day
		/// remains. With a 30-day trial installed 10.5 days ago, 31 - 10.5 = 20.5 days remain,
		/// giving 20; after 30.2 days, 0.8 remains, giving 0 and expiry. Negative remainders are
		/// clamped to 0.
		/// </summary>
		public int TrialDaysLeft
		{
			get
			{
				int days;
				if (isTrial)
				{
					TimeSpan runtime = System.DateTime.Now.Subtract(installationDate);
					TimeSpan trialTime = new TimeSpan(1 + Constants.TRIAL_DAYS, 0, 0, 0);
					TimeSpan remainingTime = trialTime.Subtract(runtime);
					if (remainingTime.Days < 0)
					{
						days = 0;
					}
					else
					{
						days = remainingTime.Days;
					}
				}
				else
				{
					days = -1;
				}
				return days;
			}
		}

		#endregion
		
		/// <summary>
		/// A keycode has ten decimal digits. Positions 0–1 are the product code, positions 3 and 8
		/// are check digits, and the other six carry the encoded id (see GenKeyCode). Position 8
		/// must be the sum of the eight non-check digits mod 10. Position 3 must be
		/// (pos0+pos1)*(pos2+pos5+pos7)*(pos4+pos6+pos9) mod 10. Fewer than ten characters or a
		/// non-digit throws inside the try and yields false; characters after the tenth are
		/// ignored.
		/// </summary>
		public bool CheckKeycode(string keycode)
		{
			char[] chars = keycode.ToCharArray();
			try
			{
				int a = int.Parse (chars[0].ToString());
				int b = int.Parse (chars[1].ToString());
				int c = int.Parse (chars[2].ToString());
				int d = int.Parse (chars[3].ToString());
				int e = int.Parse (chars[4].ToString());
				int f = int.Parse (chars[5].ToString());
				int g = int.Parse (chars[6].ToString());
				int h = int.Parse (chars[7].ToString());
				int i = int.Parse (chars[8].ToString());
				int j = int.Parse (chars[9].ToString());
				
				int checksum1 = ((a+b+c+f+h+e+g+j) % 10);
				if (i != checksum1)
				{
					return false;
				}
				int checksum2 = ((a+b)*(c+f+h)*(e+g+j)) % 10;
				if (d != checksum2)
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
			// Checked after the checksums, so a key that is valid for another product code fails
			// here.
			if (!Constants.PRODUCT_CODE.Equals(keycode.Substring(0, 2)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Produces a keycode that CheckKeycode accepts for product code pc. The id is offset by
		/// 469135 modulo 1000000 and zero-padded to six digits, and its digits are then shuffled
		/// around the two check digits. Example: pc "12" and id "100" give 469235; check1 =
		/// (1+2+4+6+9+2+3+5)%10 = 2 and check2 = (3*19*10)%10 = 0, so the code is "1260243925".
		/// </summary>
		public string GenKeyCode(string pc, string id)
		{
			// A wrong length is only written to the console, and processing continues.
			if (pc.Length != 2)
			{
				Console.WriteLine ("product code not two digits: "+pc);
			}
			// int.Parse throws for a non-numeric id, and this call sits outside the try, so that
			// exception reaches the caller.
			int url = int.Parse (id);
			url += 469135;
			if (url >= 1000000)
			{
				url -= 1000000;
			}
			string integer = url.ToString();
			while (integer.Length < 6)
			{
				integer = "0" + integer;
			}

			string check1 = null;
			string check2 = null;
			try
			{
				char pc0 = pc[0];
				int a = int.Parse (pc0.ToString());
				char pc1 = pc[1];
				int b = int.Parse (pc1.ToString());
				char i0 = integer[0];
				int c = int.Parse (i0.ToString());
				char i1 = integer[1];
				int d = int.Parse (i1.ToString());
				char i2 = integer[2];
				int e = int.Parse (i2.ToString());
				char i3 = integer[3];
				int f = int.Parse (i3.ToString());
				char i4 = integer[4];
				int gg = int.Parse ( i4.ToString());
				char i5 = integer[5];
				int h = int.Parse (i5.ToString());
				int checkint1 = ((a+b+c+d+e+f+gg+h) % 10);
				int checkint2 = (((a+b)*(c+d+e)*(f+gg+h)) % 10);
				check1 = checkint1.ToString();
				check2 = checkint2.ToString();
			}
			catch(Exception ex)
			{
				Console.WriteLine ("Trouble generating key");
				Console.WriteLine (ex);
				return null;
			}
			string code = pc + integer[1] + check2
				+ integer[3] + integer[0] + integer[4]
				+ integer[2] + check1 + integer[5];
			return code;
		}

		/// <summary>
		/// The code is stored and the copy marked registered before the name lookup starts, so the
		/// registry already shows a registered copy if the lookup fails. The lookup thread writes
		/// the license again when it gets a reply.
		/// </summary>
		public void Register(string code)
		{
			this.registrationCode = code;
			this.isTrial = false;
			WriteLicense();
			FetchRegisteredName();
		}

		/// <summary>
		/// CreateSubKey opens or creates each level, so this also works on first run. Every field
		/// is stored as Coder-encoded text. The date goes through XmlConvert so that ReadLicense
		/// can read it back with XmlConvert.ToDateTime.
		/// </summary>
		public void WriteLicense()
		{
			RegistryKey currentUser = Registry.CurrentUser;
			RegistryKey software = currentUser.CreateSubKey (Constants.KEY_SOFTWARE);
			RegistryKey fenrofen = software.CreateSubKey (Constants.KEY_COMPANY);
			RegistryKey notelens = fenrofen.CreateSubKey (Constants.KEY_PRODUCT);

			Coder coder = new Coder();
			notelens.SetValue (Constants.KEY_VALUE_LICENSE_VERSION, coder.Encrypt (licenseVersion));
			notelens.SetValue (Constants.KEY_VALUE_PRODUCT_CODE, coder.Encrypt (productCode));
			notelens.SetValue (Constants.KEY_VALUE_PRODUCT_VERSION, coder.Encrypt (productVersion));
			notelens.SetValue (Constants.KEY_VALUE_INSTALLATION_DATE, coder.Encrypt (XmlConvert.ToString (this.installationDate)));
			notelens.SetValue (Constants.KEY_VALUE_IS_TRIAL, coder.Encrypt (this.isTrial.ToString()));
			notelens.SetValue (Constants.KEY_VALUE_REGISTERED_NAME, coder.Encrypt (registeredName));
			notelens.SetValue (Constants.KEY_VALUE_REGISTRATION_CODE, coder.Encrypt (registrationCode));
		}
		
		public static License ReadLicense()
		{
			License license = new License();
			// First run: the defaults are written and the install ping is sent. Execution then
			// falls through to the normal read, so both paths return data decoded from the
			// registry.
			if (!IsInstalled)
			{
				license.licenseVersion = Constants.LICENSE_VERSION;
				license.productCode = Constants.PRODUCT_CODE;
				license.productVersion = Constants.PRODUCT_VERSION;
				license.installationDate = System.DateTime.Now;
				// isTrial takes the REQUIRES_LICENSE flag, so a build that needs no license starts
				// out as registered.
				license.isTrial = Constants.REQUIRES_LICENSE;
				license.registeredName = "";
				license.registrationCode = "";
				license.WriteLicense();
				license.RegisterInstallation();
			}
			RegistryKey currentUser = Registry.CurrentUser;
			// Opened writable. The keys exist at this point because either IsInstalled was true or
			// WriteLicense has just created them.
			RegistryKey software = currentUser.OpenSubKey (Constants.KEY_SOFTWARE, true);
			RegistryKey fenrofen = software.OpenSubKey (Constants.KEY_COMPANY, true);
			RegistryKey notelens = fenrofen.OpenSubKey (Constants.KEY_PRODUCT, true);
			Coder coder = new Coder();
			try
			{
				license.licenseVersion = coder.Decrypt ((string)notelens.GetValue(Constants.KEY_VALUE_LICENSE_VERSION));
				license.productCode = coder.Decrypt ((string)notelens.GetValue(Constants.KEY_VALUE_PRODUCT_CODE));
				license.productVersion = coder.Decrypt ((string)notelens.GetValue(Constants.KEY_VALUE_PRODUCT_VERSION));
				string utcDate = coder.Decrypt ((string)notelens.GetValue(Constants.KEY_VALUE_INSTALLATION_DATE));
				// A record without a license-version value predates the XmlConvert date format, so
				// its date is parsed with DateTime.Parse instead.
				if (license.licenseVersion == null)
				{
					// old format
					license.installationDate = DateTime.Parse (utcDate);
				}
				else
				{
					// new format
					license.installationDate = XmlConvert.ToDateTime (utcDate);
				}
				license.isTrial = bool.Parse (coder.Decrypt((string)notelens.GetValue(Constants.KEY_VALUE_IS_TRIAL)));
				license.registeredName = coder.Decrypt((string)notelens.GetValue(Constants.KEY_VALUE_REGISTERED_NAME));
				license.registrationCode = coder.Decrypt((string)notelens.GetValue(Constants.KEY_VALUE_REGISTRATION_CODE));
			}
			catch (Exception)
			{
				// Any missing value, unparsable date or non-boolean trial flag lands here, and the
				// caller gets null instead of a License.
				MessageBox.Show(null, "The NoteLens license has been corrupted.\nPlease contact NortaLio tech support for help.\nsupport@vendor.example", "NoteLens Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			// A registered copy whose name lookup never succeeded retries the lookup in the
			// background on every start.
			if (license != null && !license.IsTrial && license.RegisteredName.Equals(""))
				license.FetchRegisteredName();
			return license;
		}

		/// <summary>
		/// Reversible character shift within printable ASCII 32–126, which is 95 characters. Even
		/// positions map c to 32 + c % 95, and odd positions add 23 before the modulo. Example:
		/// "AA" encodes to "ax" (65 → 97, then 65 + 23 = 88 → 120).
		/// </summary>
		private class Coder
		{
			public string Encrypt(string str)
			{
				string result = null;
				if (str != null)
				{
					int lower = 32;
					int upper = 126;
					int range = upper - lower + 1;
					char[] chars = str.ToCharArray();
					for (int index=0; index<chars.Length; index++)
					{
						if (index%2 == 0)
						{
							chars[index] = (char)(lower + chars[index]%range);
						}
						else
						{
							chars[index] = (char)(lower + (22+1 + chars[index])%range);
						}
					}
					result = new String(chars);
				}
				return result;
			}

			/// <summary>
			/// Undoes Encrypt for characters 32–126. It subtracts 32 (and 23 more at odd
			/// positions), and when the result falls below 32 it wraps back up by 95. Example: 'z'
			/// (122) at an even position encodes to 59; decoding gives 27, which wraps to 126 - 5 +
			/// 1 = 122. A null input gives null.
			/// </summary>
			public string Decrypt(string str)
			{
				string result = null;
				if (str != null)
				{
					int lower = 32;
					int upper = 126;
					char[] chars = str.ToCharArray();
					int val;
					for (int index=0; index<chars.Length; index++)
					{
						if (index%2 == 0)
						{
							val = chars[index] - lower;
							if (val < lower)
							{
								val = upper - (lower-val) + 1;
							}
						}
						else
						{
							val = chars[index] - lower - (22+1);
							if (val < lower)
							{
								val = upper - (lower-val) + 1;
							}
						}
						chars[index] = (char)val;
					}
					result = new String(chars);
				}
				return result;
			}
		}
	}
}
