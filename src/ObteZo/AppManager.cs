/*
 * Keeps a per-installation XML datastore on disk and talks to a remote web service through XML
 * packets. The datastore holds usage counters, licence state and settings, and is optionally
 * passed through rc4encrypt keyed on this machine's adapter address, then base64-wrapped. Every
 * local read or write goes through readLocalXML or updateLocalXML, and each call reloads, decodes
 * and rewrites the whole file. Remote calls follow one pattern: set instance fields that act as
 * parameters, let makeXMLPacket build a packet that also copies several datastore nodes, post it
 * with sendXML, and read the first message element of the reply. Failures come back as strings
 * starting with "ERROR:" rather than as exceptions. An image upload is two calls: uploadImage
 * reserves a unique name, then upload() sends the file over FTP and reports progress through
 * public fields.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Management;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Security;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace ObteZo
{
  public class AppManager
  {
    public string AppManagerVersion = "0.16";

    /// <summary>
    /// Holds only the bare file name, set by initialliseInstallation for its status text; every
    /// read and write uses _xmlURI instead.
    /// </summary>
    private string xmlFilename;

    /// <summary>
    /// If windir is unset this is null, and string concatenation then treats it as empty, so the
    /// datastore path starts at "/".
    /// </summary>
    private string xmlFolder = Environment.GetEnvironmentVariable("windir");
    private string fn = "noeletohp";

    /// <summary>
    /// Last result produced by initialliseInstallation, which also returns it.
    /// </summary>
    private string status;

    /// <summary>
    /// Key for the datastore encryption, so the same value must be in place when a file is written
    /// and when it is read back. If the lookup throws, the constructors store the error text here
    /// and that text becomes the key.
    /// </summary>
    private string MACaddress = "";

    /// <summary>
    /// Full datastore path built by the versioned constructors; with the parameterless constructor
    /// it stays null, and every datastore call then returns an ERROR string from the failed
    /// StreamReader.
    /// </summary>
    public string _xmlURI;
    private string _versionNumber;

    /// <summary>
    /// These exact strings are written to and compared against the licence_type node, so any change
    /// must match data already stored in existing datastores.
    /// </summary>
    private const string LICENSE_TYPE_TRIAL = "Trial";
    private const string LICENSE_TYPE_FULL = "Licenced";
    private const string LICENSE_TYPE_TRIAL_EXPIRED = "Trial Expired";
    private const string LICENSE_TYPE_FULL_EXPIRED = "Licenced Expired";
    /// <summary>
    /// Weights for the trial points sum used by trialExpired and getTotalPoints. With 10 rotations,
    /// 4 renames, 3 deletes and 2 recommends the sum is 10 + 20 + 6 - 6 = 30; recommends lower the
    /// total, so it can go below zero.
    /// </summary>
    private const long POINTS_ROTATE = 1; 
    private const long POINTS_RENAME = 5;  
    private const long POINTS_DELETE = 2;
    private const long POINTS_RECOMMEND = -3;


    /// <summary>
    /// Carries getPrice's argument into the Price packet, because makeXMLPacket takes only the
    /// option name.
    /// </summary>
    private string m_currencyCode;
    /// <summary>
    /// Carries getPointLimits' argument into the Points packet for the same reason.
    /// </summary>
    private string m_pointsParameter;

    /// <summary>
    /// Together with XML_START and XML_END, these wrap every outgoing packet built by
    /// makeXMLPacket.
    /// </summary>
    private const string XML_HEADER = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n";
    private const string XML_START = "<mibeno><service>\r\n";
    private const string XML_END = "</service></mibeno>";

    /// <summary>
    /// The constructors choose between the plain and the secure endpoint; the secure one is the
    /// default.
    /// </summary>
    private const string WEB_SERVICE_URL = "http://www.register-host.example/register/webmailer.asp";
    private const string WEB_SERVICE_URL_SECURE = "https://www.register-host.example/register/webmailer.asp";
    private const string WEB_SERVICE_IMAGE_URL = "ftp://ftp.register-host.example";

    private const string FTP_USERNAME = "mibeno";
    private const string FTP_PASSWORD = "FTP_PASSWORD_PLACEHOLDER";

    /// <summary>
    /// Must match how the datastore file was written: a plain file read with this set fails in
    /// base64Decode, and an encoded file read without it fails in LoadXml. Both failures come back
    /// as ERROR strings.
    /// </summary>
    public bool EncryptXMLStore = true;

    /// <summary>
    /// Replaced by sendCC before a Creditcard packet is built. After makeXMLPacket runs, it holds
    /// the encoded card fields.
    /// </summary>
    private creditcard m_ccard = new creditcard();
    /// <summary>
    /// Replaced by expressCheckout before the Paypal packet is built.
    /// </summary>
    private paypalExpress m_paypalExpress = new paypalExpress();

    /// <summary>
    /// Sent in the Creditcard, Paypal and itelebillURL packets; each call that takes liveOrTest
    /// overwrites it, and the value persists for later packets.
    /// </summary>
    public string paymentGatewayMode = "TEST";

    /// <summary>
    /// Set by sendXML before posting, even when the post then fails.
    /// </summary>
    public string lastXMLSent;
    /// <summary>
    /// Set by sendXML only when a response body was read, so after a failure it still holds the
    /// previous reply.
    /// </summary>
    public string lastXMLreceived;

    public string webServiceUrl;
    public string webServiceImageUrl = WEB_SERVICE_IMAGE_URL;

    /// <summary>
    /// When false, installXmlFile2 refuses to replace an existing datastore and returns an ERROR
    /// string instead.
    /// </summary>
    public bool AllowLocalXMLOverwrite;
    /// <summary>
    /// Shared between uploadImage and upload; upload sets uploadFinished to true last, after the
    /// progress and error fields.
    /// </summary>
    public bool uploadFinished;
    public string uploadProgress;
    public string uploadFileErrors;
    public string uploadFilename;
    public string uploadUniqueFilename;

    /// <summary>
    /// Parameters for makeXMLPacket, filled by the send methods just before a packet is built. They
    /// keep their values between calls, so packets that read fields their caller did not set send
    /// whatever an earlier call left.
    /// </summary>
    public string	emailTo;
    public string	emailFrom;
    public string	emailSubject;
    public string	emailBody;
    public string	emailImage;

    #region constructors
    /// <summary>
    /// Leaves _xmlURI, _versionNumber and webServiceUrl null and MACaddress empty, so datastore and
    /// web calls made on such an instance return ERROR strings.
    /// </summary>
    public AppManager()
    {
    }
    /// <summary>
    /// Every dot in the version becomes "v", so version "1.2" puts "1v2" into the file name; each
    /// version therefore gets its own datastore file.
    /// </summary>
    public AppManager(string versionNumber)
    {
      _xmlURI = xmlFolder + "/" + fn + Regex.Replace(versionNumber, @"\.", "v") + ".xml";
      _versionNumber = versionNumber;
      webServiceUrl = WEB_SERVICE_URL_SECURE;

      try
      {
        // Read once here so the key exists before any datastore access; a failure is kept as text
        // instead of stopping construction.
        MACaddress = GetMACAddress();
      }
      catch (Exception ex1)
      {
        MACaddress = "ERROR: " + ex1.Message;
      }
    }
    /// <summary>
    /// Same as the single-argument constructor, except that secure picks between the https and the
    /// http endpoint.
    /// </summary>
    public AppManager(string versionNumber, bool secure)
    {
      _xmlURI = xmlFolder + "/" + fn + Regex.Replace(versionNumber, @"\.", "v") + ".xml";
      _versionNumber = versionNumber;
      if (secure)
      {
        webServiceUrl = WEB_SERVICE_URL_SECURE;
      }
      else
      {
        webServiceUrl = WEB_SERVICE_URL;
      }

      try
      {
        MACaddress = GetMACAddress();
      }
      catch (Exception ex1)
      {
        MACaddress = "ERROR: " + ex1.Message;
      }

    }
    #endregion

    //Local datastore
    public string initialliseInstallation()
    {
      // Creates the datastore for this version. It returns a "Created ..." message on success
      // rather than "OK:", so callers must test for the ERROR prefix.
      xmlFilename =    fn	+ Regex.Replace(_versionNumber, @"\.", "v") + ".xml";
      try
      {
        // Refreshes the key right before the file is written, so the encoding matches the adapter
        // found at install time.
        MACaddress = GetMACAddress();
        // installXmlFile2 returns exactly "OK:" on success; any other text skips the remaining
        // steps and becomes the result.
        status = installXmlFile2(_xmlURI, _versionNumber);
        if (status == "OK:")
        {
          // Writing licence_type again makes a full decode, parse and re-encode pass over the new
          // file, so a key or format mismatch shows up here and not on first use.
          status = updateLocalXML(_xmlURI, "licence_type",LICENSE_TYPE_TRIAL);
        }
        if (status == "OK:")
        {
          status = "Created " + xmlFolder + "/" + xmlFilename + " MAC:" + MACaddress + " Encryption: " + EncryptXMLStore.ToString();
        }
      }
      catch (Exception ex1)
      {
        status = "ERROR: " + ex1.Message;
      }
      return status;
    }

    /// <summary>
    /// Adds howmany to the stored counter named by myCounter and returns the new total as text. For
    /// example, with number_of_rotations at "4" and howmany 3, "7" is stored and returned. For a
    /// trial, a trialExpired result other than "OK:" replaces the total. An unrecognised counter
    /// name changes nothing and yields "0". A negative howmany lowers the counter. Empty or
    /// non-numeric stored text makes long.Parse throw, and the caught error is returned.
    /// </summary>
    public string updateUsageCounter(string myCounter, int howmany)
    {
      long counter = 0;
      string result = "OK:";
      string expired = null;
      try
      {
        string trialStatusOnEntry = LICENSE_TYPE_TRIAL;
        // A failed read returns ERROR text, which the check below turns into Trial.
        trialStatusOnEntry = readLocalXML(_xmlURI, "licence_type");
        // Only Licenced skips the trial check. Expired types and unreadable values fall back to
        // Trial, so trialExpired runs again on every update.
        if (trialStatusOnEntry != LICENSE_TYPE_TRIAL && trialStatusOnEntry != LICENSE_TYPE_FULL)
        {
          trialStatusOnEntry = LICENSE_TYPE_TRIAL;
        }
        switch (myCounter)
        {
          case "Starts":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_application_starts")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_application_starts", counter.ToString());
            break;
          case "Rotations":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_rotations")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_rotations", counter.ToString());
            break;
          case "Emails":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_emails")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_emails", counter.ToString());
            break;
          case "Prints":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_prints")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_prints", counter.ToString());
            break;
          case "Renames":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_renames")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_renames", counter.ToString());
            break;
          case "Recommend":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_recommend")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_recommend", counter.ToString());
            break;
          case "Deletes":
            counter = long.Parse(readLocalXML(_xmlURI, "number_of_deletes")) + howmany;
            result = updateLocalXML(_xmlURI, "number_of_deletes", counter.ToString());
            break;
        }
        // When updateLocalXML fails, its ERROR text is returned and the expiry check is skipped.
        if (result == "OK:")
        {
          result = counter.ToString();
          //if it is a trial, calculate if it has expired
          if (trialStatusOnEntry == LICENSE_TYPE_TRIAL)
          {
            expired = trialExpired();
            if (expired != "OK:")
            {
              result = expired;
            }
          }
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Returns "YES: feature X available" only when the stored flag is exactly "Yes". Any other
    /// stored value, or ERROR text from the read, is returned unchanged, and an unrecognised
    /// feature name returns "OK:", so callers must test for the "YES:" prefix.
    /// </summary>
    public string featureAvailable(string myFeature)
    {
      string result = "OK:";
      try
      {
        string trialStatusOnEntry = LICENSE_TYPE_TRIAL;
        trialStatusOnEntry = readLocalXML(_xmlURI, "licence_type");
        if (trialStatusOnEntry != LICENSE_TYPE_TRIAL && trialStatusOnEntry != LICENSE_TYPE_FULL)
        {
          trialStatusOnEntry = LICENSE_TYPE_TRIAL;
        }
        switch (myFeature)
        {
          case "Starts":
            result = readLocalXML(_xmlURI, "starts_allowed");
            break;
          case "Rotations":
            result = readLocalXML(_xmlURI, "rotations_allowed");
            break;
          case "Emails":
            result = readLocalXML(_xmlURI, "emails_allowed");
            break;
          case "Prints":
            result = readLocalXML(_xmlURI, "prints_allowed");
            break;
          case "Renames":
            result = readLocalXML(_xmlURI, "renames_allowed");
            break;
        }
        if (result == "Yes")
        {
          result = "YES: feature " + myFeature + " available";
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
    /// <summary>
    /// Gives the licence state: "OK:" while valid, "Expired:" or "Expired: Points" when not, or
    /// ERROR text. Trial and unrecognised types, including ERROR text from the read, go through
    /// trialExpired. The two expired types return "Expired:" without further checks. Licenced
    /// expires one year after last_renewal_date; an empty or unparsable date makes DateTime.Parse
    /// throw, and the result is an ERROR string.
    /// </summary>
    public string licenceExpired()
    {
      string result = "OK:";
      try
      {
        string trialStatusOnEntry = LICENSE_TYPE_TRIAL;
        trialStatusOnEntry = readLocalXML(_xmlURI, "licence_type");
        string nextRenewaDate;
        switch (trialStatusOnEntry)
        {
          case LICENSE_TYPE_TRIAL:
            result = trialExpired();
            break;
          case LICENSE_TYPE_TRIAL_EXPIRED:
            result = "Expired:";
            break;
          case LICENSE_TYPE_FULL:
            nextRenewaDate = readLocalXML(_xmlURI, "last_renewal_date");
            DateTime r = DateTime.Parse(nextRenewaDate);
            // A full licence stays valid until exactly one year after the stored renewal date,
            // compared with local time.
            if (DateTime.Parse(readLocalXML(_xmlURI, "last_renewal_date")).AddYears(1) < DateTime.Now)
            {
              result = "Expired:";
            }
            break;

          case LICENSE_TYPE_FULL_EXPIRED:
            result = "Expired:";
            break;
          default:
            result = trialExpired();
            break;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Decides whether the trial's points have reached the limit. Once the last poll is more than a
    /// day old and the server answers a heartbeat, both limits are fetched; getPointLimits writes
    /// them into the datastore, and the poll time is then stamped. The points sum is always
    /// computed from stored counters against the stored points_buy. On reaching the limit it
    /// returns "Expired: Points" and permanently sets licence_type to Trial Expired.
    /// </summary>
    public string trialExpired()
    {
      string result = "OK:";
      long points = 0;
      long rotations = 0;
      long deletes = 0 ;
      long recommends = 0;
      long renames = 0;
      long pointlimit = 0;
      try
      {
        // The installed datastore starts last_server_poll ten days back, so the first check always
        // tries the server. The date is written with DateTime.Now.ToString and read with
        // DateTime.Parse, both in the current culture.
        if (DateTime.Parse(readLocalXML(_xmlURI, "last_server_poll")).AddDays(1) < DateTime.Now)
        {
          if (isAlive())
          {
            // If the server answer is ERROR text, long.Parse throws. The whole check then returns
            // ERROR, and the poll time is not updated, so the next call tries again.
            pointlimit = long.Parse(getPointLimits("points_buy"));
            long recommendlimit = long.Parse(getPointLimits("points_recommend"));
 			 // Stamped only after both limits were fetched, which holds off the next server poll
 			 // for a day.
 			 updateLocalXML(_xmlURI, "last_server_poll", DateTime.Now.ToString());
          }
        }
        rotations = long.Parse(readLocalXML(_xmlURI, "number_of_rotations"));
        renames = long.Parse(readLocalXML(_xmlURI, "number_of_renames"));
        deletes = long.Parse(readLocalXML(_xmlURI, "number_of_deletes"));
        recommends = long.Parse(readLocalXML(_xmlURI, "number_of_recommend"));
        // The limit compared is the stored one, which getPointLimits has just updated when the
        // poll ran, so the fetched value and the stored value agree.
        pointlimit = long.Parse(readLocalXML(_xmlURI, "points_buy"));
        points = rotations + (renames * POINTS_RENAME) + (deletes * POINTS_DELETE) + (recommends * POINTS_RECOMMEND);
        // The limit is inclusive: with points_buy at 100, a sum of exactly 100 already expires the
        // trial.
        if (points >= pointlimit)
        {
          result = "Expired: Points";
        }
        if (result.StartsWith("Expired:"))
        {
          updateLocalXML(_xmlURI, "licence_type",LICENSE_TYPE_TRIAL_EXPIRED);
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }

      return result;
    }

   /// <summary>
   /// Uses the same weighted sum as trialExpired, but never contacts the server and never changes
   /// licence_type. Any read or parse failure gives -1.
   /// </summary>
   public long getTotalPoints()
    {
      long totalpoints = 0;
      long rotations = 0;
      long deletes = 0 ;
      long recommends = 0;
      long renames = 0;
      try
      {
        rotations = long.Parse(readLocalXML(_xmlURI, "number_of_rotations"));
        renames = long.Parse(readLocalXML(_xmlURI, "number_of_renames"));
        deletes = long.Parse(readLocalXML(_xmlURI, "number_of_deletes"));
        recommends = long.Parse(readLocalXML(_xmlURI, "number_of_recommend"));
        totalpoints = rotations + (renames * POINTS_RENAME) + (deletes * POINTS_DELETE) + (recommends * POINTS_RECOMMEND);
      }
      catch (Exception ex1)
      {
 	      string result = "ERROR: " + ex1.Message;
        totalpoints = -1;
      }
      return totalpoints;
    }	  

 //Remote webmailer
    public string checkPayments()
    {
      // Asks the server whether a payment was recorded. On "Payment received" it copies seven
      // licence fields from the reply into the datastore, one at a time. A missing tag makes
      // elements[0] null, and the exception stops the copy with the fields before it already
      // stored. Only the status of the last write decides whether "Payment received" is returned.
      // If sendXML returned ERROR text, LoadXml throws, so the caller sees an XML parse message
      // instead of the network error.
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      try
      {
        xml = makeXMLPacket("Payments");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        if (response == "Payment received")
        {
          elements = resp.GetElementsByTagName("licence_type");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "licence_type", response);
          elements = resp.GetElementsByTagName("licence_code");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "licence_code", response);
          elements = resp.GetElementsByTagName("installation_id");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "installation_id", response);
          elements = resp.GetElementsByTagName("receipt_key");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "receipt_key", response);
          elements = resp.GetElementsByTagName("next_renewal_date");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "next_renewal_date", response);
          elements = resp.GetElementsByTagName("last_renewal_date");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "last_renewal_date", response);
          elements = resp.GetElementsByTagName("last_payment_method");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "last_payment_method", response);
          if (result == "OK:")
          {
            result = "Payment received";
          }
        }
        else
        {
          result = response;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Asks the server about a gift payment. Nothing is written locally; the first message element
    /// of the reply is returned as is, and "Gift payment received" marks success.
    /// </summary>
    public string checkGiftPayments()
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      try
      {
        xml = makeXMLPacket("Gift payments");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        if (response == "Gift payment received")
        {
          if (result == "OK:")
          {
            result = "Gift payment received";
          }
        }
        else
        {
          result = response;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Treats any heartbeat result not starting with "ERROR" as reachable. A reply message shorter
    /// than five characters makes Substring throw, and that exception reaches the caller.
    /// </summary>
    public bool isAlive()
    {
      if (heartbeat().Substring(0, 5) != "ERROR")
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    /// <summary>
    /// Checks the ERROR prefix before parsing, so an unreachable server is reported as "ERROR:
    /// Server not available" rather than as an XML parse failure. A reply shorter than six
    /// characters throws in Substring, and the caught result is "ERROR: Heartbeat: ...".
    /// </summary>
    public string heartbeat()
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      try
      {
        xml = makeXMLPacket("Heartbeat");
        myResp = sendXML(xml);
        if (myResp.Substring(0, 6) == "ERROR:")
        {
          result = "ERROR: Server not available: " + myResp;
        }
        else
        {
          XmlDocument resp = new XmlDocument();
          resp.LoadXml(myResp);
          XmlNodeList elements = resp.GetElementsByTagName("message");
          result = elements[0].InnerXml;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: Heartbeat: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Posts the stored starts, rotations, emails, prints and renames counters, read from the
    /// datastore while the packet is built, and returns the server's message.
    /// </summary>
    public string sendUsage()
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      try
      {
        xml = makeXMLPacket("Usage");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        result = elements[0].InnerXml;
      }
      catch (Exception ex1)
      {
        result = "ERROR: sendUsage: " + ex1.Message;
      }
      return result;
    }
    /// <summary>
    /// The arguments go through the shared email fields because makeXMLPacket reads them there.
    /// Subject and body are XML-escaped in the packet; the addresses are inserted as given.
    /// </summary>
    public string sendPromotion(   string toEmail, 
                              string fromEmail, 
                              string subjectEmail, 
                              string msgEmail)
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      emailTo = toEmail; 
      emailFrom = fromEmail;
      emailSubject = subjectEmail;
      emailBody = msgEmail;
      try
      {
        xml = makeXMLPacket("Promotions");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
    /// <summary>
    /// Same flow as sendPromotion, with the Friends packet.
    /// </summary>
    public string sendFriend(   string toEmail, 
                              string fromEmail, 
                              string subjectEmail, 
                              string msgEmail)
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      emailTo = toEmail; 
      emailFrom = fromEmail;
      emailSubject = subjectEmail;
      emailBody = msgEmail;
      try
      {
        xml = makeXMLPacket("Friends");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
    //Level 1

    public string sendVerifyEmail(string toEmail)
    {
      // Only emailTo is set, and the packet for this option contains just that address from the
      // email fields.
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      emailTo = toEmail; 

      try
      {
        xml = makeXMLPacket("Send verify email");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
    /// <summary>
    /// Only emailFrom is set, and it is the only email field this option's packet uses.
    /// </summary>
    public string checkEmailVerified(string fromEmail)
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      emailFrom = fromEmail;

      try
      {
        xml = makeXMLPacket("Verify email address");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
    /// <summary>
    /// emailImage is inserted into the packet unescaped, unlike subject and body, so it must not
    /// contain XML markup characters.
    /// </summary>
    public string sendImage(   string toEmail, 
                              string fromEmail, 
                              string subjectEmail, 
                              string msgEmail,
                              string imgEmail)
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      emailTo = toEmail; 
      emailFrom = fromEmail;
      emailSubject = subjectEmail;
      emailBody = msgEmail;
      emailImage = imgEmail;

      try
      {
        xml = makeXMLPacket("Photomailer");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

   /// <summary>
   /// The server's message is base64 text, decoded with the default code page; a message that is
   /// not base64 ends as "ERROR: expressCheckout:Error in base64Decode...". The mode stays set for
   /// later packets.
   /// </summary>
   public string expressCheckout(paypalExpress ppExpress, string liveOrTest)
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      m_paypalExpress = ppExpress;
      paymentGatewayMode = liveOrTest;
      try
      {
        xml = makeXMLPacket("Paypal");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = base64Decode(response);
      }
      catch (Exception ex1)
      {
        result = "ERROR: expressCheckout:" + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// The code is written to the datastore first because makeXMLPacket appends the stored
    /// promotion_code to every packet; it stays stored and is sent with every later packet too. On
    /// "Promotion code claimed", eight licence fields are copied in order, with the same
    /// partial-copy behaviour as checkPayments when a tag is missing.
    /// </summary>
    public string claimPromotion(string promotionCode)
    {
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;

      try
      {
        result = updateLocalXML(_xmlURI, "promotion_code", promotionCode);
        xml = makeXMLPacket("Promotions claim");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();

        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
        if (response == "Promotion code claimed")
        {
          elements = resp.GetElementsByTagName("installation_id");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "installation_id", response);
          elements = resp.GetElementsByTagName("licence_type");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "licence_type", response);
          elements = resp.GetElementsByTagName("licence_code");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "licence_code", response);
          elements = resp.GetElementsByTagName("last_renewal_date");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "last_renewal_date", response);
          elements = resp.GetElementsByTagName("number_of_renewals");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "number_of_renewals", response);
          elements = resp.GetElementsByTagName("next_renewal_date");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "next_renewal_date", response);
          elements = resp.GetElementsByTagName("last_payment_method");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "last_payment_method", response);
          elements = resp.GetElementsByTagName("receipt_key");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "receipt_key", response);
          if (result == "OK:")
          {
            result = "Promotion code claimed";
          }
        }
        else
        {
          result = response;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// makeXMLPacket encodes the card fields with the packet's timestamp as key before inserting
    /// them. On "Creditcard processed and product licenced" seven fields are copied into the
    /// datastore; unlike claimPromotion, receipt_key is not among them.
    /// </summary>
    public string sendCC(creditcard ccard, string liveOrTest)
    {
      m_ccard =  ccard;
      string result = "OK:";
      string xml = null;
      string myResp = null;
      string response = null;
      paymentGatewayMode = liveOrTest;
      try
      {
        xml = makeXMLPacket("Creditcard");
        myResp = sendXML(xml);
        XmlDocument resp = new XmlDocument();
        resp.LoadXml(myResp);
        XmlNodeList elements = resp.GetElementsByTagName("message");
        response = elements[0].InnerXml;
        result = response;
        if (response == "Creditcard processed and product licenced")
        {
          elements = resp.GetElementsByTagName("installation_id");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "installation_id", response);
          elements = resp.GetElementsByTagName("licence_type");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "licence_type", response);
          elements = resp.GetElementsByTagName("licence_code");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "licence_code", response);
          elements = resp.GetElementsByTagName("last_renewal_date");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "last_renewal_date", response);
          elements = resp.GetElementsByTagName("number_of_renewals");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "number_of_renewals", response);
          elements = resp.GetElementsByTagName("next_renewal_date");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "next_renewal_date", response);
          elements = resp.GetElementsByTagName("last_payment_method");
          response = elements[0].InnerXml;
          result = updateLocalXML(_xmlURI, "last_payment_method", response);
          if (result == "OK:")
          {
            result = "Creditcard processed and product licenced";
          }
        }
        else
        {
          result = response;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: SendCC:" + ex1.Message;
      }
      return result;
    }

    //Level 1  
    private string makeXMLPacket(string option)
    {
      // Builds one request packet: the header, type and timestamp, then six nodes copied from the
      // datastore, the option's own block, the stored promotion_code and the closing tags. An
      // unrecognised option gets only the common parts. If a datastore read fails, makeXMLNode's
      // ERROR text goes into the packet verbatim. Apart from email subject and body, values are
      // inserted without escaping. Any exception gives an ERROR string, which sendXML would then
      // post as is.
      string result = "OK:";
      string xml = null;
      DateTime now = DateTime.Now;    
      // The same string goes into the timestamp element and serves as encryptCC's password, so
      // both must come from this single value.
      string timestamp = now.ToShortDateString() + " " + now.ToLongTimeString();

      try
      {
        xml = XML_HEADER;
        xml = xml + XML_START;
        xml = xml + "<type>" + option + "</type>\r\n";
        xml = xml + "<timestamp>" + timestamp + "</timestamp>\r\n";
        xml = xml + makeXMLNode("version_number") + "\r\n";
        xml = xml + makeXMLNode("licence_type") + "\r\n";
        xml = xml + makeXMLNode("licence_code") + "\r\n";
        xml = xml + makeXMLNode("receipt_key") + "\r\n";
        xml = xml + makeXMLNode("gift_receipt_key") + "\r\n";
        xml = xml + makeXMLNode("installation_id") + "\r\n";
        switch (option)
        {		
          case "Creditcard":
			// Afterwards m_ccard holds the encoded fields, so building a Creditcard packet twice
			// without a new sendCC encodes them twice.
			m_ccard = encryptCC(m_ccard, timestamp);
            xml = xml + "<recipient>Webmailer creditcard</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Process card</control>\r\n";
            xml = xml + "<card_firstName>" + m_ccard.firstName + "</card_firstName>\r\n";
            xml = xml + "<card_lastName>" + m_ccard.lastName + "</card_lastName>\r\n";
            xml = xml + "<card_creditCardType>" + m_ccard.creditCardType + "</card_creditCardType>\r\n";
            xml = xml + "<card_creditCardNumber>" + m_ccard.creditCardNumber + "</card_creditCardNumber>\r\n";
            xml = xml + "<card_expDateMonth>" + m_ccard.expDateMonth + "</card_expDateMonth>\r\n";
            xml = xml + "<card_expDateYear>" + m_ccard.expDateYear + "</card_expDateYear>\r\n";
            xml = xml + "<card_cvv2Number>" + m_ccard.cvv2Number + "</card_cvv2Number>\r\n";
            xml = xml + "<card_startDateMonth>" + m_ccard.startDateMonth + "</card_startDateMonth>\r\n";
            xml = xml + "<card_startDateYear>" + m_ccard.startDateYear + "</card_startDateYear>\r\n";
            xml = xml + "<card_issueNumber>" + m_ccard.issueNumber + "</card_issueNumber>\r\n";
            xml = xml + "<card_address1>" + m_ccard.address1 + "</card_address1>\r\n";
            xml = xml + "<card_address2>" + m_ccard.address2 + "</card_address2>\r\n";
            xml = xml + "<card_city>" + m_ccard.city + "</card_city>\r\n";
            xml = xml + "<card_state>" + m_ccard.state + "</card_state>\r\n";
            xml = xml + "<card_zip>" + m_ccard.zip + "</card_zip>\r\n";
            xml = xml + "<card_countryCode>" + m_ccard.countryCode + "</card_countryCode>\r\n";
            xml = xml + "<card_amount>" + m_ccard.amount + "</card_amount>\r\n";
            xml = xml + "<card_currencyCode>" + m_ccard.currencyCode + "</card_currencyCode>\r\n";
            xml = xml + "<card_paymentType>" + m_ccard.paymentType + "</card_paymentType>\r\n";
            xml = xml + "<benefactor_email>" + m_ccard.benefactorEmail + "</benefactor_email>\r\n";
            xml = xml + "<beneficiary_email>" + m_ccard.beneficiaryEmail + "</beneficiary_email>\r\n";
            xml = xml + "<payment_gateway_mode>" + paymentGatewayMode + "</payment_gateway_mode>\r\n";
            break;
          case "Payments":
            xml = xml + "<recipient>Webmailer payment</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Payment received</control>\r\n";
            break;

          case "Gift payments":
            xml = xml + "<recipient>Webmailer gift payment</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Gift payment received</control>\r\n";
            break;
          case "Send verify email":
            xml = xml + "<recipient>Webmailer send verify email</recipient>\r\n";
            xml = xml + "<email_to>" + emailTo + "</email_to>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Send verify email</control>\r\n";
            break;

          case "Verify email address":
            xml = xml + "<recipient>Webmailer verify email address</recipient>\r\n";
            xml = xml + "<email_from>" + emailFrom + "</email_from>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Verify email address</control>\r\n";
            break;

          case "Promotions":
            xml = xml + "<recipient>Webmailer promotions</recipient>\r\n";
            xml = xml + "<email_to>" + emailTo + "</email_to>\r\n";
            xml = xml + "<email_from>" + emailFrom + "</email_from>\r\n";
            xml = xml + "<email_subject>" + SecurityElement.Escape(emailSubject) + "</email_subject>\r\n";
            xml = xml + "<email_msg>" + SecurityElement.Escape(emailBody) + "</email_msg>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Send promotion</control>\r\n";
            break;
          case "Usage":
            xml = xml + "<recipient>Webmailer usage</recipient>\r\n";
            // Each counter read returns ERROR text on failure, and that text is embedded in place
            // of the number.
            xml = xml + "<number_of_application_starts>" + readLocalXML(_xmlURI, "number_of_application_starts") + "</number_of_application_starts>\r\n";
            xml = xml + "<number_of_rotations>" + readLocalXML(_xmlURI, "number_of_rotations") + "</number_of_rotations>\r\n";
            xml = xml + "<number_of_emails>" + readLocalXML(_xmlURI, "number_of_emails") + "</number_of_emails>\r\n";
            xml = xml + "<number_of_prints>" + readLocalXML(_xmlURI, "number_of_prints") + "</number_of_prints>\r\n";
            xml = xml + "<number_of_renames>" + readLocalXML(_xmlURI, "number_of_renames") + "</number_of_renames>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Send usage</control>\r\n";
            break;
          case "Paypal":
            xml = xml + "<recipient>Webmailer paypal</recipient>\r\n";
            xml = xml + "<payment_gateway_mode>" + paymentGatewayMode + "</payment_gateway_mode>\r\n";
            xml = xml + "<payment_amount>" + m_paypalExpress.paymentAmount + "</payment_amount>\r\n";
            xml = xml + "<payment_type>" + m_paypalExpress.paymentType + "</payment_type>\r\n";
            xml = xml + "<currency_code>" + m_paypalExpress.currencyCode + "</currency_code>\r\n";
            // Base64 keeps URL characters such as "&" from breaking the unescaped XML.
            xml = xml + "<cancel_url>" + base64Encode(m_paypalExpress.cancelURL) + "</cancel_url>\r\n";
            xml = xml + "<return_url>" + base64Encode(m_paypalExpress.returnURL) + "</return_url>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Send paypal</control>\r\n";
            break;

          case "Photomailer":
            xml = xml + "<recipient>Webmailer photomailer</recipient>\r\n";
            xml = xml + "<email_to>" + emailTo + "</email_to>\r\n";
            xml = xml + "<email_from>" + emailFrom + "</email_from>\r\n";
            xml = xml + "<email_subject>" + SecurityElement.Escape(emailSubject) + "</email_subject>\r\n";
            xml = xml + "<email_msg>" + SecurityElement.Escape(emailBody) + "</email_msg>\r\n";
            xml = xml + "<email_image>" + emailImage + "</email_image>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Send image</control>\r\n";
            break;
          case "Friends":
            xml = xml + "<recipient>Webmailer friends</recipient>\r\n";
            xml = xml + "<email_to>" + emailTo + "</email_to>\r\n";
            xml = xml + "<email_from>" + emailFrom + "</email_from>\r\n";
            xml = xml + "<email_subject>" + SecurityElement.Escape(emailSubject) + "</email_subject>\r\n";
            xml = xml + "<email_msg>" + SecurityElement.Escape(emailBody) + "</email_msg>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Send friend</control>\r\n";
            break;
          // Unlike the Promotions option, subject and body are not escaped here, and all four
          // email fields are whatever earlier calls left.
          case "Promotions claim":
            xml = xml + "<recipient>Webmailer promotions</recipient>\r\n";
            xml = xml + "<email_to>" + emailTo + "</email_to>\r\n";
            xml = xml + "<email_from>" + emailFrom + "</email_from>\r\n";
            xml = xml + "<email_subject>" + emailSubject + "</email_subject>\r\n";
            xml = xml + "<email_msg>" + emailBody + "</email_msg>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Claim promotion</control>\r\n";
            break;
          case "Heartbeat":
            xml = xml + "<recipient>Webmailer heartbeat</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>What is your server time</control>\r\n";
            break;
          case "Imagename":
            xml = xml + "<recipient>Webmailer imagename</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Imagename</control>\r\n";
            break;
          case "Price":
            xml = xml + "<recipient>Webmailer price</recipient>\r\n";
            xml = xml + "<currency>" +  m_currencyCode + "</currency>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Price</control>\r\n";
            break;
          case "Points":
            xml = xml + "<recipient>Webmailer points</recipient>\r\n";
            xml = xml + "<points>" +  m_pointsParameter + "</points>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Points</control>\r\n";
            break;
          case "itelebillURL":
            xml = xml + "<recipient>Webmailer itelebillurl</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>itelebillURL</control>\r\n";
            xml = xml + "<payment_gateway_mode>" + paymentGatewayMode + "</payment_gateway_mode>\r\n";
            break;
          case "Receipt":
            xml = xml + "<recipient>Webmailer receipt</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Receipt</control>\r\n";
            break;
          case "Gift Receipt":
            xml = xml + "<recipient>Webmailer gift receipt</recipient>\r\n";
            xml = xml + "<message />\r\n";
            xml = xml + "<control>Gift receipt</control>\r\n";
            break;
         }
        // Appended after every option, which is how a claimed promotion code travels with all
        // requests.
        xml = xml + makeXMLNode("promotion_code") + "\r\n";
        xml = xml + XML_END;  
        result = xml;
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    #region Local_Datastore
   /// <summary>
   /// Writes an unencrypted service-style document with XmlTextWriter, whatever EncryptXMLStore is
   /// set to. The root element is named from FTP_USERNAME, and the licence type, code and receipt
   /// are nested under a licence element.
   /// </summary>
   private string createXmlFile(string xmlFilePath)
    {
      DateTime now = DateTime.Now;    
      string timestamp = now.ToShortDateString() + " " + now.ToLongTimeString();
      string result = "OK:";

      try
      {
        XmlTextWriter writer = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8);
        writer.WriteStartDocument(true);
        writer.WriteStartElement(FTP_USERNAME);
        writer.WriteStartElement("service");
        writer.WriteStartElement("type");
        writer.WriteString("payments");
        writer.WriteEndElement();
        writer.WriteStartElement("timestamp");
        writer.WriteString(timestamp);
        writer.WriteEndElement();
        writer.WriteStartElement("licence");
        writer.WriteStartElement("type");
        writer.WriteString("trial");
        writer.WriteEndElement();
        writer.WriteStartElement("code");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("receipt");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteStartElement("recipient");
        writer.WriteString("webmailer payments");
        writer.WriteEndElement();
        writer.WriteStartElement("message");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("control");
        writer.WriteString("payment received");
        writer.WriteEndElement();
        writer.WriteStartElement("promotion_code");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        writer.Close();
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
    
    /// <summary>
    /// Builds the complete datastore template as one string: every counter at "0", points_buy 100,
    /// points_recommend 30, licence Trial, every allowed flag Yes, and last_server_poll ten days
    /// back. Values are inserted unescaped, so a version number with markup characters would break
    /// parsing. When EncryptXMLStore is set, the text is encoded with the MAC key and then base64.
    /// It returns "OK:" or ERROR text, including when the file exists and overwriting is off.
    /// </summary>
    private string installXmlFile2(string xmlFilePath, string versionNumber)
    {
      DateTime now = DateTime.Now;    
      string nowString = now.ToShortDateString() + " " + now.ToLongTimeString();
      string tenDaysAgoString = now.AddDays(-10).ToString();
      string result = "OK:";
      string htmlText = "";

      htmlText = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
      htmlText = htmlText + "<mibeno><datastore>";
      htmlText = htmlText + formatXMLpair("installation_id", "");
      htmlText = htmlText + formatXMLpair("installation_date", nowString);
      htmlText = htmlText + formatXMLpair("version_number", versionNumber);
      htmlText = htmlText + formatXMLpair("download_url", "");
      htmlText = htmlText + formatXMLpair("number_of_application_starts", "0");
      htmlText = htmlText + formatXMLpair("number_of_rotations", "0");
      htmlText = htmlText + formatXMLpair("number_of_prints", "0");
      htmlText = htmlText + formatXMLpair("number_of_emails", "0");
      htmlText = htmlText + formatXMLpair("number_of_renames", "0");
      htmlText = htmlText + formatXMLpair("number_of_deletes", "0");
      htmlText = htmlText + formatXMLpair("number_of_deletes", "0");      
      htmlText = htmlText + formatXMLpair("number_of_recommend", "0");
      htmlText = htmlText + formatXMLpair("points_buy", "100");
      htmlText = htmlText + formatXMLpair("points_recommend", "30");	  
      htmlText = htmlText + formatXMLpair("licence_type", LICENSE_TYPE_TRIAL);
      htmlText = htmlText + formatXMLpair("licence_code", "");
      htmlText = htmlText + formatXMLpair("receipt_key", "");
      htmlText = htmlText + formatXMLpair("gift_receipt_key", "");
      htmlText = htmlText + formatXMLpair("promotion_code", "");
      htmlText = htmlText + formatXMLpair("trial_limits_starts", "30");
      htmlText = htmlText + formatXMLpair("trial_limits_rotations", "30");
      htmlText = htmlText + formatXMLpair("trial_limits_prints", "30");
      htmlText = htmlText + formatXMLpair("trial_limits_renames", "30");
      htmlText = htmlText + formatXMLpair("trial_limits_emails", "30");
      htmlText = htmlText + formatXMLpair("trial_installation_days", "30");
      htmlText = htmlText + formatXMLpair("number_of_renewals", "");
      htmlText = htmlText + formatXMLpair("next_renewal_date", "");
      htmlText = htmlText + formatXMLpair("last_renewal_date", "");
      htmlText = htmlText + formatXMLpair("last_payment_method", "");
      htmlText = htmlText + formatXMLpair("payment_receipt_sms", "");
      htmlText = htmlText + formatXMLpair("payment_receipt_paypal", "");
      htmlText = htmlText + formatXMLpair("starts_allowed", "Yes");
      htmlText = htmlText + formatXMLpair("rotations_allowed", "Yes");
      htmlText = htmlText + formatXMLpair("prints_allowed", "Yes");
      htmlText = htmlText + formatXMLpair("emails_allowed", "Yes");
      htmlText = htmlText + formatXMLpair("renames_allowed", "Yes");
      htmlText = htmlText + formatXMLpair("last_server_poll", tenDaysAgoString);
      htmlText = htmlText + "</datastore></mibeno>";

      // This is the same encode-then-base64 order that readLocalXML and updateLocalXML undo.
      if (EncryptXMLStore)
      {
        rc4encrypt rc4 = new rc4encrypt();
        rc4.Password = MACaddress;
        rc4.PlainText = htmlText;
        htmlText =   base64Encode(rc4.EnDeCrypt());
      }
      try
       {
         if ((File.Exists(xmlFilePath)) && !AllowLocalXMLOverwrite)
         {
           result = "ERROR: file exists:" + xmlFilePath;
         }
         else
         {
           // WriteLine adds a trailing line break. Convert.FromBase64String ignores whitespace and
           // LoadXml accepts trailing whitespace, so reads still work.
           TextWriter writer = new StreamWriter(xmlFilePath);
           writer.WriteLine(htmlText);
           writer.Close();
      }
       }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }
 /// <summary>
 /// An empty string gives a self-closing element, so formatXMLpair("download_url", "") gives
 /// "&lt;download_url /&gt;" and formatXMLpair("points_buy", "100") gives
 /// "&lt;points_buy&gt;100&lt;/points_buy&gt;". A null value is not equal to "" and gives an empty
 /// open and close pair. Data is not escaped.
 /// </summary>
 private string formatXMLpair (string node, string data)
    {
      if (data == "")
      {
      	return "<" + node + " />";
    }
      else
      {
	return "<" + node + ">" + data + "</" + node + ">";
}
}
    /// <summary>
    /// Writes an unencrypted datastore with XmlTextWriter, whatever EncryptXMLStore is set to. It
    /// has fewer nodes than installXmlFile2: no deletes, recommends, points limits or
    /// last_server_poll. Trial limits are "0", and the root is named from FTP_USERNAME.
    /// </summary>
    private string installXmlFile(string xmlFilePath, string versionNumber)
    {
      DateTime now = DateTime.Now;    
      string timestamp = now.ToShortDateString() + " " + now.ToLongTimeString();
      string result = "OK:";

 XmlTextWriter writer;

      try
      {
        writer = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8);
        writer.WriteStartDocument(true);
        writer.WriteStartElement(FTP_USERNAME);
        writer.WriteStartElement("datastore");
        writer.WriteStartElement("installation_id");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("installation_date");
        writer.WriteString(timestamp);
        writer.WriteEndElement();
        writer.WriteStartElement("version_number");
        writer.WriteString(versionNumber);
        writer.WriteEndElement();
        writer.WriteStartElement("download_url");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("number_of_application_starts");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("number_of_rotations");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("number_of_prints");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("number_of_emails");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("number_of_renames");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("licence_type");
        writer.WriteString(LICENSE_TYPE_TRIAL);
        writer.WriteEndElement();
        writer.WriteStartElement("licence_code");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("receipt_key");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("promotion_code");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("trial_limits_starts");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("trial_limits_rotations");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("trial_limits_prints");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("trial_limits_renames");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("trial_limits_emails");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("trial_installation_days");
        writer.WriteString("0");
        writer.WriteEndElement();
        writer.WriteStartElement("number_of_renewals");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("next_renewal_date");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("last_renewal_date");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("last_payment_method");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("payment_receipt_sms");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("payment_receipt_paypal");
        writer.WriteString("");
        writer.WriteEndElement();
        writer.WriteStartElement("starts_allowed");
        writer.WriteString("Yes");
        writer.WriteEndElement();
        writer.WriteStartElement("rotations_allowed");
        writer.WriteString("Yes");
        writer.WriteEndElement();
        writer.WriteStartElement("prints_allowed");
        writer.WriteString("Yes");
        writer.WriteEndElement();
        writer.WriteStartElement("emails_allowed");
        writer.WriteString("Yes");
        writer.WriteEndElement();
        writer.WriteStartElement("renames_allowed");
        writer.WriteString("Yes");
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        writer.Close();
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }

  	return result;
    }

    /// <summary>
    /// receiptTag both picks the server request and names the node written. Whatever getReceiptCode
    /// returns, including its ERROR text, is stored in that node. The result is "Stored receipt
    /// &lt;key&gt; &lt;tag&gt;" when the write succeeds.
    /// </summary>
    public string storeReceiptKey(string receiptTag)
    {
      string result = "OK:";
      string receiptKey = null;
      try
      {
        receiptKey = getReceiptCode(receiptTag);
        result = updateLocalXML(_xmlURI, receiptTag, receiptKey);
        if (result == "OK:")
        {
          result = "Stored receipt " + receiptKey + " " + receiptTag;
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Reads the whole file, decodes it when EncryptXMLStore is set, sets the first element named
    /// node, re-encodes and rewrites the file. data is assigned as InnerXml, so it is parsed as
    /// markup: "7" or "" work, while a bare "&amp;" or "&lt;" throws. A missing node makes the
    /// indexer return null, and the exception gives ERROR with the file untouched, because the
    /// writer is only opened after the change succeeds.
    /// </summary>
    public string updateLocalXML(string fileName, string node, string data)
    {
      string result = "OK:";
      string htmlIn = "";
      string fileContents = "";
      string encoded = "";
      XmlDocument doc = new XmlDocument();
      rc4encrypt rc4 = new rc4encrypt();

      try
      {
        TextReader reader = new StreamReader(fileName);
        fileContents = reader.ReadToEnd();
        reader.Close();
        if (EncryptXMLStore)
        {  
          rc4.Password = MACaddress;
          // Undoes the install-time order: base64 first, then EnDeCrypt with the same MAC key,
          // which turns the encoded text back into XML.
          rc4.PlainText = base64Decode(fileContents);
          htmlIn =  rc4.EnDeCrypt();
          doc.LoadXml(htmlIn);
          doc.GetElementsByTagName(node)[0].InnerXml = data;   
          rc4.PlainText = doc.OuterXml;
          encoded = base64Encode(rc4.EnDeCrypt());
        }
        else
        {
          doc.LoadXml(fileContents);
          doc.GetElementsByTagName(node)[0].InnerXml = data;   
          encoded = doc.OuterXml;
        }
        TextWriter writer = new StreamWriter(fileName);
        writer.WriteLine(encoded);
        writer.Close();   
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
     return result;
    }
     
    /// <summary>
    /// Like updateLocalXML, but a missing node is appended as a new child of the root instead of
    /// failing. For an existing node, null data clears its children and attributes. The result
    /// reports "OK: node X updated" or "OK: node X created", not the bare "OK:".
    /// </summary>
    public string createXMLnode(string fileName, string node, string data)
    {
      string result = "OK:";
      string htmlIn = "";
      string fileContents = "";
      string encoded = "";
      bool update = false;
      XmlDocument doc = new XmlDocument();
      rc4encrypt rc4 = new rc4encrypt();

      try
      {
        TextReader reader = new StreamReader(fileName);
        fileContents = reader.ReadToEnd();
        reader.Close();
        if (EncryptXMLStore)
        {
          rc4.Password = MACaddress;
          rc4.PlainText = base64Decode(fileContents);
          htmlIn =  rc4.EnDeCrypt();
          doc.LoadXml(htmlIn);
          if (doc.GetElementsByTagName(node).Count > 0)
          {
            if (data == null)
            {
              doc.GetElementsByTagName(node)[0].RemoveAll();					
            }
            else
            {
              doc.GetElementsByTagName(node)[0].InnerXml = data;   
            }
          rc4.PlainText = doc.OuterXml;
          encoded = base64Encode(rc4.EnDeCrypt());
          result = "OK: node " + node + " updated";
          update = true;
        }
        else
        {
          doc.DocumentElement.AppendChild(doc.CreateElement(node));
          doc.GetElementsByTagName(node)[0].InnerXml = data;   
          rc4.PlainText = doc.OuterXml;
          encoded = base64Encode(rc4.EnDeCrypt());
          result = "OK: node " + node + " created";
          update = true;
        }
        }
        else
        {
          doc.LoadXml(fileContents);
          if (doc.GetElementsByTagName(node).Count > 0)
          {
            if (data == null)
            {
              doc.GetElementsByTagName(node)[0].RemoveAll();					
            }
            else
            {
              doc.GetElementsByTagName(node)[0].InnerXml = data;
    }
            encoded = doc.OuterXml;
            result = "OK: node " + node + " updated";
            update = true;
          }
          else
          {
            doc.DocumentElement.AppendChild(doc.CreateElement(node));
            doc.GetElementsByTagName(node)[0].InnerXml = data;
            encoded = doc.OuterXml;
            result = "OK: node " + node + " created";
            update = true;
          }
      }
      if (update)
      {
        TextWriter writer = new StreamWriter(fileName);
        writer.WriteLine(encoded);
        writer.Close();   
      }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
     return result;
    }

   /// <summary>
   /// Wraps a datastore value as an element for outgoing packets. The six-space padding lets
   /// Substring(0,6) work on values shorter than six characters. An empty value becomes "      ",
   /// which fails the ERROR test and gives "&lt;node /&gt;", and "42" gives
   /// "&lt;node&gt;42&lt;/node&gt;". ERROR text from the read is returned as is and ends up inside
   /// the packet.
   /// </summary>
   private string makeXMLNode(string node)
    {
      string result = "OK:";
      string data = null;
      try
      {
      data = readLocalXML(_xmlURI, node);
      if((data + "      ").Substring(0,6) == "ERROR:")
      {
        result = data;
      }
      else if (data.Length == 0)
      {
        result = "<" + node + " />";
      }
      else
      {
      result = "<" + node + ">" + data + "</" + node + ">";
      }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

    /// <summary>
    /// Returns the InnerXml of the first element named node, so escaped characters stay escaped: a
    /// stored "&amp;amp;" comes back as "&amp;amp;", not "&amp;". Every call rereads and decodes
    /// the whole file, and a missing node or an unreadable file returns ERROR text.
    /// </summary>
    public string readLocalXML(string fileName, string node)
    {
      string result = "OK:";
      string htmlIn = "";
      string fileContents = "";
      XmlDocument doc = new XmlDocument();
      rc4encrypt rc4 = new rc4encrypt();

      try
      {
        TextReader reader = new StreamReader(fileName);
        fileContents = reader.ReadToEnd();
        reader.Close();
        if (EncryptXMLStore)
        {  
          rc4.Password = MACaddress;
          rc4.PlainText = base64Decode(fileContents);
          htmlIn =  rc4.EnDeCrypt();
          doc.LoadXml(htmlIn);
          result = doc.GetElementsByTagName(node)[0].InnerXml;
      }
        else
      {
          doc.LoadXml(fileContents);
          result = doc.GetElementsByTagName(node)[0].InnerXml;      
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: " + ex1.Message;
      }
      return result;
    }

 
    #endregion
    #region Web_Services
    //Level 0
    private string sendXML(string xml)
    {
      // Posts the packet and returns the raw response body, or a string starting with "ERROR:
      // sendXML: ". That prefix is why callers test the first six characters before parsing.
      WebRequest objRequest = null;
      WebResponse objResponse = null;
      string result = null;
      string xml1 = null;
      
      StreamWriter writer = null;
      StreamReader reader = null;
	  
      try
      {
        lastXMLSent = xml;
        objRequest = System.Net.WebRequest.Create(webServiceUrl);
        objRequest.Method = "POST";
        objRequest.ContentType = "text/xml";
        writer = new StreamWriter(objRequest.GetRequestStream());
        // Every CR and LF is stripped before sending, so line breaks inside values such as an
        // email body do not reach the server.
        xml1 = Regex.Replace(xml, "\r", "");
        xml1 = Regex.Replace(xml1, "\n", "");
        writer.WriteLine(xml1);
		writer.Close();
        objResponse = objRequest.GetResponse();
        reader = new StreamReader(objResponse.GetResponseStream());
        result = reader.ReadToEnd(); 
        lastXMLreceived = result;
		reader.Close();
      }
	  catch (WebException webex1)
      {
        // Closing an attached error response releases its connection; the message is still taken
        // from the exception.
        if (webex1.Response != null) webex1.Response.Close();
        result =  "ERROR: sendXML: " + "WebRequest: " + webex1.Message;
      }
      catch (Exception ex1)
      {
        result =  "ERROR: sendXML: " +  ex1.Message;
      }
	  finally
	  {
 		  // Closing a StreamWriter that is already closed has no effect, so this only matters when
 		  // an exception came before the first Close.
 		  if (objRequest != null && writer != null)  writer.Close();
		  if (objResponse != null)  objResponse.Close();
      }

    return result;
    }

   //Level 1
   public string uploadImage(string filename)
    {
      // Does not transfer anything. It resets the upload fields and reserves a unique name from
      // the server, and returns the remote name that upload() will build. For example, unique name
      // "abc" and file "C:\pics\cat.jpg" give "abc_cat.jpg". An invalid path throws from FileInfo
      // outside any try, so the exception reaches the caller.
      string result =   "OK:";
	  uploadFilename = filename;
      // Reset before the upload thread starts, as the caller waits on them from now on.
      uploadFinished = false;
      uploadProgress = "0";
      FileInfo fileInf = new FileInfo(uploadFilename);
      // Kept in a field because upload() builds the remote name from it. On failure it holds the
      // ERROR text.
      uploadUniqueFilename = getUniqueImageName();
	  if (!uploadUniqueFilename.StartsWith("ERROR"))
      {
      result = uploadUniqueFilename + "_" + fileInf.Name; 
      }
      else
      {
      result = "ERROR: could not get unique name";
      }
      return result;
   }

    // Level 1
    private string getUniqueImageName()
   {
      //Uses webmailer
      string result = "OK:";
      // Asks the server for a name prefix. A send failure gives a bare "ERROR:", and a parse
      // failure gives "ERROR: getUniqueImageName: ...".
      string xml = null;
      string myResp = null;
      try
      {
        xml = makeXMLPacket("Imagename"); 
        myResp = sendXML(xml);
        if (myResp.Substring(0, 6) != "ERROR:")
        {
          XmlDocument resp = new XmlDocument();
          resp.LoadXml(myResp);
          XmlNodeList elements = resp.GetElementsByTagName("message");
          result = elements[0].InnerXml;
        }
        else
        {
          result = "ERROR:";
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: getUniqueImageName: " + ex1.Message;
      }
      return result;
    }


    /// <summary>
    /// Sends the currency code through m_currencyCode and returns the server's message as the price
    /// text, "ERROR:" when the send failed, or an ERROR string on a parse failure.
    /// </summary>
    public String getPrice(string currencyCode)
   {
      //Uses webmailer
      string result = "OK:";
      string xml = null;
      string myResp = null;
      
	  m_currencyCode = currencyCode;
	  try
      {
        xml = makeXMLPacket("Price"); 
        myResp = sendXML(xml);
        if (myResp.Substring(0, 6) != "ERROR:")
        {
          XmlDocument resp = new XmlDocument();
          resp.LoadXml(myResp);
          XmlNodeList elements = resp.GetElementsByTagName("message");
          result = elements[0].InnerXml;
        
		}
        else
        {
          result = "ERROR:";
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: getPrice: " + ex1.Message;
      }
      return result;
   }

    /// <summary>
    /// Because the server value is written into the node named by pointsParameter, an argument that
    /// is not an existing datastore node makes updateLocalXML fail, and its ERROR text is returned
    /// instead of the value.
    /// </summary>
    public String getPointLimits(string pointsParameter)
   {
      //Uses webmailer
	  //pointsparameter can be "points_buy" or "points_recommend" only
	  //1)Gets the limits from the server and sets them to values in the local datastore
	  //2)Returns the servers value
      string result = "OK:";
      string xml = null;
      string serverResult = null;
      string myResp = null;
      
	  m_pointsParameter = pointsParameter;
	  try
      {
        xml = makeXMLPacket("Points"); 
        myResp = sendXML(xml);
        if (myResp.Substring(0, 6) != "ERROR:")
        {
          XmlDocument resp = new XmlDocument();
          resp.LoadXml(myResp);
          XmlNodeList elements = resp.GetElementsByTagName("message");
          serverResult = elements[0].InnerXml;
		  result = updateLocalXML(_xmlURI, pointsParameter, serverResult);
		  if (result == "OK:")
		  {
		    result = serverResult;
		  }
        
		}
        else
        {
          result = "ERROR:";
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: getPointLimits: " + ex1.Message;
      }

      return result;
   }
   
    /// <summary>
    /// The server returns the URL base64-encoded; it is decoded with the default code page before
    /// being returned. The mode stays set in paymentGatewayMode for later packets.
    /// </summary>
    public string getitelebillURL(string liveOrTest)
   {
      //Uses webmailer
      string result = "OK:";
      string xml = null;
      string myResp = null;
	  
      paymentGatewayMode = liveOrTest;
      try
      {
        xml = makeXMLPacket("itelebillURL"); 
        myResp = sendXML(xml);
        if (myResp.Substring(0, 6) != "ERROR:")
        {
          XmlDocument resp = new XmlDocument();
          resp.LoadXml(myResp);
          XmlNodeList elements = resp.GetElementsByTagName("message");
          result = base64Decode(elements[0].InnerXml);
        
		}
        else
        {
          result = "ERROR:";
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: getitelebillURL: " + ex1.Message;
      }
      return result;
   }
   
    //Level 1  
    private string getReceiptCode(string receiptTag)
   {
      //Uses webmailer
      string result = "OK:";
      // "gift_receipt_key" selects the Gift Receipt request, and any other tag selects the
      // ordinary Receipt request.
      string xml = null;
      string myResp = null;
      
      try
      {
		if (receiptTag == "gift_receipt_key")
		{
          xml = makeXMLPacket("Gift Receipt"); 
		}
		else
		{
          xml = makeXMLPacket("Receipt"); 
		}
        myResp = sendXML(xml);
        if (myResp.Substring(0, 6) != "ERROR:")
        {
          XmlDocument resp = new XmlDocument();
          resp.LoadXml(myResp);
          XmlNodeList elements = resp.GetElementsByTagName("message");
          result = elements[0].InnerXml;
        
		}
        else
        {
          result = "ERROR:";
        }
      }
      catch (Exception ex1)
      {
        result = "ERROR: getReceiptCode: " + ex1.Message;
      }
      return result;
   }
   #endregion

   #region FTP
    public void upload()
   {
      FileInfo fileInf = new FileInfo(uploadFilename);
      string ftpUrl = webServiceImageUrl + "/" + uploadUniqueFilename + "_" + fileInf.Name;
      FtpWebRequest ftpRequest = null;
      FileStream fileStream = null;
      
      double eachFileWorked;
      double pctWorked = 0;
      uploadFinished = false;
      uploadProgress = "0";
      uploadFileErrors = "OK: File uploaded";
      //Create FtpWebRequest object 
      ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(ftpUrl));
      //Set Credintials
      ftpRequest.Credentials = new NetworkCredential(FTP_USERNAME, FTP_PASSWORD);
      //By default KeepAlive is true, where the control connection is 
      //not closed after a command is executed.
      ftpRequest.KeepAlive = false;
      //Set the method of the request to STOR.
      ftpRequest.Method = "STOR";
      //Set the data transfer type.
      ftpRequest.UseBinary = true;
      //Set content length
      ftpRequest.ContentLength = fileInf.Length;
      //Set buffer size
      int buffLength = 2048;
      // Progress is estimated per chunk as 2048 / length × 100. A 10,000-byte file adds 20.48 per
      // chunk and reports "20", "41", "61", "82" and then "100", clamped from 102.4. A zero-length
      // file skips the loop and jumps straight to "100".
      byte[] buff = new byte[buffLength];
      //calculate each files percentage size
      eachFileWorked =  (Convert.ToDouble(buffLength) / Convert.ToDouble(fileInf.Length)) * 100;


      //Open a File Stream to Read the File for Upload
      int contentLen;
      fileStream = fileInf.OpenRead();

      try
      {
        //Stream to which the file to be upload is written
        Stream stream = ftpRequest.GetRequestStream();
        //Read from the file stream-buffLength of data
        contentLen = fileStream.Read(buff, 0, buffLength);
        //Till Stream content ends
        while (contentLen != 0)
        {
          stream.Write(buff, 0, contentLen);

          // The next chunk is read before progress is advanced, so each step counts the chunk just
          // written.
          contentLen = fileStream.Read(buff, 0, buffLength);
          pctWorked = pctWorked + eachFileWorked;
          if (pctWorked > 100)
          {
            pctWorked = 100;
          }
          // The "0" format rounds to a whole number, so 40.96 is shown as "41".
          uploadProgress = string.Format("{0:0}", pctWorked);
        }
        stream.Close();
        fileStream.Close();
        // Set explicitly because the per-chunk estimate can stop short of 100 when the last chunk
        // is partial.
        uploadProgress = "100"; 
      }
      catch (Exception ex1)
      {
        // Only the exception message is kept, and the "OK: File uploaded" text set at the start is
        // replaced.
        uploadFileErrors = ex1.Message;
        fileStream.Close();
      }
      // Set last, so a poller that sees true can read the final uploadProgress and
      // uploadFileErrors.
      uploadFinished = true;
   }
   #endregion

   #region Utility modules - 
    /// <summary>
    /// Converts text to bytes in the system's default code page before base64. Text from EnDeCrypt
    /// and base64Decode must round-trip through that same code page, and characters the code page
    /// cannot represent do not survive. Errors, including a null input, are rethrown with the
    /// message prefixed by "Error in base64Encode".
    /// </summary>
    public string base64Encode(string data)
    {
      try
      {
        byte[] encData_byte = System.Text.Encoding.GetEncoding(System.Text.Encoding.Default.CodePage).GetBytes(data);
        return Convert.ToBase64String(encData_byte);
      }
    catch (Exception ex1)
      {
        throw new Exception("Error in base64Encode" + ex1.Message);
      }
    }
    /// <summary>
    /// The inverse of base64Encode, using the same default code page. Input that is not base64
    /// throws, rethrown as "Error in base64Decode" followed by the original message.
    /// </summary>
    public string base64Decode(string data)
    {
      try
      {
        byte[] encData_byte = Convert.FromBase64String(data);
        return System.Text.Encoding.GetEncoding(System.Text.Encoding.Default.CodePage).GetString(encData_byte);
      }
      catch (Exception ex1)
      {
        throw new Exception("Error in base64Decode" + ex1.Message);
      }
    }

	/// <summary>
	/// Encodes the card number, CVV, card type and expiry month and year with the password, then
	/// base64. The name, address, amount and other fields stay readable, and the server needs the
	/// same password, taken from the packet's timestamp, to reverse them.
	/// </summary>
	private creditcard encryptCC(creditcard ccard, string psw)
	{
      creditcard tempcc = ccard;
      rc4encrypt rc4 = new rc4encrypt();
      rc4.Password = psw;
      rc4.PlainText = ccard.creditCardNumber;
      tempcc.creditCardNumber =   base64Encode(rc4.EnDeCrypt());

      rc4.PlainText = ccard.cvv2Number;
      tempcc.cvv2Number =   base64Encode(rc4.EnDeCrypt());
	  
      rc4.PlainText = ccard.creditCardType;
      tempcc.creditCardType =   base64Encode(rc4.EnDeCrypt());
	  
      rc4.PlainText = ccard.expDateMonth;
      tempcc.expDateMonth =   base64Encode(rc4.EnDeCrypt());
	  
      rc4.PlainText = ccard.expDateYear;
      tempcc.expDateYear =   base64Encode(rc4.EnDeCrypt());
	  
	  return tempcc;  
      }
    /// <summary>
    /// Uses the first IP-enabled adapter in the order WMI enumerates
    /// Win32_NetworkAdapterConfiguration and strips colons, leaving the hex digits only. A changed
    /// adapter set or order changes this value and with it the datastore key, which makes an
    /// existing encoded datastore unreadable. If no adapter qualifies, the result is an empty
    /// string.
    /// </summary>
    public string GetMACAddress()
    {
      //Create a manager Instance
      ManagementClass nwMgnt = new ManagementClass("Win32_NetworkAdapterConfiguration");
      //Captures MAC address information
      ManagementObjectCollection collection = nwMgnt.GetInstances();
      string result = string.Empty;
      foreach (ManagementObject obj in collection)
      {
	  // Once a value is found, later adapters are skipped, but each object is still disposed.
	  if (result == string.Empty && (bool)obj["IPEnabled"] == true)
        {
          result = obj["MacAddress"].ToString();
        }
        obj.Dispose();
      }
      result = result.Replace(":", "");
      return result;
    }
    #endregion
  }
}
