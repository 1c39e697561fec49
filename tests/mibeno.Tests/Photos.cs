using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace mibeno.Tests
{
    /// <summary>Photo files in the test home folder, and a fresh start of the photo scan.</summary>
    static class Photos
    {
        public static string Home = Environment.GetEnvironmentVariable("HOME");

        /// <summary>Writes a photo of the given size under the home folder; returns its path.</summary>
        public static string Make(string relativePath, int width = 400, int height = 300)
        {
            string path = Path.Combine(Home, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(Brushes.SteelBlue, 0, 0, width / 2, height);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        /// <summary>A fresh set of photos: the Pictures, Desktop and Documents folders hold only these.</summary>
        public static void Clear()
        {
            foreach (string folder in new[] { "Pictures", "Desktop", "Documents" })
            {
                string path = Path.Combine(Home, folder);
                if (Directory.Exists(path)) Directory.Delete(path, true);
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Blocks every folder and file of the machine beside the way down to the home folder, so that the
        /// scan of the drives finds only the test's photos.
        /// </summary>
        public static void KeepScanAtHome()
        {
            string folder = Path.GetFullPath(Home);
            while (Path.GetDirectoryName(folder) != null)
            {
                string parent = Path.GetDirectoryName(folder);
                foreach (string sibling in Directory.GetFileSystemEntries(parent))
                {
                    if (sibling != folder)
                    {
                        string end = Directory.Exists(sibling) ? Path.DirectorySeparatorChar.ToString() : "";
                        Options.getBlockedFolders().Add(new BlockableFolder(sibling + end));
                    }
                }
                folder = parent;
            }
        }

        /// <summary>
        /// Lets the scan run again after an earlier test's main window ended it, from the newest
        /// photo as in a fresh process.
        /// </summary>
        public static void Revive()
        {
            Type pictureList = typeof(Options).Assembly.GetType("mibeno.PictureList");
            pictureList.GetField("alive", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            pictureList.GetField("photoIndex", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }
    }
}
