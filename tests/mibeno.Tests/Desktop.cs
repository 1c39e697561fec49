using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace mibeno.Tests
{
    /// <summary>
    /// Runs mibeno.exe as a user would, and types into its windows with xdotool on the test's
    /// X display.
    /// </summary>
    static class Desktop
    {
        public static string BinFolder = Path.GetDirectoryName(typeof(Desktop).Assembly.Location);

        public static Process Start(string windir, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "mibeno.exe " + String.Join(" ", args));
            info.WorkingDirectory = BinFolder;
            info.UseShellExecute = false;
            info.EnvironmentVariables["windir"] = windir;
            info.EnvironmentVariables["SystemRoot"] = windir;
            return Process.Start(info);
        }

        public static string Xdotool(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>Waits for a visible window with exactly this title and focuses it.</summary>
        public static string Focus(string title)
        {
            string window = Xdotool("search --sync --onlyvisible --name '^" + title + "$'").Split('\n')[0];
            Thread.Sleep(500);
            Xdotool("windowfocus --sync " + window);
            return window;
        }

        /// <summary>Clicks at a point of the window with this title.</summary>
        public static void Click(string title, int x, int y)
        {
            Xdotool("mousemove --window " + Focus(title) + " " + x + " " + y + " click 1");
            Thread.Sleep(200);
        }

        /// <summary>Types the keys into the window with this title.</summary>
        public static void Keys(string title, params string[] keys)
        {
            Focus(title);
            foreach (string key in keys)
            {
                Xdotool("key --clearmodifiers " + key);
                Thread.Sleep(200);
            }
        }

        /// <summary>Pumps this thread's messages for a while, so forms and timers run.</summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
