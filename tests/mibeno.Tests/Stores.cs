using System;
using System.IO;
using ObteZo;
using Xunit;

namespace mibeno.Tests
{
    static class Stores
    {
        /// <summary>
        /// A freshly installed local store in a folder of its own, talking to the service at
        /// serviceUrl; it becomes the program's store, as Mibeno.Main makes it.
        /// </summary>
        public static AppManager New(string serviceUrl)
        {
            string windir = Path.Combine(Path.GetTempPath(), "store" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(windir);
            Environment.SetEnvironmentVariable("windir", windir);
            AppManager store = new AppManager(Resources.appmanagerVersion);
            store.webServiceUrl = serviceUrl;
            store.webServiceImageUrl = Webmailer.FtpUrl;
            Assert.StartsWith("Created", store.initialliseInstallation());
            Mibeno.appManager = store;
            return store;
        }
    }
}
