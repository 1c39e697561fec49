/*
 * Starts the Mibeno screen saver program and holds small shared helpers. Main hooks the
 * unhandled-exception event, builds the static AppManager with optional service addresses from the
 * application settings, loads Options, and then acts on the first command-line switch: show the
 * settings dialog, run the install steps, or run the saver. Only when the switch is "/s", "/debug"
 * or absent does control reach the active-saver prompt, the running-window check and
 * Application.Run on MainForm. TopMostMessageBox shows a message box above other windows. The
 * helper class holds region, currency, email, digit, Luhn and card-prefix checks and builds an
 * HTML country list.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Management;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Drawing.Printing;


namespace mibeno
{
	public class Mibeno
	{
        /// <summary>
        /// Shared AppManager, created once in Main before Options are loaded and passed to Options
        /// and the install steps; it stays null until Main assigns it.
        /// </summary>
        public static ObteZo.AppManager appManager = null;

        /// <summary>
        /// Form handed to Application.Run; it stays unset if Main returns early for a switch or
        /// because a window is already running.
        /// </summary>
        public static MainForm mainForm;

		/// <summary>
		/// Both declarations bind user32 FindWindow; the second passes IntPtr.Zero as the class
		/// name so that only the window caption is matched.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		// P/Invoke declaration for FindWindowByCaption:
		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
		static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

		public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = (Exception)e.ExceptionObject;
		}
		
		[STAThread]		
		static void Main(string[] args)
		{
			// Registered first, so an exception left uncaught in any of the setup steps below also
			// reaches this handler.
			System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
			
			bool _debug = false;

			string commandline = "";
			if (args.Length>0)
			{
				for(int x = 0; x!=args.Length; x++)
				{
					commandline += args[x] + " ";
				}


				// The switch is lowered first, so "/DEBUG" and "/Debug" also turn on debug mode.
				if(args[0].ToLower() == "/debug")
					_debug = true;
				
			}
			
			appManager = new ObteZo.AppManager(Resources.appmanagerVersion); // Mibeno version
			// The service addresses in the settings, where given, replace the built-in ones.
			appManager.webServiceUrl = System.Configuration.ConfigurationManager.AppSettings["webServiceUrl"] ?? appManager.webServiceUrl;
			appManager.webServiceImageUrl = System.Configuration.ConfigurationManager.AppSettings["webServiceImageUrl"] ?? appManager.webServiceImageUrl;
			
			
			// Settings are loaded before the switches are read, so every path below, including
			// install, sees the stored options.
			Options.loadFromStorage(appManager,_debug);

			if (args.Length>0)
			{		
				// This matches "/c" followed by anything, such as "/c:1234", so any switch
				// starting with those two characters opens the settings dialog.
				if(args[0].ToLower().Trim().StartsWith("/c"))
				{	
					Options.loadFromStorage(appManager,_debug);
					OptionsDialog of = new OptionsDialog();
					of.ShowDialog();
					return;
				}
				else if (args[0].ToLower() == "/install")
				{
					// The install result is a status text, and only its wording is checked: a
					// message containing "ERROR" stops the install with exit code 3, unless it
					// also contains "file exists", in which case the install goes on.
					string s = appManager.initialliseInstallation();
					if(s.Contains("ERROR") && !s.Contains("file exists"))
					{
						TopMostMessageBox.Show(s);
						System.Environment.Exit(3);
						
					}
					// determine installed location from command line
					string path;					
					// example: "C:\Program Files\mibeno\mibeno.scr" /install						
					
					path = System.Environment.GetCommandLineArgs()[0].Substring(0,System.Environment.GetCommandLineArgs()[0].LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
					// For "C:\Program Files\mibeno\mibeno.scr" the last separator is at the end of
					// "mibeno\", so the path kept is "C:\Program Files\mibeno\" with its trailing
					// separator.
					Options.appPath = path;

					// store the installed location in the registry
					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;						
					// CreateSubKey opens the key if it already exists, so a repeated install
					// overwrites the stored appPath.
					rk = rk.CreateSubKey("Software\\RalraRel\\Mibeno\\");
                    rk.SetValue("appPath", path);
                    rk.Close();		
					

					Options.setMibenoActiveScreenSaver();
					
					// The licence type is read from the local XML file that AppManager names; any
					// value containing "Trial" shows the promotion code dialog first.
					string strLicenceType = appManager.readLocalXML(appManager._xmlURI,"licence_type");
						
					EnterPromotionCodeDialog e;						
					if(strLicenceType.Contains("Trial"))
					{
						//show the dialog (argument true for installation mode
						e = new EnterPromotionCodeDialog(true);
						e.TopMost=true;
						e.ShowDialog();
					}
					WelcomeDialog wd = new WelcomeDialog();
					// The install ends with the welcome dialog, and its result sets the exit code:
					// 0 when the user confirms with OK, 3 otherwise.
					if( wd.ShowDialog()!=DialogResult.OK)
					{						
						System.Environment.Exit(3);
					}
					System.Environment.Exit(0);
					return;

				}
				else if (args[0].ToLower() == "/s")
				{
					// "/s" runs the saver with debug turned off, even though the same value was
					// already set above.
					_debug = false;
				}

				else if (args[0].ToLower() == "/debug")
				{
					_debug = true;

				}
				else
				{	
					// Any other first switch ends Main at once, without showing a window.
					return;
				}
				
			}
			// Reached only with "/s", "/debug" or no arguments; the user is asked before Mibeno is
			// made the active screen saver.
			if(!Options.isMibenoActiveScreenSaver())
			{
				if(MessageBox.Show("Mibeno is not currently the active screen saver. Make mibeno the active screensaver?","Mibeno", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					Options.setMibenoActiveScreenSaver();
				}
			}
			// check if main form for mibeno is loaded yet
			IntPtr foundIntPtr = FindWindowByCaption(IntPtr.Zero,"mibenoMainWindow");
			// A window captioned "mibenoMainWindow" means a copy is already showing, so this one
			// exits and only one saver window runs.
			if(foundIntPtr != IntPtr.Zero) // if main window exists
			{
				// already running, don't start another
				return;
			}
			// The debug flag picked above goes into the main form, whose message loop runs until
			// the form closes.
			mainForm = new MainForm(_debug);			 
			
			Application.Run(mainForm);

		} //end main
		
	} //end class mibeno

    /// <summary>
    /// Shows a MessageBox whose owner is a hidden 1x1 top-most form, so the box opens above other
    /// windows instead of behind them.
    /// </summary>
    public static class TopMostMessageBox 
    {
        //Wrapper for MessageBox.show(...) with topmost form parent

      public static DialogResult Show(string message)
      {
         // The shorter overloads fill in an empty title and a single OK button, then call the
         // three-argument version.
         return Show(message, String.Empty, MessageBoxButtons.OK);
      }
      public static DialogResult Show(string message, string title)
      {
         return Show(message, title, MessageBoxButtons.OK);
      }

      public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
      {
            // Create a host form that is a TopMost window which will be the parent
            // of the MessageBox.
            Form topmostForm = new Form();

            // We do not want anyone to see this window so position it off the 
            // visible screen and make it size 1x1.
            topmostForm.Size = new Size(1, 1);
            topmostForm.StartPosition = FormStartPosition.Manual;
            topmostForm.Location = new Point(SystemInformation.VirtualScreen.Bottom + 10, SystemInformation.VirtualScreen.Right + 10);

            // Show the form to make sure the form handle is created.
            // This is necessary because we need an owner HWND for the modal dialog.
            topmostForm.Show();

            // Make sure the window does not go away.
            topmostForm.Focus();

            topmostForm.BringToFront();
            // The host form is made top-most before the modal box opens, so the box, being owned
            // by it, is also shown on top.
            topmostForm.TopMost = true;
            //this is a modal pop-up i.e. it blocks user input until user takes action
            DialogResult result = MessageBox.Show(topmostForm, message, title, buttons);

            //dispose the modalForm
            topmostForm.Dispose();

            // The host form is disposed before returning, so each call creates and removes its own
            // owner window.
            return (result);
        }
    }


    static class helper
    {

        //function to get currency code of a region
        public static string getCurrencyCode(string countryCode)
        {
            // Each culture is turned into a RegionInfo and the first region whose two-letter code
            // matches decides the result; for "GB" this gives "GBP". The comparison is
            // case-sensitive, so "gb" matches nothing and null is returned.
            CultureInfo[] cultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
            foreach (CultureInfo cultureInfo in cultureInfos)
            {
                try
                {
                    RegionInfo regionInfo = new RegionInfo(cultureInfo.LCID);
                    if (regionInfo.TwoLetterISORegionName.Equals(countryCode))
                    {
                        return (regionInfo.ISOCurrencySymbol);
                    }
                }
                catch (Exception)
                {
                    // Occasionally, the RegionInfo method fails ... ignore...

                }
            }
            return (null);
        }

        //function to get currency symbol from currency code
        public static string getCurrencySymbolFromCode(string currencyCode)
        {
            // Reverse lookup: "GBP" gives "£". When a code is shared by many regions, such as
            // "EUR", the symbol comes from whichever matching culture is listed first.
            CultureInfo[] cultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
            foreach (CultureInfo cultureInfo in cultureInfos)
            {
                try
                {
                    RegionInfo regionInfo = new RegionInfo(cultureInfo.LCID);
                    if (regionInfo.ISOCurrencySymbol.Equals(currencyCode))
                    {
                        return (regionInfo.CurrencySymbol);
                    }
                }
                catch (Exception)
                {
                }
            }
            return (null);
        }

        // 	function to check if string is blank, null or empty in c#
        public static bool isBlankString(string str)
        {
            // Only null or zero length counts as blank; a string of spaces returns false.
            if (str == null || str.Length == 0)
                return true;
            else
                return false;
        }

        public static bool isEmail(string inputEmail)
        {
 
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
             Regex re = new Regex(strRegex);
             if (re.IsMatch(inputEmail))
                    return (true);
            else
                    return (false);
        }

        public static bool IsNumeric(string strTextEntry)
        {
            // The pattern finds any character that is not a digit, so "123" is true, while "-1"
            // and "1.5" are false. An empty string has no such character and returns true.
            Regex NumberPattern = new Regex("[^0-9]");
            return !NumberPattern.IsMatch(strTextEntry);
        }

        /// <summary>
        /// Luhn check, going from the right: digits in odd positions are added as they are, and
        /// digits in even positions are doubled, with the digits of the product added. For
        /// "79927398713" the plain digits give 42 and the doubled ones give 28, so the total is 70
        /// and the number is valid. An empty string passes IsNumeric, leaves both sums at 0 and
        /// returns true.
        /// </summary>
        public static bool IsLUHNValid(string ccNo)
        {

            bool isLUHNvalid = false;
            int sum = 0;

            //this value is used to alternate between halves
            int alt = 1;

            string tempString;

            int sumofHalves = 0;

            char[] iArray = ccNo.ToCharArray();

            if (IsNumeric(ccNo))
            {
                //go through the number right to left
                for (int iElem = iArray.Length - 1; iElem >= 0; iElem--)
                {

                    char iArrayAtiElem = iArray[iElem];

                    int iTotal = int.Parse(iArrayAtiElem.ToString());

                    //if this the first half than don't halve it
                    if (alt == 1)
                    {
                        // alt starts at 1, so the rightmost digit, the check digit, is never
                        // doubled.
                        sum += iTotal;

                        //set the alt variable so it
                        //halves the other bit
                        alt = 0;
                    }
                    else
                    {

                        //If double this digit
                        if ((iTotal + iTotal) >= 10)
                        {
                            // A doubled digit is between 10 and 18 here, so its two characters are
                            // summed; 8 doubled is 16, which adds 1 + 6 = 7.
                            int iTempVal = iTotal + iTotal;

                            tempString = iTempVal.ToString().Substring(0, 1);
                            string tempString1 = iTempVal.ToString().Substring(1, 1);

                            sumofHalves += Convert.ToInt32(tempString) + Convert.ToInt32(tempString1);

                        }
                        else {
                            sumofHalves += iTotal + iTotal;
                        }

                        alt = 1;
                    }
                }

                //finally add the two halves of the number together
                //and return whether or not it is valid
                if ((sum + sumofHalves) % 10 == 0)
                {
                    isLUHNvalid = true;
                }
                else
                {
                    isLUHNvalid = false;
                }
            }
            else
            {
                isLUHNvalid = false;
            }

            return (isLUHNvalid);
        }

        public enum CardType : int
        {
            Invalid = 0,
            Unknown,
            AmericanExpress,
            Bankcard,
            DinersClubInternational,
            DinersClubUSandCanada,
            DiscoverCard,
            JCB,
            Maestro,
            MasterCard,
            SoloDebit,
            SwitchDebit,
            Visa,
            VisaElectron,
            enRoute
        }

        /// <summary>
        /// Spaces are removed first, and then prefixes are checked in the order written, so the
        /// first matching rule decides the type. Checks read up to six leading characters and
        /// convert some of them to integers. A string that reaches them with fewer characters, or
        /// with non-digits where numbers are read, throws instead of returning Invalid.
        /// </summary>
        public static CardType GetCardType(string strCardNumber)
        {
            strCardNumber = strCardNumber.Replace(" ", "");

            if (strCardNumber.Substring(0, 2) == "34" || strCardNumber.Substring(0, 2) == "37")
            {
                if (strCardNumber.Length == 15)
                {
                    return (CardType.AmericanExpress);
                }
                else
                {
                    return (CardType.Invalid);
                }
            }

            // Letters are matched here before any numeric conversion, so a number starting "DNE"
            // never reaches Convert.ToInt32 below.
            if (strCardNumber.Substring(0, 3).ToUpper() == "DNE")
            {
                return (CardType.Bankcard);
            }

            if (strCardNumber.Substring(0,2) == "36" || strCardNumber.Substring(0, 2) == "38" || (Convert.ToInt32(strCardNumber.Substring(0,3)) >= 300 && Convert.ToInt32(strCardNumber.Substring(0,3)) <= 305))
            {
                if (strCardNumber.Length == 14)
                {
                    return (CardType.DinersClubInternational);
                }
                else
                {
                    return (CardType.Invalid);
                }
            }
            // Prefix "55" returns here with no length check, so the range check for 51 to 55
            // further down only ever sees 51 to 54.
            if (strCardNumber.Substring(0,2) == "55")
            {
                return (CardType.DinersClubUSandCanada);
            }

             if (strCardNumber.Substring(0, 4) == "6011")
            {
                if (strCardNumber.Length == 16)
                {
                    return (CardType.DiscoverCard);
                }
                else
                {
                    return (CardType.Invalid);
                }
            }

             if (strCardNumber.Substring(0, 4) == "2131" || strCardNumber.Substring(0, 4) == "1800")
             {
                 if (strCardNumber.Length == 15)
                 {
                     return (CardType.JCB);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }
             }

             if (strCardNumber.Substring(0,4) == "5020")
            {
                if (strCardNumber.Length == 16)
                {
                    return (CardType.Maestro);
                }
                else
                {
                    return (CardType.Invalid);
                }

            }

             if (Convert.ToInt32(strCardNumber.Substring(0, 2)) >= 51 && Convert.ToInt32(strCardNumber.Substring(0, 2)) <= 55)
             {
                 if (strCardNumber.Length == 16)
                 {
                     return (CardType.MasterCard);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }

             }

             // The Switch prefixes 633110 and 6333 are left to the Switch check below.
             if ((strCardNumber.Substring(0, 2) == "63" && strCardNumber.Substring(0, 6) != "633110" && strCardNumber.Substring(0, 4) != "6333") || strCardNumber.Substring(0,4) == "6767")
             {
                 // These two debit types allow 16, 18 or 19 digits, while the single-length types
                 // return Invalid for any other length.
                 if (strCardNumber.Length == 16 || strCardNumber.Length == 18 || strCardNumber.Length == 19)
                 {
                     return (CardType.SoloDebit);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }

             }

             if (strCardNumber.Substring(0, 4) == "4903" || strCardNumber.Substring(0, 4) == "4905" || strCardNumber.Substring(0, 4) == "4911" || strCardNumber.Substring(0, 4) == "4936" || strCardNumber.Substring(0, 6) == "564182" || strCardNumber.Substring(0, 6) == "633110" || strCardNumber.Substring(0, 4) == "6333" || strCardNumber.Substring(0, 4) == "6759")
             {
                 if (strCardNumber.Length == 16 || strCardNumber.Length == 18 || strCardNumber.Length == 19)
                 {
                     return (CardType.SwitchDebit);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }

             }
             if (strCardNumber.Substring(0, 6) == "417500")
             {
                 if (strCardNumber.Length == 16)
                 {
                     return (CardType.VisaElectron);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }
             }

             // Prefix "417500" is caught just above, so only other numbers starting with "4" reach
             // this rule.
             if (strCardNumber.Substring(0, 1) == "4")
             {
                 if (strCardNumber.Length == 16)
                 {
                     return (CardType.Visa);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }
             }

             if (strCardNumber.Substring(0, 4) == "2014" || strCardNumber.Substring(0, 4) == "2149")
             {
                 if (strCardNumber.Length == 15)
                 {
                     return (CardType.enRoute);
                 }
                 else
                 {
                     return (CardType.Invalid);
                 }
             }

             // Unknown means no prefix rule matched; Invalid means a prefix matched but the length
             // did not.
             return (CardType.Unknown);
        }

        //generate dynamic HTMLoptions to be used in the html
        public static string getCountryHtmlOptions()
        {
            CultureInfo[] cultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
            // The onChange handler calls countryChanged on window.external, the scripting object
            // that a hosting browser control exposes to the page.
            string returnResult = "<select name='countrycode' onChange='window.external.countryChanged()'>";
            List<string> regionInfoList = new List<string>();

            foreach (CultureInfo cultureInfo in cultureInfos)
            {
                try
                {
                    RegionInfo regionInfo = new RegionInfo(cultureInfo.LCID);
                    // Entries are stored as "EnglishName\tCode", so sorting the list orders the
                    // options by English country name; regions whose RegionInfo cannot be built
                    // are skipped.
                    regionInfoList.Add(regionInfo.EnglishName + "\t" + regionInfo.TwoLetterISORegionName);
                }
                catch (Exception)
                {
                }
            }
            regionInfoList.Sort();
            foreach (string regionInfo in regionInfoList)
            {
                //add each list of countries in string format
                string[] tempRegionStringSplited = regionInfo.Split('\t');
                string optionText = "<option value='" + tempRegionStringSplited[1] + "'";
                // The option whose code matches the machine's current region is marked selected,
                // so the list opens on the user's own country.
                if (tempRegionStringSplited[1].Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName))
                {
                    optionText += " selected";
                }
                optionText += ">" + tempRegionStringSplited[0];

                //workaround to avoid duplicates objects in the generated select-option(was occuring in a few cultureinfos..but no explanation found)
                if (!returnResult.Contains(optionText))
                {
                    returnResult += optionText;
                }
            }
            returnResult += "</select>";

            return (returnResult);
        }
    }
} //end namespace mibeno
