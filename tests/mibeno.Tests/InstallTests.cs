/*
 * Runs the installer twice into a throwaway windir, answering its windows on the X display. It
 * then reads the store, the registry path and the screen-saver setting back in this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using ObteZo;
using Xunit;

namespace mibeno.Tests
{
    public class InstallTests
    {
        [Fact]
        public void InstallCreatesTheStoreAndMakesMibenoTheScreenSaverTwice()
        {
            // A new folder per test keeps stores left by earlier tests out of the install.
            string windir = Path.Combine(Path.GetTempPath(), "install" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(windir);
            // The second run checks that installing over an existing store still goes through the
            // same windows and exits with code 0.
            for (int run = 0; run < 2; run++)
            {
                Process install = Desktop.Start(windir, "/install");
                Desktop.Keys("Promotional Code", "Escape");
                Desktop.Keys(Resources.messageBoxTitle, "Return");
                // The click lands at a fixed point inside the welcome window before Return
                // confirms it.
                Desktop.Click("Welcome to Mibeno", 20, 126);
                Desktop.Keys("Welcome to Mibeno", "Return");
                Assert.True(install.WaitForExit(20000));
                Assert.Equal(0, install.ExitCode);
            }

            // windir is set before the AppManager is built, so the store it reads is the installed
            // one.
            Environment.SetEnvironmentVariable("windir", windir);
            AppManager store = new AppManager(Resources.appmanagerVersion);
            Assert.Equal("Trial", store.readLocalXML(store._xmlURI, "licence_type"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\RalraRel\\Mibeno\\"))
            {
                Assert.Equal(Desktop.BinFolder + Path.DirectorySeparatorChar, key.GetValue("appPath"));
            }
            Assert.True(Options.isMibenoActiveScreenSaver());
        }
    }
}
