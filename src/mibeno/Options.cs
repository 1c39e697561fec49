/*
 * Keeps the screensaver's settings as static state. Timing and the shuffle and filter flags live
 * under a current-user registry key, and the blocked-folder list lives in blockedfolders.xml under
 * appPath. The email address and its verification state live in the local XML, reached through
 * AppManager. loadFromStorage must run first, because it creates the blocked list, sets appPath
 * and stores the AppManager that the email methods use.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using System.Windows.Forms;
using ObteZo;
using ExtendedWebBrowser2;
using System;
using System.Management;
using System.Security.Cryptography;

namespace mibeno
{
    public static class Options
    {
        /// <summary>
        /// These are milliseconds. setTransitionTime splits the three timing fields from one
        /// transition time, and getTransitionTime and saveToStorage add them back up. Until
        /// loadFromStorage runs, they total 4000 ms.
        /// </summary>
        public static int fadeInTime = 1000;
        public static int fadeOutTime = 1000;
        public static int pictureHoldTime = 2000;
        public static int inActivityTime = 3000;
        public static bool shuffle = true;
        public static bool displayUnamedImagesOnly = true;
        /// <summary>
        /// This is read from the registry on load and is never written by saveToStorage.
        /// </summary>
        public static string appPath;

        private static ObteZo.AppManager appManager;
        /// <summary>
        /// This is null until loadFromStorage runs; isBlockedPath and isBlockedDrive lock on it, so
        /// they need a load first.
        /// </summary>
        private static List<BlockableFolder> blockedFolders;

        /// <summary>
        /// Null means not yet read. After loadFromStorage it holds a valid address or an empty
        /// string, so getEmailAddress does not read again.
        /// </summary>
        private static String emailAddress = null;

        public static void saveToStorage()
        {
            RegistryKey softwareKey, appKey;

            softwareKey = Registry.CurrentUser;
            appKey = softwareKey.CreateSubKey("Software\\RalraRel\\Mibeno\\");
            // Only the total is kept, and a load splits it again 20/20/60, so fade and hold times
            // that were set separately are not preserved.
            appKey.SetValue("transitionTime", fadeInTime + fadeOutTime + pictureHoldTime, RegistryValueKind.DWord);
            appKey.SetValue("inActivityTime", inActivityTime, RegistryValueKind.DWord);
            appKey.SetValue("shuffle", shuffle ? 1 : 0, RegistryValueKind.DWord);
            appKey.SetValue("displayUnamedImagesOnly", displayUnamedImagesOnly ? 1 : 0, RegistryValueKind.DWord);
            appKey.Close();
        }

        /// <summary>
        /// Reads the registry settings, the email address and the blocked-folder list, and keeps
        /// appManager for the email methods. With debug set, appPath becomes the working directory
        /// instead of the registry value.
        /// </summary>
        public static void loadFromStorage(AppManager appManager, bool debug)
        {
            RegistryKey softwareKey, appKey;
            int transitionTime;

            blockedFolders = new List<BlockableFolder>();
            softwareKey = Registry.CurrentUser;
            appKey = softwareKey.CreateSubKey("Software\\RalraRel\\Mibeno\\");
            // A missing value gives 8000 ms, which becomes 8 s below and is split into 1600, 1600
            // and 4800 ms.
            transitionTime = (Int32)appKey.GetValue("transitionTime", 8000);
            inActivityTime = (int)appKey.GetValue("inActivityTime", inActivityTime);
            shuffle = (int)appKey.GetValue("shuffle", 1) == 1;
            displayUnamedImagesOnly = (int)appKey.GetValue("displayUnamedImagesOnly", 1) == 1;
            appPath = (String)appKey.GetValue("appPath", "c:\\program files\\ralrarel\\mibeno");
            appKey.Close();
            emailAddress = appManager.readLocalXML(appManager._xmlURI, "email");
            // Anything helper.isEmail rejects is stored as an empty string rather than kept.
            if (!helper.isEmail(emailAddress))
            {
                emailAddress = "";
            }

            Options.appManager = appManager;
            if (debug)
            {
                appPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
            }
            Options.setTransitionTime(transitionTime / 1000);

            XmlSerializer serializer = new XmlSerializer(typeof(List<BlockableFolder>));
            System.IO.TextReader reader = null;
            try
            {
                reader = new System.IO.StreamReader(appPath + "\\blockedfolders.xml");
                if (reader != null)
                {
                    blockedFolders = (List<BlockableFolder>)serializer.Deserialize(reader);
                    reader.Close();
                }
            }
            // No file, no folder yet (before the first install), or a file that can't be read:
            // the default blocks apply.
            catch (Exception)
            {
                blockedFolders.Add(new BlockableFolder(Resources.NetworkedDrives));
                blockedFolders.Add(new BlockableFolder(Resources.StorageDrives));
                blockedFolders.Add(new BlockableFolder(Resources.CDDrives));
            }
            finally
            {
                if (reader != null) reader.Close();
            }

        }


        /// <summary>
        /// Saves the blocked list to blockedfolders.xml under appPath and refreshes the running
        /// slideshow. A failed write is ignored and the refresh still happens, and the previous
        /// cursor is put back at the end.
        /// </summary>
        public static void BlockedFoldersChangedNotify()
        {
            Cursor temp = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            XmlSerializer serializer = new XmlSerializer(typeof(List<BlockableFolder>));
            System.IO.TextWriter writer = null;
            try
            {
                writer = new System.IO.StreamWriter(appPath + "\\blockedfolders.xml");
                if (writer != null)
                {
                    serializer.Serialize(writer, blockedFolders);
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (writer != null) writer.Close();
            }

            // The settings dialog run on its own (/c) has no slideshow to refresh.
            if (Mibeno.mainForm != null)
            {
                PictureList.Restart();
                Mibeno.mainForm.pictureListChanged();
            }
            Cursor.Current = temp;
        }

        public static List<BlockableFolder> getBlockedFolders()
        {
            return blockedFolders;
        }

        /// <summary>
        /// Returns true when the path lies under any entry marked blocked, matching by string
        /// prefix, case-sensitively.
        /// </summary>
        public static bool isBlockedPath(string path)
        {
            lock (blockedFolders)
            {
                // The trailing backslash makes C:\Photos match a blocked entry C:\Photos\ and
                // keeps C:\Photos2 from matching it.
                if (!path.EndsWith("\\"))
                {
                    path += "\\";
                }
                foreach (BlockableFolder bf in blockedFolders)
                {
                    if (bf.blocked && path.StartsWith(bf.folder))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whole drives: a blocked networked, storage or CD entry blocks every drive of the
        /// matching DriveType.
        /// </summary>
        public static bool isBlockedDrive(DriveInfo di)
        {
            // A drive that is not ready, such as an empty CD drive, counts as blocked.
            if (!di.IsReady)
            {
                return true;
            }
            lock (blockedFolders)
            {
                foreach (BlockableFolder bf in blockedFolders)
                {
                    if (bf.isNetworked() && di.DriveType == DriveType.Network && bf.blocked)
                    {
                        return true;
                    }
                    if (bf.isStorage() && di.DriveType == DriveType.Removable && bf.blocked)
                    {
                        return true;
                    }
                    if (bf.isCDDrive() && di.DriveType == DriveType.CDRom && bf.blocked)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits a whole-second time into 20% fade-in, 20% fade-out and 60% hold, in milliseconds;
        /// 8 s gives 1600, 1600 and 4800.
        /// </summary>
        public static void setTransitionTime(int transitionTimeSecs)
        {
            float tt = transitionTimeSecs * 1000;
            fadeInTime = (int)(tt * 0.2);
            fadeOutTime = (int)(tt * 0.2);
            pictureHoldTime = (int)(tt * 0.6);
        }

        /// <summary>
        /// Returns the sum in whole seconds by integer division: 1600 + 1600 + 4800 = 8000 gives 8.
        /// </summary>
        public static int getTransitionTime()
        {
            return (fadeInTime + fadeOutTime + pictureHoldTime) / 1000;
        }

        public static void setMibenoActiveScreenSaver()
        {
            RegistryKey registryKey;
            registryKey = Registry.CurrentUser;
            registryKey = registryKey.CreateSubKey("Control Panel\\Desktop");
            // Stored as a string. isMibenoActiveScreenSaver matches only the "SYSTEM32\PHOTEL"
            // part, compared case-insensitively.
            registryKey.SetValue("scrnsave.exe", "C:\\WINDOWS\\system32\\PHOTEL~1.SCR");
            // This is written as the string "1", which is the form isMibenoActiveScreenSaver
            // compares against.
            registryKey.SetValue("ScreenSaveActive", "1");
            registryKey.Close();
        }

        /// <summary>
        /// Returns true only when the screensaver path contains SYSTEM32\PHOTEL in any letter case
        /// and ScreenSaveActive is exactly "1"; missing values default to empty and "0" and fail.
        /// </summary>
        public static bool isMibenoActiveScreenSaver()
        {
            RegistryKey registryKey;
            string screenSaveApp, screenSaveActive;

            registryKey = Registry.CurrentUser;
            registryKey = registryKey.OpenSubKey("Control Panel\\Desktop");
            screenSaveApp = (string)registryKey.GetValue("scrnsave.exe", "");
            screenSaveActive = (string)registryKey.GetValue("ScreenSaveActive", "0");
            bool active = screenSaveActive.Equals("1");
            registryKey.Close();
            if (screenSaveApp.ToUpper().Contains("SYSTEM32\\PHOTEL"))
            {
                if (active)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the address lazily from the local XML when the field is null; a result starting
        /// with ERROR is treated as no address, and null is returned.
        /// </summary>
        public static string getEmailAddress()
        {
            if (Options.emailAddress == null)
            {
                Options.emailAddress = appManager.readLocalXML(Options.appManager._xmlURI, "email");
                if (Options.emailAddress.StartsWith("ERROR"))
                {
                    Options.emailAddress = null;
                }
            }
            return Options.emailAddress;
        }

        /// <summary>
        /// Returns true only when the address differs from the stored one. A change resets
        /// verification to Unrequested; then, when appManager.isAlive() holds, it sends a
        /// verification mail and marks the state Requested.
        /// </summary>
        public static bool setEmailAddress(String emailAddress)
        {
            if (!Options.emailAddress.Equals(emailAddress))
            {
                Options.emailAddress = emailAddress;
                Options.appManager.createXMLnode(Options.appManager._xmlURI, "email", emailAddress);
                Options.appManager.createXMLnode(Options.appManager._xmlURI, "emailveificationstate", "Unrequested");
                if (Options.appManager.isAlive())
                {
                    Options.appManager.sendVerifyEmail(emailAddress);
                    Options.appManager.createXMLnode(Options.appManager._xmlURI, "emailveificationstate", "Requested");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resends verification for the address stored in the local XML, not the one in the field;
        /// it does nothing when isAlive is false.
        /// </summary>
        public static void reVerifyEmail()
        {
            if (Options.appManager.isAlive())
            {
                String email = Options.appManager.readLocalXML(Options.appManager._xmlURI, "email");
                Options.appManager.sendVerifyEmail(email);
                Options.appManager.createXMLnode(Options.appManager._xmlURI, "emailveificationstate", "Requested");
            }
        }

        /// <summary>
        /// Reads only the stored state, without contacting anything; only Verified counts.
        /// </summary>
        public static bool isEmailVerified()
        {
            String emailVerificationState = Options.appManager.readLocalXML(Options.appManager._xmlURI, "emailveificationstate");
            return emailVerificationState.Equals("Verified");
        }

        /// <summary>
        /// Moves verification one step per call. Unrequested sends the mail and becomes Requested,
        /// and Requested asks appManager.checkEmailVerified and becomes Verified on a reply
        /// starting with Validated. Either step is skipped when isAlive is false, and an address
        /// that is not a valid email returns false at once.
        /// </summary>
        public static bool checkEmailVerified()
        {
            String emailVerificationState = Options.appManager.readLocalXML(Options.appManager._xmlURI, "emailveificationstate");
            String email = Options.appManager.readLocalXML(Options.appManager._xmlURI, "email");
            if (!helper.isEmail(email))
            {
                return false;
            }
            if (emailVerificationState.Equals("Unrequested"))
            {
                if (Options.appManager.isAlive())
                {
                    Options.appManager.sendVerifyEmail(email);
                    Options.appManager.createXMLnode(Options.appManager._xmlURI, "emailveificationstate", "Requested");
                }
            }
            else if (emailVerificationState.Equals("Requested"))
            {
                if (Options.appManager.isAlive())
                {
                    if (Options.appManager.checkEmailVerified(email).StartsWith("Validated"))
                    {
                        Options.appManager.createXMLnode(Options.appManager._xmlURI, "emailveificationstate", "Verified");
                    }
                }
            }
            return Options.isEmailVerified();
        }
    }
}
