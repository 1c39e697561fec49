using System;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Management;


namespace mibeno
{
	/// <summary>
	/// Entry point of the screen saver; the first argument selects settings, install, show or debug
	/// mode.
	/// </summary>
	public class Mibeno
	{
        public static ObteZo.AppManager appManager = null;

        public static MainForm mainForm;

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
			System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
			
			bool _debug = false;

			string commandline = "";
			if (args.Length>0)
			{
				for(int x = 0; x!=args.Length; x++)
				{
					commandline += args[x] + " ";
				}


				if(args[0].ToLower() == "/debug")
					_debug = true;
				
			}
			
			appManager = new ObteZo.AppManager(mibeno.Properties.Resources.appmanagerVersion); // Mibeno version
			
			
			// Settings load before any switch is handled, so every mode, including the settings
			// dialog, starts from stored options.
			Options.loadFromStorage(appManager,_debug);

			if (args.Length>0)
			{		
				// Substring(0,2) throws on a one-character argument, and it matches "/c" followed
				// by anything, such as "/c:1234", so any switch starting with those two characters
				// opens the settings dialog.
				if(args[0].ToLower().Trim().Substring(0,2) == "/c")
				{	
					Options.loadFromStorage(appManager,_debug);
					OptionsDialog of = new OptionsDialog();
					of.ShowDialog();
					return;
				}
				else if (args[0].ToLower() == "/install")
				{
					string s = appManager.initialliseInstallation();
					// A result containing "ERROR" ends the install with exit code 3 unless it also
					// reports "file exists", so a reinstall over existing files goes on.
					if(s.Contains("ERROR") && !s.Contains("file exists"))
					{
						TopMostMessageBox.Show(s);
						System.Environment.Exit(3);
						
					}
					// determine installed location from command line
					string path;					
					// example: "C:\Program Files\mibeno\mibeno.scr" /install						
					
					path = System.Environment.GetCommandLineArgs()[0].Substring(0,System.Environment.CommandLine.LastIndexOf("\\"));
					Options.appPath = path;

					// store the installed location in the registry
					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;						
					// The registry key is created under the current user, so the stored path
					// applies to the installing user only.
					rk = rk.CreateSubKey("Software\\RalraRel\\Mibeno\\");
                    rk.SetValue("appPath", path);
                    rk.Close();		
					

					Options.setMibenoActiveScreenSaver();
					
					string strLicenceType = appManager.readLocalXML(appManager._xmlURI,"licence_type");
						
					EnterPromotionCodeDialog e;						
					// Only licences whose type contains "Trial" are asked for a promotion code
					// before the welcome dialog.
					if(strLicenceType.Contains("Trial"))
					{
						//show the dialog (argument true for installation mode
						e = new EnterPromotionCodeDialog(true);
						e.TopMost=true;
						e.ShowDialog();
					}
					WelcomeDialog wd = new WelcomeDialog();
					// Closing the welcome dialog without OK ends the install with exit code 3,
					// otherwise with exit code 0.
					if( wd.ShowDialog()!=DialogResult.OK)
					{						
						System.Environment.Exit(3);
					}
					System.Environment.Exit(0);
					return;

				}
				else if (args[0].ToLower() == "/s")
				{
					_debug = false;
				}

				else if (args[0].ToLower() == "/debug")
				{
					_debug = true;

				}
				else
				{	
					// Any switch not handled above ends the program without showing anything.
					return;
				}
				
			}
			if(!Options.isMibenoActiveScreenSaver())
			{
				if(MessageBox.Show("Mibeno is not currently the active screen saver. Make mibeno the active screensaver?","Mibeno", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					Options.setMibenoActiveScreenSaver();
				}
			}
			// check if main form for mibeno is loaded yet
			IntPtr foundIntPtr = FindWindowByCaption(IntPtr.Zero,"mibenoMainWindow");
			// A window with this caption means a main form is already open, so no second one is
			// started.
			if(foundIntPtr != IntPtr.Zero) // if main window exists
			{
				// already running, don't start another
				return;
			}
			mainForm = new MainForm(_debug);			 
			
			Application.Run(mainForm);

		} //end main
		
	} //end class mibeno
} //end namespace mibeno
