/*
 * Exercises the encrypted local store through AppManager: each test gets a freshly installed store
 * in a temporary folder from Stores.New, with the service address set to a loopback port 1 URL.
 * The tests check that the file on disk doesn't show its content in plain text, that counters add
 * points until the trial expires, and that nodes can be added, updated and cleared.
 */
using System;
using System.IO;
using ObteZo;
using Xunit;

namespace mibeno.Tests
{
    /// <summary>The encrypted local store: install, counters, points and trial expiry.</summary>
    public class StoreTests
    {
        [Fact]
        public void InstalledStoreIsEncryptedAndReadsBack()
        {
            AppManager store = Stores.New("http://127.0.0.1:1/offline");
            // The store file must not contain this word as plain text, even though readLocalXML
            // reads its values back.
            Assert.DoesNotContain("datastore", File.ReadAllText(store._xmlURI));
            Assert.Equal("Trial", store.readLocalXML(store._xmlURI, "licence_type"));
            Assert.Equal("100", store.readLocalXML(store._xmlURI, "points_buy"));
            // Installing a second time into the same folder is refused rather than overwriting the
            // existing store.
            Assert.StartsWith("ERROR: file exists", store.initialliseInstallation());
        }

        [Fact]
        public void CountersAddPointsUntilTheTrialExpires()
        {
            AppManager store = Stores.New("http://127.0.0.1:1/offline");
            Assert.Equal("1", store.updateUsageCounter("Rotations", 1));
            Assert.Equal("2", store.updateUsageCounter("Renames", 2));
            Assert.Equal("1", store.updateUsageCounter("Recommend", 1));
            // The expected total is 1 + 10 - 3 = 8.
            Assert.Equal(1 + 2 * 5 - 3, store.getTotalPoints());
            Assert.StartsWith("YES", store.featureAvailable("Renames"));
            Assert.Equal("OK:", store.licenceExpired());

            // Adding 46 Deletes ends the trial on points, and the store also rewrites
            // licence_type.
            Assert.Equal("Expired: Points", store.updateUsageCounter("Deletes", 46));
            Assert.Equal("Trial Expired", store.readLocalXML(store._xmlURI, "licence_type"));
            Assert.Equal("Expired:", store.licenceExpired());
        }

        [Fact]
        public void CreateNodeAddsUpdatesAndClears()
        {
            AppManager store = Stores.New("http://127.0.0.1:1/offline");
            // Reading a node that doesn't exist yields an ERROR-prefixed string rather than
            // throwing.
            Assert.StartsWith("ERROR", store.readLocalXML(store._xmlURI, "giftemail"));
            Assert.Equal("OK: node giftemail created", store.createXMLnode(store._xmlURI, "giftemail", "a@example.com"));
            Assert.Equal("OK: node giftemail updated", store.createXMLnode(store._xmlURI, "giftemail", "b@example.com"));
            Assert.Equal("b@example.com", store.readLocalXML(store._xmlURI, "giftemail"));
            // Passing null keeps the node but leaves it empty.
            store.createXMLnode(store._xmlURI, "giftemail", null);
            Assert.Equal("", store.readLocalXML(store._xmlURI, "giftemail"));
        }
    }
}
