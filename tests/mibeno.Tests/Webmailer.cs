/*
 * Runs the Python webmailer script as a child process on fixed loopback HTTP and FTP ports, with a
 * data folder unique to each instance. The constructor polls the ping endpoint until the server
 * answers, and tests then drive it through the test-only POST endpoints. The mails and uploads it
 * writes are read back from the data folder. Dispose stops the process before deleting that
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace mibeno.Tests
{
    /// <summary>
    /// The webmailer stand-in of stubs/webmailer, started on loopback ports of the tests' own with
    /// a fresh data folder.
    /// </summary>
    sealed class Webmailer : IDisposable
    {
        public const string Url = "http://127.0.0.1:18765/register/webmailer.asp";
        public const string FtpUrl = "ftp://127.0.0.1:12121";
        public readonly string Data = Path.Combine(Path.GetTempPath(), "webmailer" + Guid.NewGuid().ToString("N"));
        readonly Process process;

        public Webmailer()
        {
            // The script path climbs five folders up from the test binaries to reach the stubs
            // folder.
            string script = Path.GetFullPath(Path.Combine(Desktop.BinFolder, "../../../../../stubs/webmailer/webmailer.py"));
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3",
                "\"" + script + "\" --data \"" + Data + "\" --http-port 18765 --ftp-port 12121");
            // Shell execution is turned off so the interpreter is started directly with these
            // arguments.
            info.UseShellExecute = false;
            process = Process.Start(info);
            // This waits at most 100 tries of 100 ms, about ten seconds, and goes on without an
            // error if the server never answers.
            for (int i = 0; i < 100 && Post("/test/ping", "") == null; i++)
            {
                Thread.Sleep(100);
            }
        }

        static string Post(string path, string form)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return client.UploadString("http://127.0.0.1:18765" + path, form);
                }
            }
            catch (WebException e)
            {
                // It returns null only when no HTTP response arrived at all, such as a refused
                // connection, and an empty string for an HTTP error status, so the ping loop waits
                // only while nothing is listening.
                return e.Response == null ? null : "";
            }
        }

        /// <summary>Marks the latest receipt key of its kind paid, as only a test may.</summary>
        public void MarkPaid(bool gift)
        {
            Post("/test/paid", gift ? "gift=1" : "");
        }

        public string[] Mails(string kind)
        {
            string outbox = Path.Combine(Data, "outbox");
            if (!Directory.Exists(outbox)) return new string[0];
            // Mails of one kind are matched by their file-name suffix and returned in file-name
            // order.
            return Directory.GetFiles(outbox, "*-" + kind + ".txt").OrderBy(f => f).Select(File.ReadAllText).ToArray();
        }

        /// <summary>Opens the link of the last verification mail, as the user would.</summary>
        public void OpenVerificationLink()
        {
            // Last throws if no verification mail has been written yet.
            string link = Regex.Match(Mails("verify").Last(), @"http://127\.0\.0\.1:18765/verify\?\S+").Value;
            new WebClient().DownloadString(link);
        }

        public string[] Uploads()
        {
            string uploads = Path.Combine(Data, "uploads");
            return Directory.Exists(uploads) ? Directory.GetFiles(uploads) : new string[0];
        }

        public void Dispose()
        {
            // Waiting for the exit lets the data folder be deleted without the server still using
            // it.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Data, true);
        }
    }
}
