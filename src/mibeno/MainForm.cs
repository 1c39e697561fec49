/*
 * Runs a full-screen photo slideshow inside a WebBrowser control that shows an embedded HTML page,
 * with the C# side handling clicks on page elements through a table of named actions wired once
 * the page has loaded. A background thread drives the fade-out/fade-in cycle while the mode is
 * SLIDESHOW and otherwise polls once a second for inactivity, marshalling each step onto the UI
 * thread with Invoke. The mode field decides which popup div is shown; switchMode and Dispose
 * pulse waitObject to cut the thread's waits short. User input moves the form from slideshow to
 * utility mode, and idle time moves it back. Rotate, delete, print and rename are gated on the
 * licence and feature answers from appManager. A 1.5-second timer polls the server for pending
 * payments and email verification.
 */
using System;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml.XPath;

using System.Diagnostics;

namespace mibeno
{
	/// <summary>
	/// Needed because mibenoForm_Load hands this form to the browser as ObjectForScripting, which
	/// only accepts COM-visible objects.
	/// </summary>
	[ComVisible(true)]

	public class MainForm : Form
	{
		
		 /// <summary>
		 /// These parameterless delegates let the background slideshow thread run page work on the
		 /// UI thread through Control.Invoke; each one is created once in the constructor.
		 /// </summary>
		 private delegate void checkInactivity();
	     private delegate void fadeIn();
	     private delegate void fadeOut();
	     private delegate void setOverlay(int percent);
		
		/// <summary>
		/// Pixel distance in either axis that a move must exceed to count as activity: from
		/// (100,100), a move to (108,105) is ignored, while a move to (111,100) counts.
		/// </summary>
		private const int mouseThreshold = 10;
		
		/// <summary>
		/// Static so that BrowserClickAction can read it; it is assigned in the constructor before
		/// any action is built, and the two constructors that look up descriptions depend on that
		/// order.
		/// </summary>
		protected static System.Resources.ResourceManager resourceManager;
		private ObteZo.AppManager appManager;

		
		/// <summary>
		/// Pairs an element id on the page with its click handler, its tooltip or alt text and its
		/// image file; browser_DocumentCompleted looks up each element by name and wires it.
		/// </summary>
		public class BrowserClickAction
		{
			public string name;
	        public string description;
	        public ActionFunc function;
	        public string imagename;

	        public delegate void ActionFunc(object target, HtmlElementEventArgs e);

	        /// <summary>
	        /// Takes the description as given and defaults the image to name plus ".gif".
	        /// </summary>
	        public BrowserClickAction(string name, string description, ActionFunc function)
	        {
	            this.name = name;
	            this.description = description;
	            this.function = function;
	            imagename = name + ".gif";
	        }

	        /// <summary>
	        /// Takes the description from the resource whose key is the action name;
	        /// ResourceManager.GetString gives null when no such key exists, and then no alt or
	        /// title is set.
	        /// </summary>
	        public BrowserClickAction(string name, ActionFunc function)
	        {
	            this.name = name;
	            this.description = resourceManager.GetString(name);
	            this.function = function;
	            imagename = name + ".gif";
	        }

	        /// <summary>
	        /// Same resource lookup as above, but with an explicit image file name instead of the
	        /// ".gif" default.
	        /// </summary>
	        public BrowserClickAction(string name, ActionFunc function, string imagename)
	        {
	            this.name = name;
	            this.description = resourceManager.GetString(name);
 	            this.function = function;
 	            this.imagename = imagename;
	        }

		}

		/// <summary>
		/// Built in the constructor and read only in browser_DocumentCompleted; several ids share
		/// one handler, such as the four cancel-style buttons that all use nothanks_click.
		/// </summary>
		List<BrowserClickAction> actions;
		
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser browser;

        /// <summary>
        /// BUMPMODE is never stored: switchMode replaces it with the current mode, so the current
        /// mode's display code runs again. SMS and PAYPAL have no case in switchMode and only
        /// change the field.
        /// </summary>
        private enum Mode
        {
        	SLIDESHOW, UTILITY, RECOMMEND, EMAILPIC, EMAILRECOMMEND, EXPIRED, PAYMENTOPTIONS,
        	CREDITCARD, PAYPAL, SMS, GIFT, PAYMENTSUCCESS, BUMPMODE
        };

        /// <summary>
        /// Starts as SLIDESHOW, the enum's first value; the background thread reads it without a
        /// lock and reacts at its next check.
        /// </summary>
        private Mode mode;
        
        fadeIn fadeInDelegate;
        fadeOut fadeOutDelegate;
        checkInactivity checkInactivityDelegate;
                
        /// <summary>
        /// Created in the constructor but started only in browser_DocumentCompleted, once the page
        /// elements it relies on exist; clearing threadAlive ends its loop.
        /// </summary>
        Thread mainThread;
        Boolean threadAlive = true;
        
        /// <summary>
        /// Last pointer position seen by mouseMoved; (0,0) is taken to mean that no position has
        /// been recorded yet.
        /// </summary>
        int mouseX, mouseY;
        Photo photo;
        
        /// <summary>
        /// purchaseType records what the user is buying right now. checkPaymentsPurchaseType is
        /// saved to local XML when a payment starts, so the timer queries the right endpoint even
        /// after a restart.
        /// </summary>
        PurchaseType purchaseType;
        PurchaseType checkPaymentsPurchaseType;
        public string giftEmail;
        private string giftPersonalNote;

        
        /// <summary>
        /// Time of the last activity in DateTime ticks (100 ns each); checkInactivityFunc divides
        /// by 10000 to get milliseconds.
        /// </summary>
        long lastActivity;
        System.Windows.Forms.Timer serverCheckTimer;
        

        //dialogactive means we want the mouse moves to count as activity - those on dialogs dont count as activity (ie they wont reset timeout)
        //this is to prevent false-positives on movement on the dialogs because they are over the top of the program window	
        bool debugMode = true;
        bool dialogActive = false;
        /// <summary>
        /// Environment.TickCount in milliseconds when the rename dialog last closed; picture_click
        /// ignores clicks that arrive within 200 ms of it.
        /// </summary>
        long saveDialogClosed;

        /// <summary>
        /// True while the user types a new file name: arrow-key navigation and letter capture stop,
        /// and the inactivity limit becomes 30 seconds.
        /// </summary>
        bool nameBoxedFocused;
        
        /// <summary>
        /// Set as a side effect of getCost and read when a card payment is built, so they always
        /// hold the last price that was looked up.
        /// </summary>
        public string paymentAmmount;
        public string paymentCurrency;

        /// <summary>
        /// Non-null only while DoWebBilling's modal dialog is open; the timer uses it to keep
        /// polling past 15 minutes and to close the dialog once payment arrives.
        /// </summary>
        PaymentDialog paymentDialog = null;
        /// <summary>
        /// The one popup currently shown; showing a new popup hides this one first, so at most one
        /// is visible.
        /// </summary>
        HtmlElement popupDiv = null;
        /// <summary>
        /// Makes browser_DocumentCompleted do its wiring once, since that event can fire more than
        /// once for a page.
        /// </summary>
        bool loaded;

        /// <summary>
        /// Pointer position saved when the cursor was hidden, so showCursor can put it back.
        /// </summary>
        bool cursorHidden;
        Point oldCursorPos;
        
        /// <summary>
        /// Monitor object the slideshow thread waits on with timeouts; a Pulse from switchMode or
        /// Dispose ends the wait early, so mode changes take effect at once.
        /// </summary>
        private object waitObject = new object();
		
		/// <summary>
		/// The thread is created but not started here. The resource manager must be assigned before
		/// the action list is built, because the two-argument BrowserClickAction constructors read
		/// it. Persisted payment state is restored last.
		/// </summary>
		public MainForm(bool debugMode)
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			fadeInDelegate = new fadeIn(fadeInFunc);
			fadeOutDelegate = new fadeOut(fadeOutFunc);
			checkInactivityDelegate = new checkInactivity(checkInactivityFunc);

			mainThread = new Thread(new ThreadStart(threadFunc));
			
		    this.debugMode = debugMode;
		    
		    // Must come before the actions below, whose constructors call
		    // resourceManager.GetString.
		    resourceManager = new System.Resources.ResourceManager("mibeno.Resources", Assembly.GetExecutingAssembly());

		    //using the helper structure keeps it neat
		    actions = new List<BrowserClickAction>();
		    // Uses the two-argument constructor, so its tooltip comes from the resource "ralrarel"
		    // and its image is "ralrarel.gif".
		    actions.Add(new BrowserClickAction("ralrarel", new BrowserClickAction.ActionFunc(this.ralrarel_click)));
		    actions.Add(new BrowserClickAction("recommend", new BrowserClickAction.ActionFunc(this.recommend_click), "Friends.png"));
		    actions.Add(new BrowserClickAction("gift", new BrowserClickAction.ActionFunc(this.gift_click), "Gift.png"));
		    actions.Add(new BrowserClickAction("email", new BrowserClickAction.ActionFunc(this.email_click), "Email.png"));
		    actions.Add(new BrowserClickAction("options", new BrowserClickAction.ActionFunc(this.options_click), "Options.png"));
		    actions.Add(new BrowserClickAction("delete", new BrowserClickAction.ActionFunc(this.delete_click), "Delete.png"));
		    actions.Add(new BrowserClickAction("block", new BrowserClickAction.ActionFunc(this.block_click), "Block.png"));
		    actions.Add(new BrowserClickAction("print", new BrowserClickAction.ActionFunc(this.print_click), "Print.png"));
		    actions.Add(new BrowserClickAction("rotateACW", new BrowserClickAction.ActionFunc(this.rotateACW_click), "RotateAC.png"));
		    actions.Add(new BrowserClickAction("rotateCW", new BrowserClickAction.ActionFunc(this.rotateCW_click), "RotateCW.png"));
		    actions.Add(new BrowserClickAction("next", new BrowserClickAction.ActionFunc(this.next_click), "next.gif"));
		    actions.Add(new BrowserClickAction("prev", new BrowserClickAction.ActionFunc(this.prev_click), "prev.gif"));
		    actions.Add(new BrowserClickAction("exit", new BrowserClickAction.ActionFunc(this.exit_click), "Exit.png"));
		    // The ".gif" default image name matters only if the page element is an img; other tags
		    // get just a title.
		    actions.Add(new BrowserClickAction("logo", new BrowserClickAction.ActionFunc(this.about_click)));
		    actions.Add(new BrowserClickAction("terms", new BrowserClickAction.ActionFunc(this.terms_click)));
		    actions.Add(new BrowserClickAction("addressbook", new BrowserClickAction.ActionFunc(this.addressbook_click)));
		    actions.Add(new BrowserClickAction("cancelemail", new BrowserClickAction.ActionFunc(this.cancelemail_click)));
		    actions.Add(new BrowserClickAction("confirmemail", new BrowserClickAction.ActionFunc(this.confirmemail_click)));
		    // Cancel, confirm and success buttons reuse shared handlers, so changing one of those
		    // handlers affects every id that points to it.
		    actions.Add(new BrowserClickAction("cancelrecommend", new BrowserClickAction.ActionFunc(this.cancelemail_click)));
		    actions.Add(new BrowserClickAction("confirmrecommend", new BrowserClickAction.ActionFunc(this.confirmrecommend_click)));
		    actions.Add(new BrowserClickAction("nothanks", new BrowserClickAction.ActionFunc(this.nothanks_click)));
		    actions.Add(new BrowserClickAction("nointernetok", new BrowserClickAction.ActionFunc(this.nothanks_click)));
		    actions.Add(new BrowserClickAction("emailvericiationbutton1", new BrowserClickAction.ActionFunc(this.emailverificationbutton1_click)));
		    actions.Add(new BrowserClickAction("emailvericiationbutton2", new BrowserClickAction.ActionFunc(this.emailverificationbutton2_click)));
		    actions.Add(new BrowserClickAction("emailvericiationbutton3", new BrowserClickAction.ActionFunc(this.emailverificationbutton3_click)));
		    actions.Add(new BrowserClickAction("yesplease", new BrowserClickAction.ActionFunc(this.yesplease_click)));
		    actions.Add(new BrowserClickAction("cancelpayment", new BrowserClickAction.ActionFunc(this.nothanks_click)));
		    actions.Add(new BrowserClickAction("creditcard", new BrowserClickAction.ActionFunc(this.creditcard_click)));
		    actions.Add(new BrowserClickAction("sms", new BrowserClickAction.ActionFunc(this.sms_click)));
		    actions.Add(new BrowserClickAction("paypal", new BrowserClickAction.ActionFunc(this.paypal_click)));
		    actions.Add(new BrowserClickAction("cancelcreditcard", new BrowserClickAction.ActionFunc(this.nothanks_click)));
		    actions.Add(new BrowserClickAction("authorizecreditcard", new BrowserClickAction.ActionFunc(this.authorizecreditcard_click)));
		    actions.Add(new BrowserClickAction("cancelgift", new BrowserClickAction.ActionFunc(this.cancelgift_click)));
		    actions.Add(new BrowserClickAction("continuegift", new BrowserClickAction.ActionFunc(this.continuegift_click)));
		    actions.Add(new BrowserClickAction("promotionalcode", new BrowserClickAction.ActionFunc(this.promotionalcode_click)));
		    actions.Add(new BrowserClickAction("privacy", new BrowserClickAction.ActionFunc(this.privacy_click)));
		    actions.Add(new BrowserClickAction("paymentsuccesscancel", new BrowserClickAction.ActionFunc(this.cancelemail_click)));
		    actions.Add(new BrowserClickAction("paymentsuccessrecommend", new BrowserClickAction.ActionFunc(this.recommend_click)));
		    // A null function means no click handler is attached; the element still gets its alt
		    // text or title from the resources.
		    actions.Add(new BrowserClickAction("SSL", null));
		    
		    // appManager is shared with the rest of the program through Mibeno, so all local
		    // XML settings and server calls go through it.
		    appManager = Mibeno.appManager;
		    
		    //check purchasetype
			string saveCheckPaymentsPurchaseType = appManager.readLocalXML (appManager._xmlURI, 
			                                                                                   "checkpaymentspurchasetype");
			
			// The saved value was written with Convert.ToString of the enum in paymentBeginNotify,
			// so Enum.Parse reads back the same member name.
			if (!saveCheckPaymentsPurchaseType.StartsWith("ERROR") && saveCheckPaymentsPurchaseType != null) {
				checkPaymentsPurchaseType = (PurchaseType)Enum.Parse (typeof(PurchaseType), saveCheckPaymentsPurchaseType);
			}
			
			// A saved gift address is restored only if it passes helper.isEmail; otherwise
			// giftEmail stays null.
			string testGiftEmail = appManager.readLocalXML (appManager._xmlURI, 
			                                                                                   "giftemail");
			if (helper.isEmail (testGiftEmail)) {
				giftEmail = testGiftEmail;
			}		
		    
		}

		
		/// <summary>
		/// Restores the cursor and stops the slideshow thread before the components are released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			showCursor();
			
			//ter,inate the thread so the dotnet app exits properly!
			threadAlive = false;
			// The pulse wakes a thread blocked in Monitor.Wait right away, so it sees threadAlive
			// as false instead of sleeping out its timeout.
			lock (waitObject) {
  				Monitor.Pulse(waitObject);
  			}

  			// Counterpart of PictureList.Init in mibenoForm_Load.
  			PictureList.Destroy();

			if (disposing) {
				if (components != null) {
		         	components.Dispose();
		       	}
		   	}
		   	
		   	base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the hidden browser and the server-check timer and wires the form's mouse and
		/// keyboard events; the browser is shown only after the page finishes loading.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
          	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
          	this.browser = new System.Windows.Forms.WebBrowser();
          	this.serverCheckTimer = new System.Windows.Forms.Timer(this.components);
          	this.SuspendLayout();

          	this.browser.Anchor = System.Windows.Forms.AnchorStyles.None;
          	this.browser.CausesValidation = false;
          	this.browser.Location = new System.Drawing.Point(3, 3);
          	this.browser.Margin = new System.Windows.Forms.Padding(0);
          	this.browser.MinimumSize = new System.Drawing.Size(20, 20);
          	this.browser.Name = "browser";
          	this.browser.ScrollBarsEnabled = false;
          	this.browser.Size = new System.Drawing.Size(147, 142);
          	this.browser.TabIndex = 0;
          	this.browser.Visible = false;
          	this.browser.WebBrowserShortcutsEnabled = false;
          	this.browser.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.browser_PreviewKeyDown);
          	this.browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.browser_DocumentCompleted);

          	this.serverCheckTimer.Enabled = true;
          	this.serverCheckTimer.Interval = 1500;
          	this.serverCheckTimer.Tick += new System.EventHandler(this.serverCheckTimer_Tick);


          	this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
          	this.AutoSize = true;
          	this.BackColor = System.Drawing.Color.Black;
          	this.ClientSize = new System.Drawing.Size(292, 273);
          	this.Controls.Add(this.browser);
          	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
          	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
          	this.Name = "MainForm";
          	this.Text = "mibenoMainWindow";
          	this.Load += new System.EventHandler(this.mibenoForm_Load);
          	this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseEvent);
          	this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
          	this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			
			
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Loads main.htm from the assembly's embedded resources, sizes the form and browser, and
		/// sets the page text; the rest of the setup happens in browser_DocumentCompleted once the
		/// page has loaded.
		/// </summary>
		void mibenoForm_Load(object sender, EventArgs e)
		{
           	PictureList.Init();

           	int width = 0, height = 0;
           	
           	string html;
           	
			System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
	        System.IO.Stream str = assem.GetManifestResourceStream("mibeno.main.htm");
		    System.IO.StreamReader sr = new System.IO.StreamReader(str);
		    html = sr.ReadToEnd();
		    sr.Dispose();
		    str.Dispose();

		    if (!debugMode) {
		    
			    // The form reaches from (0,0) to the largest right and bottom edges of any screen:
			    // two 1920x1080 screens side by side give 3840x1080.
			    for (int i = 0; i < Screen.AllScreens.Length; i++) {
			    	width = Math.Max(Screen.AllScreens[i].Bounds.Right, width);
			    	height = Math.Max(Screen.AllScreens[i].Bounds.Bottom, height);
			    }
			    
				this.Top = 0;
				this.Left = 0;
				this.Width = width;
				this.Height = height;
				
				
				//for now we have only one browser, sized to the primary monitor.
				browser.Top = 0;
				browser.Left = 0;
				// The browser covers only the first screen in AllScreens, while the form covers
				// the whole area.
				browser.Width = Screen.AllScreens[0].Bounds.Width;;
				browser.Height = Screen.AllScreens[0].Bounds.Height;
				
				browser.IsWebBrowserContextMenuEnabled = false;
				TopMost = true;
	
			}
			else {
					
	       		// In debug mode the form covers only the last screen in the list, shows the
	       		// browser context menu and is not TopMost.
	       		Rectangle screen = Screen.AllScreens[Screen.AllScreens.Length - 1].Bounds;
				this.Top = screen.Top;
				this.Left = screen.Left;
				this.Width = screen.Width;
				this.Height = screen.Height;

				browser.Top = 0;
				browser.Left = 0;
				browser.Width = screen.Width;
				browser.Height = screen.Height;

				browser.IsWebBrowserContextMenuEnabled = true;
				
			}
			// Page script can reach this form's public members through window.external.
			browser.ObjectForScripting = this;
     	   	// Loading is asynchronous; browser_DocumentCompleted runs when the page is ready.
     	   	browser.DocumentText = html;		
			
		}
		
		void OnMouseEvent(object sender, MouseEventArgs e)
		{
			userActivity();
		}
		
		void mibenoForm_KeyDown(object sender, KeyEventArgs e)
		{
			userActivity();
		}
		
		/// <summary>
		/// Central state machine: it sets mode, shows the matching popup or chrome, then pulses the
		/// slideshow thread. A request for the current mode does nothing. BUMPMODE never equals
		/// mode, so it passes the check and is swapped for the current mode; for example, in GIFT
		/// it runs the GIFT case again and redraws the gift form once email is verified.
		/// </summary>
		void switchMode(Mode newMode) {
					
		   	HtmlElement buttonBar = browser.Document.GetElementById("buttonBar");
		   	HtmlElement inputbox = browser.Document.GetElementById("emailtext");
		   	
		   	if (mode == newMode) return;

		   	if (newMode == Mode.BUMPMODE) {
		   		newMode = mode;
		   	}
		   	
		   	mode = newMode;
		
			switch (mode) {
				case Mode.UTILITY: {
					// mode is already UTILITY at this point; with no photo, the page is not
					// updated and the thread is not pulsed.
					if (photo == null) return;
					
					checkPrevButton();
					checkNoImage();
					
					browser.Document.InvokeScript ("resetForms");
					showCursor();

					buttonBar.Style = "visibility:visible";
					hidePopupDiv();
					browser.Document.GetElementById("logo").Style = "visibility:visible";
					// A fade time of 0 makes the page elements appear at once.
					browser.Document.InvokeScript("fadeIn", new object[]{0});	
					
					showCursor();

				}
				break;
				
				case Mode.SLIDESHOW: {
					
					// Entering the slideshow abandons any rename in progress: the name box is
					// hidden and its value is reset to the current file name.
					nameBoxedFocused = false;
					HtmlElement nameBox = browser.Document.GetElementById("nameBox");
					nameBox.Style = "visibility:hidden";
					
					if (photo != null) {
						browser.Document.GetElementById ("nameControl").SetAttribute ("value", photo.getFilename());
					}
					
					browser.Focus();
					browser.Document.InvokeScript ("resetForms");
					
					buttonBar.Style = "visibility:hidden";
					hidePopupDiv();
					browser.Document.GetElementById("logo").Style = "visibility:hidden";
					hideCursor();

				}
				break;
				
				// Both email modes share one popup that differs only in title and default note.
				// With an unverified address, mode stays EMAILPIC or EMAILRECOMMEND behind the
				// verification popup, so the timer can bump it once verification arrives.
				case Mode.EMAILPIC: 
				case Mode.EMAILRECOMMEND: {
					if (Options.isEmailVerified()) {
						HtmlElement personalnoteInput = browser.Document.GetElementById("personalnote");
						if (mode == Mode.EMAILPIC) {
							inputbox.InnerText = resourceManager.GetString("emailTitle");
							personalnoteInput.InnerHtml = resourceManager.GetString("emailPersonalNote");
						}
						else {
							inputbox.InnerText = resourceManager.GetString("recommendTitle");
							personalnoteInput.InnerHtml = resourceManager.GetString("recommendPersonalNote");
						}
						showPopupDivFullScreen("emailDiv", 60);
					}
					else {
						noEmailPopup();
					}
				}
				break;
	
				// Needs a verified email and a reachable server; getCost also fills cccost and the
				// payment fields.
				case Mode.GIFT:	{	
					if (Options.isEmailVerified()) {
						if (isInternet()) {
						    
						    setElementText("giftCost", getCost());
						    setElementText("personalnotegift", Resources.giftPersonalNote);
						    showPopupDivFullScreen ("giftDiv", 60);
		    			}
						else {
		   					setElementText("internetAccessRequired", Resources.internetRequiredGift);
		   					showPopupDivFullScreen ("nointernetDiv", 60);
		   				}
		   			}
					else {
						noEmailPopup();
					}
				}
				break;
				
				case Mode.RECOMMEND: {
					showPopupDivFullScreen ("recommendDiv", 60);
				}
				break;
				
				case Mode.EXPIRED: {
					if (isInternet()) {
						showPopupDivFullScreen ("expiredDiv", 60);
					}
					else {
	   					setElementText("internetAccessRequired", Resources.internetRequiredPurchase);
	   					showPopupDivFullScreen ("nointernetDiv", 60);
					}
				}
					
				break;
				
				// getCost returns text containing "ERROR" only when even the USD fallback price
				// fails, and then the no-internet popup is shown instead.
				case Mode.PAYMENTOPTIONS: {
					String costString = getCost();
					if (costString.Contains("ERROR")) {
						setElementText("internetAccessRequired", Resources.internetRequiredPurchase);
		   				showPopupDivFullScreen ("nointernetDiv", 60);
					}   	
					else {		
			   			setElementText("cost", costString);
						showPopupDivFullScreen ("paymentOptions", 60);
					}
				
				}
				break;
				
				// The country options are rebuilt each time the card form is opened.
				case Mode.CREDITCARD: {
					setElementHtml("countriesList", helper.getCountryHtmlOptions());
					showPopupDivFullScreen ("creditcardDiv", 60);
				}
				break;

				case Mode.PAYMENTSUCCESS: {
						showCursor();
						showPopupDivFullScreen ("paymentSuccessDiv", 60);
				}
				
				break;

			}
			
			//unlock the threads :D
			lock (waitObject) {
  				// For example, entering SLIDESHOW starts the fade-out at once instead of after up
  				// to a second of the idle wait.
  				Monitor.Pulse(waitObject);
  			}
		}
		
		/// <summary>
		/// Shows one of two button layouts depending on whether the stored address passes
		/// helper.isEmail; the emailverificationbutton handlers branch on the same test, so each
		/// label matches what its button does.
		/// </summary>
		void noEmailPopup() {
			setElementText("unverifiedemail", Options.getEmailAddress());
			if (helper.isEmail(Options.getEmailAddress())) {
			   	setElementHtml("emailvericiationbutton1", "Resend<br/ >Verification Email");
			   	setElementHtml("emailvericiationbutton2", "Enter New<br />Email Address");
			   	// The third button is rebuilt from HTML each time, so the new element needs its
			   	// click handler attached again below.
			   	setElementHtml("emailvericiationbutton3div", "<button onFocus='this.blur();' style='width:120px;' id='emailvericiationbutton3'>Cancel</button>");
			  	HtmlElement cancel = browser.Document.GetElementById("emailvericiationbutton3");
			   	cancel.Click += new HtmlElementEventHandler(this.nothanks_click);

			   	
			}
			else {
				setElementHtml("emailvericiationbutton1", "Enter New<br />Email Address");
			   	setElementHtml("emailvericiationbutton2", "Cancel");
			   	setElementHtml("emailvericiationbutton3div", "");

			}

			showPopupDivFullScreen ("unverifiedEmailDiv", 60);

			
			
		}
		
		/// <summary>
		/// Runs only for licences whose type contains "Trial". Prompts for a recommendation each
		/// time the points gained since the last prompt reach the threshold, which defaults to 30.
		/// Example: last 40 and total 72 give 32 ≥ 30, so 72 is stored and the popup shows; the
		/// next prompt comes at 102.
		/// </summary>
		void checkRecommend() {
			
		  	string licence_type = appManager.readLocalXML (appManager._xmlURI, "licence_type");
			if (licence_type.Contains ("Trial")) {
				
				string lastRecommendPointsString = appManager.readLocalXML (appManager._xmlURI, "lastrecommendpoints");
				string nextRecommendPointsString = appManager.readLocalXML (appManager._xmlURI, "points_recommend");

				long lastRecommendPoints = 0;
				long totalPoints = appManager.getTotalPoints();
				long nextRecommendPoints = 30;
			
				if (!lastRecommendPointsString.StartsWith("ERROR")) {
					lastRecommendPoints = Convert.ToInt64 (lastRecommendPointsString);
				}
					
				if (!nextRecommendPointsString.StartsWith("ERROR")) {
					nextRecommendPoints = Convert.ToInt64 (nextRecommendPointsString);
				}
				
				if (totalPoints - lastRecommendPoints >= nextRecommendPoints) {
					lastRecommendPoints = totalPoints;
					appManager.createXMLnode (appManager._xmlURI, "lastrecommendpoints", Convert.ToString (lastRecommendPoints));
					switchMode (Mode.RECOMMEND);
				} 
			}
		}
		
		/// <summary>
		/// isAlive blocks on the server, so the wait cursor covers the call.
		/// </summary>
		bool isInternet () {
			Cursor.Current = Cursors.WaitCursor;
			bool alive = appManager.isAlive ();
			Cursor.Current = Cursors.Default;
			return alive;
		}
		
		/// <summary>
		/// Overloads default the overlay opacity to 100 and accept either an element or its id.
		/// </summary>
		void showPopupDivFullScreen (HtmlElement div) {
			showPopupDivFullScreen (div, 100);
		}
		
		void showPopupDivFullScreen (String divId, int transparency) {
			showPopupDivFullScreen (browser.Document.GetElementById(divId), transparency);
		}
		
		void showPopupDivFullScreen (String divId) {
			showPopupDivFullScreen (browser.Document.GetElementById(divId), 100);
		}
		
		/// <summary>
		/// Public, so page script can read the browser's size through window.external.
		/// </summary>
		public int getBrowserWidth () {
			return browser.Width;
		}
		
		public int getBrowserHeight () {
			return browser.Height;
		}
		
		/// <summary>
		/// Hides any previous popup, then sizes the div to the browser and shows the "panel"
		/// overlay behind it with an IE alpha filter, whose opacity runs from 0 to 100. The overlay
		/// is sized to the form rather than to the browser.
		/// </summary>
		void showPopupDivFullScreen (HtmlElement div, int transparency) {
		
			if (popupDiv != null) {
				popupDiv.Style = "visibility:hidden;";
			}
			
			div.SetAttribute("width", Convert.ToString(browser.Width));
			div.SetAttribute("height", Convert.ToString(browser.Height));
			div.Style = "visibility:visible;width:" + Convert.ToString(browser.Width) + ";height:" + Convert.ToString(browser.Height) + ";";
			HtmlElement overlay = browser.Document.GetElementById("panel");
			overlay.SetAttribute("width", Convert.ToString(browser.Width));
			overlay.SetAttribute("height", Convert.ToString(browser.Height));
			overlay.Style = "filter:alpha(opacity=" + transparency + ");visibility:visible;width:" + Convert.ToString(Width) + ";height:" + Convert.ToString(Height) + ";";

			popupDiv = div;

		}
		
		/// <summary>
		/// Does nothing when no popup is shown.
		/// </summary>
		void hidePopupDiv() {
			if (popupDiv != null) {
				popupDiv.Style = "visibility:hidden;";
				HtmlElement overlay = browser.Document.GetElementById("panel");
				overlay.Style = "visibility:hidden;";
				popupDiv = null;
			}
		}
		
		/// <summary>
		/// Looks up the price in the current region's currency.
		/// </summary>
		string getCost() {
			return (getCost(null));

		}
		
		/// <summary>
		/// Returns the display string and, as side effects, sets paymentCurrency, paymentAmmount
		/// and the "cccost" element. With a null code, a region whose ISO code is EUR and symbol is
		/// € asks for the "EUR" price and returns "€" plus that price. If the answer contains
		/// "ERROR", it retries in USD with "$".
		/// </summary>
		string getCost(string currencyCode) {
	
			string currencySymbol;

			if (currencyCode == null) {
			    paymentCurrency = System.Globalization.RegionInfo.CurrentRegion.ISOCurrencySymbol;
			    currencySymbol = System.Globalization.RegionInfo.CurrentRegion.CurrencySymbol;
			}
			else {
				paymentCurrency = currencyCode;
				currencySymbol = helper.getCurrencySymbolFromCode(currencyCode);
			}
			
		   	paymentAmmount = appManager.getPrice (paymentCurrency);
		   	
		   	string costString = currencySymbol + paymentAmmount;
		   	
		   	//default to USD price
			if (paymentAmmount.Contains ("ERROR")) {
				paymentCurrency = "USD";
		    	paymentAmmount = appManager.getPrice (paymentCurrency);
		    	costString  = "$" + paymentAmmount;
			}
			
			setElementText("cccost", costString);	
			
			return costString;
		}
		
		void creditcard_click(object sender, HtmlElementEventArgs e) {
			switchMode(Mode.CREDITCARD);
		}
		
		/// <summary>
		/// With a valid stored address this button resends the verification email; otherwise it
		/// opens Options to enter a new address, matching the labels set in noEmailPopup.
		/// </summary>
		void emailverificationbutton1_click(object sender, HtmlElementEventArgs e) {
			if (helper.isEmail(Options.getEmailAddress())) {
				Options.reVerifyEmail();
				switchMode(Mode.UTILITY);
			}
			else {
				options_click (sender, e);
			}
		}
		
		void emailverificationbutton2_click(object sender, HtmlElementEventArgs e) {
			if (helper.isEmail(Options.getEmailAddress())) {
				options_click (sender, e);
			}
			else {
				nothanks_click (sender, e);
			}
		}
		
		void emailverificationbutton3_click(object sender, HtmlElementEventArgs e) {
			nothanks_click (sender, e);
		}
		
		/// <summary>
		/// Asks the server to store a receipt key for a personal or a gift purchase, then saves the
		/// purchase type for the timer. Returns false when the server is unreachable or answers
		/// with an ERROR string; DoWebBilling then does nothing further.
		/// </summary>
		public bool paymentBeginNotify() {

			if(appManager.isAlive()) {
				string receiptKey;
				if (purchaseType == PurchaseType.PERSONALCOPY) {
					receiptKey = appManager.storeReceiptKey ("receipt_key");
				}
				else {
					receiptKey = appManager.storeReceiptKey ("gift_receipt_key");
				}

				if (receiptKey.StartsWith("ERROR")) {
					// Resets the wait cursor that authorizecreditcard set before calling here.
					Cursor.Current = Cursors.Default;
					MessageBox.Show(this, receiptKey, Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				checkPaymentsPurchaseType = purchaseType;
				appManager.createXMLnode (appManager._xmlURI, "checkpaymentspurchasetype", Convert.ToString (checkPaymentsPurchaseType));

				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Runs for both web and card payments. For a gift, it emails the promotion to the gift
		/// recipient from the buyer's address, then replaces the paymentinitiated timestamp the
		/// timer polls on and shows the success popup.
		/// </summary>
		public void paymentSuccessNotify() {
			if(appManager.isAlive())
			{
				if (checkPaymentsPurchaseType == PurchaseType.GIFTCOPY) {
					appManager.sendPromotion (giftEmail, Options.getEmailAddress(), String.Format(Resources.giftSubject, Options.getEmailAddress()), giftPersonalNote);
				}
				
				appManager.createXMLnode(appManager._xmlURI, "paymentinitiated", null);
				switchMode(Mode.PAYMENTSUCCESS);
			}
			else
			{
				MessageBox.Show(resourceManager.GetString("serverError"), Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		/// <summary>
		/// setDialogActive brackets the modal dialog so that mouse moves over it do not count as
		/// activity; clearing it restarts the idle timer.
		/// </summary>
		void terms_click (object sender, HtmlElementEventArgs e) {
			setDialogActive (true);
			TermsDialog termsDialog = new TermsDialog(TermType.PAYMENTTERMS);
			termsDialog.ShowDialog (this);
			setDialogActive(false);
		}
		
		/// <summary>
		/// Recomputes the shown cost when the selected country maps to a different currency;
		/// getCost itself rewrites paymentCurrency and cccost.
		/// </summary>
		public void countryChanged() {
			string countryCode = getFormElementValue("countryCode");
			string currencyCode = helper.getCurrencyCode(countryCode);
			if (!currencyCode.Equals(paymentCurrency)) {
				paymentCurrency = currencyCode;
				setElementText("cccost", getCost(paymentCurrency));
			}
		}
		
		/// <summary>
		/// Collects the card form, reprices in the billing country's currency, and checks required
		/// fields and the card number's Luhn checksum. It then registers the payment with
		/// paymentBeginNotify before sending the card. Any failure leaves the user on the form with
		/// a message.
		/// </summary>
		void authorizecreditcard_click(object sender, HtmlElementEventArgs e) {

			ObteZo.creditcard  cardA = new ObteZo.creditcard ();
		
			cardA.firstName = getFormElementValue("firstName");
			cardA.lastName = getFormElementValue("lastName");
			cardA.creditCardNumber = getFormElementValue("creditCardNumber");
			cardA.expDateMonth = getFormElementValue("expDateMonth");
			cardA.expDateYear = getFormElementValue("expDateYear");
			cardA.cvv2Number = getFormElementValue("cvv2Number");
			
			cardA.address1 = getFormElementValue("address1");
			cardA.address2 = getFormElementValue("address2");
			cardA.city = getFormElementValue("city");
			cardA.state = getFormElementValue("state");
			cardA.zip = getFormElementValue("zip");
			cardA.countryCode = getFormElementValue("countryCode");
			
			// Called for its side effect: paymentAmmount and paymentCurrency now match the billing
			// country, and the card takes them below.
			getCost (helper.getCurrencyCode(cardA.countryCode));
			
			cardA.amount = paymentAmmount;
			cardA.currencyCode = paymentCurrency;
			 
			
			
			cardA.paymentType = "Sale";
			cardA.benefactorEmail = Options.getEmailAddress();
			if (purchaseType == PurchaseType.GIFTCOPY) {
				cardA.beneficiaryEmail = giftEmail;
			}
			else {
				cardA.beneficiaryEmail = Options.getEmailAddress();
			}
			
			
			cardA.creditCardType = getFormElementValue("creditCardType");
			cardA.startDateMonth = getFormElementValue("startDateMonth");
			cardA.startDateYear = getFormElementValue("startDateYear");
			cardA.issueNumber = getFormElementValue("issueNumber");

			// Maestro and Solo cards are rejected only when the start date is incomplete and the
			// issue number is also blank; either one is enough.
			bool isMaestro = (cardA.creditCardType.Equals("Maestro") || cardA.creditCardType.Equals("Solo"));
			bool isStartDateEmpty = (helper.isBlankString(cardA.startDateYear) || helper.isBlankString(cardA.startDateMonth));

			if (helper.isBlankString(cardA.firstName) || helper.isBlankString(cardA.lastName) 
			|| helper.isBlankString(cardA.firstName) || helper.isBlankString(cardA.creditCardNumber)
			|| helper.isBlankString(cardA.expDateMonth) || helper.isBlankString(cardA.expDateYear)
			|| helper.isBlankString(cardA.address1)
			|| helper.isBlankString(cardA.city) || helper.isBlankString(cardA.state) || helper.isBlankString(cardA.zip)
			|| helper.isBlankString(cardA.countryCode)
			|| helper.isBlankString(cardA.state) || helper.isBlankString(cardA.cvv2Number)
			|| helper.isBlankString(cardA.creditCardType) 
			|| (isMaestro && isStartDateEmpty && helper.isBlankString(cardA.issueNumber))) {
				MessageBox.Show(Resources.formIncomplete, Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// The Luhn checksum catches most mistyped numbers before anything is sent.
			if (!helper.IsLUHNValid(cardA.creditCardNumber)) {
				MessageBox.Show(Resources.creditcardError, Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			Cursor.Current = Cursors.WaitCursor;
			string response;
			if (paymentBeginNotify()) {
				//Maestro is blocked so sub with MasterCard for now
				if (cardA.creditCardType.Equals("Maestro")) {
					cardA.creditCardType = "MasterCard";
				}
				response = appManager.sendCC (cardA, "TEST");

				Cursor.Current = Cursors.Default;
				// Success is recognised only by this exact response text; any other reply shows
				// the generic failure message.
				if (response == "Creditcard processed and product licenced") {
		   			paymentSuccessNotify();
				}
				else {
			   		MessageBox.Show("Unable to process your card right now. Please check your details and try again, try another card or choose another payment method", Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else {
				Cursor.Current = Cursors.Default;
				MessageBox.Show(resourceManager.GetString("serverError"), Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// A failed registration returns the user to the slideshow.
				switchMode(Mode.SLIDESHOW);
			}
		}
		
		void privacy_click(object sender, HtmlElementEventArgs e) {
			TermsDialog privacyDialogObject = new TermsDialog(TermType.PRIVACY);
			privacyDialogObject.ShowDialog(this);
		}
		
		void cancelgift_click(object sender, HtmlElementEventArgs e) {
			switchMode (Mode.UTILITY);
		}
		
		/// <summary>
		/// After the code dialog, a licence that no longer reads "Expired" sends the user back to
		/// the slideshow; otherwise the current popup stays.
		/// </summary>
		void promotionalcode_click (object sender, HtmlElementEventArgs e) {
			EnterPromotionCodeDialog enterCodeDialog = new EnterPromotionCodeDialog(false);
			enterCodeDialog.ShowDialog(this);
			
			//return them to the browser
			if(!appManager.licenceExpired().StartsWith("Expired")) {
				switchMode(Mode.SLIDESHOW);
			}

		}
		
		/// <summary>
		/// Requires the two address fields to match, be non-empty and pass helper.isEmail. The
		/// address is saved to local XML so the constructor can restore it after a restart.
		/// </summary>
		void continuegift_click(object sender, HtmlElementEventArgs e) {
			string giftemail = getFormElementValue("giftemail");
			string giftemailconfirm = getFormElementValue("giftemailconfirm");
			string personalnotegift = getFormElementValue("personalnotegift");

			if (!giftemail.Equals (giftemailconfirm) || giftemail.Length == 0) {
				MessageBox.Show(this, Resources.emailMatchError, Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			if (!helper.isEmail(giftemail)) {
				MessageBox.Show(this, Resources.emailError, Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			giftEmail = giftemail;
			giftPersonalNote = personalnotegift;
			purchaseType = PurchaseType.GIFTCOPY;
			
			appManager.createXMLnode(appManager._xmlURI, "giftemail", giftEmail);

			switchMode(Mode.PAYMENTOPTIONS);
		}
		
		void sms_click(object sender, HtmlElementEventArgs e) {
			DoWebBilling(PaymentType.ITELEBILL);
		}
		
		void paypal_click(object sender, HtmlElementEventArgs e) {
			DoWebBilling(PaymentType.PAYPAL);
		}
		
		/// <summary>
		/// Records the start time in paymentinitiated, which lets the timer poll for up to 15
		/// minutes. The timer keeps ticking while the modal dialog is open, so it can close the
		/// dialog when payment arrives. Afterwards the user goes back to utility mode unless
		/// success was already reached.
		/// </summary>
		void DoWebBilling(PaymentType paymentType) {
			if (paymentBeginNotify()) {
				// Written with the current culture's date format; serverCheckTimer_Tick parses it
				// back with Convert.ToDateTime in the same culture.
				appManager.createXMLnode(appManager._xmlURI, "paymentinitiated", Convert.ToString(DateTime.Now));
				paymentDialog = new PaymentDialog(this, paymentType, purchaseType);
				paymentDialog.ShowDialog(this);
				paymentDialog = null;
			
				if (mode != Mode.PAYMENTSUCCESS) {
					switchMode(Mode.UTILITY);
				}
			}
		}
		
		/// <summary>
		/// Opens the address through the shell, reports any launch error, and closes the form
		/// either way.
		/// </summary>
		void ralrarel_click(object sender, HtmlElementEventArgs e) {
			try {
				System.Diagnostics.Process.Start("http://www.photo-vendor.example");
			}
			catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			Close();
		}
		
	    /// <summary>
	    /// Hover swap: a src ending ".../Print.png" becomes ".../Print(over).png", but only if that
	    /// file exists in the application's images folder, so buttons without hover art keep their
	    /// normal image. Sources already in the "(over)" state are left alone.
	    /// </summary>
	    public void img_mouseenter(object sender, HtmlElementEventArgs e) {
			HtmlElement element = e.ToElement;
	    	string src = element.GetAttribute("src");
	    	if (!src.Contains ("(over)")) {
	    		src = src.Replace (".png", "(over).png");
	    		src = src.Replace (".gif", "(over).gif");
	    		string path = Options.appPath + @"\images\" + src.Substring (src.LastIndexOf ("/"));
	    		if (File.Exists (path)) {
	    			element.SetAttribute("src", src);
	    		}
	    	}
		}
	    
	   	/// <summary>
	   	/// Strips both the "(over)" and "(down)" suffixes, so the normal image comes back from
	   	/// either state.
	   	/// </summary>
	   	public void img_mouseleave(object sender, HtmlElementEventArgs e) {
			HtmlElement element = e.FromElement;
	    	string src = element.GetAttribute("src");
	    	if (src.Contains ("(over)")) {
	    		src = src.Replace ("(over).", ".");
	    	}
	    	if (src.Contains ("(down)")) {
	    		src = src.Replace ("(down).", ".");
	    	}
	    	element.SetAttribute("src", src);
		}
	   	
	   	/// <summary>
	   	/// "Print(over).png" first loses its hover suffix, becoming "Print.png", and then becomes
	   	/// "Print(down).png" if that file exists.
	   	/// </summary>
	   	public void img_mousedown(object sender, HtmlElementEventArgs e) {
	    	string src = (sender as HtmlElement).GetAttribute("src");
	    	if (!src.Contains ("(down)")) {
	    		if (src.Contains ("(over)")) {
	    			src = src.Replace ("(over).", ".");
	    		}
	    		src = src.Replace (".png", "(down).png");
	    		src = src.Replace (".gif", "(down).gif");
	    		string path = Options.appPath + @"\images\" + src.Substring (src.LastIndexOf ("/"));
	    		if (File.Exists (path)) {
		    		(sender as HtmlElement).SetAttribute("src", src);
	    		}
	    	}
		}
	    
	   	/// <summary>
	   	/// Releasing over the button turns "(down)" back into "(over)", since the pointer is still
	   	/// on it.
	   	/// </summary>
	   	public void img_mouseup(object sender, HtmlElementEventArgs e) {
	    	HtmlElement element = sender as HtmlElement;
	    	string src = element.GetAttribute("src");
	    	if (src.Contains ("(down)")) {
	    		src = src.Replace ("(down).", "(over).");
	    	}
	    	element.SetAttribute("src", src);    		
		}
	   	
	   	/// <summary>
	   	/// Shared by every cancel-style button; switchMode hides the popup and returns to utility
	   	/// mode.
	   	/// </summary>
	   	void nothanks_click(object sender, HtmlElementEventArgs e) {
			switchMode(Mode.UTILITY);
		}
	   	
		void yesplease_click(object sender, HtmlElementEventArgs e) {
			purchaseType = PurchaseType.PERSONALCOPY;
			switchMode (Mode.PAYMENTOPTIONS);
		}
		
		void confirmrecommend_click(object sender, HtmlElementEventArgs e) {
			switchMode (Mode.EMAILRECOMMEND);
		}
		
		/// <summary>
		/// Also called from keyPressed with null arguments, so it must not use them.
		/// </summary>
		void prev_click(object sender, HtmlElementEventArgs e) {
			if (PictureList.isPrev()) {
		    	photo = PictureList.getPrevPicture();
		    	clearImage();
		    	fadeInPhotoQuickly();
				browser.Focus();
				checkPrevButton();
			}
		}
		
		/// <summary>
		/// "inherit" lets the button follow its container's visibility, so it stays hidden while
		/// the button bar is hidden in the slideshow.
		/// </summary>
		void checkPrevButton() {
			if (PictureList.isPrev()) {
				browser.Document.GetElementById("prev").Style = "visibility:inherit";
			}
			else {
				browser.Document.GetElementById("prev").Style = "visibility:hidden";
			}
			
		}
		
		/// <summary>
		/// The name box is hidden whenever there is no image or the slideshow is running.
		/// </summary>
		void checkNoImage() {
		
			if (PictureList.isNoImage() || mode == Mode.SLIDESHOW) { 
				browser.Document.GetElementById("nameBox").Style = "visibility:hidden";
			}
			else {
				browser.Document.GetElementById("nameBox").Style = "visibility:visible";
					
			}
			
			
		}
		
		/// <summary>
		/// Unlike prev_click, this has no guard: PictureList decides what comes next. Also called
		/// from keyPressed with null arguments.
		/// </summary>
		void next_click(object sender, HtmlElementEventArgs e) {
	    	photo = PictureList.getNextPicture();
	    	clearImage();
	    	fadeInPhotoQuickly();
			browser.Focus();
			checkPrevButton();
			checkNoImage();
		}
		
		void rotateCW_click(object sender, HtmlElementEventArgs e) {
			rotate(false);
		}
		
		void rotateACW_click(object sender, HtmlElementEventArgs e) {
			rotate(true);
		}
		
		/// <summary>
		/// Runs only when the "Rotations" feature answer starts with "YES" and the licence does not
		/// start with "Expired"; otherwise it shows the expired popup. It redraws at once, counts
		/// the use and may prompt for a recommendation.
		/// </summary>
		void rotate (bool anticlockwise) {
			if (PictureList.isNoImage()) return;
			if (appManager.featureAvailable("Rotations").StartsWith ("YES") && !appManager.licenceExpired().StartsWith ("Expired")) {
			
		    	if (photo != null) {
		    		photo.rotate(anticlockwise);
		    	}
		    	
		    	clearImage();
		    	fadeInPhotoQuickly();
				browser.Focus();
				
				appManager.updateUsageCounter("Rotations", 1);
				checkRecommend();
			}
			else {
				switchMode(Mode.EXPIRED);
			}
	    	
		}
		
		/// <summary>
		/// The confirmation box is shown with dialogActive set. After deleting, pictureListChanged
		/// loads whatever PictureList now reports as current.
		/// </summary>
		void delete_click(object sender, HtmlElementEventArgs e)
		{	   
		    if (PictureList.isNoImage()) return;
			if(appManager.featureAvailable("Renames").StartsWith ("YES") && !appManager.licenceExpired().StartsWith ("Expired")) {
		    	setDialogActive(true);
				if (MessageBox.Show(this, "Are you sure you want to move this image to the recycling bin?", "Mibeno", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) {
		    		PictureList.deleteCurrentPhoto();
		    		pictureListChanged();
		    		
		    		appManager.updateUsageCounter("Deletes", 1);
					checkRecommend();
		    	}
				setDialogActive(false);
				browser.Focus();
			}
			else {
				switchMode(Mode.EXPIRED);
			}
		}
		
		/// <summary>
		/// Adds the current photo's folder to the blocked list while holding a lock on that list
		/// object, then notifies Options; no licence check is made here.
		/// </summary>
		void block_click(object sender, HtmlElementEventArgs e)
		{
		    if (PictureList.isNoImage()) return;

			lock(Options.getBlockedFolders()) {
		    	Options.getBlockedFolders().Add(new BlockableFolder(photo.getFolder()));
		    }
			Options.BlockedFoldersChangedNotify();

			userActivity();
		}
		
		/// <summary>
		/// Public; shows PictureList's current photo without a fade and refreshes the previous
		/// button and the name box.
		/// </summary>
		public void pictureListChanged()
		{
		    photo = PictureList.getCurrentPhoto();
		    fadeInPhotoQuickly();
		    checkPrevButton();
		    checkNoImage();
		    
		}
		
        public void gift_click(object sender, HtmlElementEventArgs e)
        {
         	switchMode(Mode.GIFT);
        }     
		
        void exit_click(object sender, HtmlElementEventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Shows the print dialog with dialogActive set; printing draws the current photo through
		/// printDoc_PrintPage.
		/// </summary>
		void print_click(object sender, HtmlElementEventArgs e)
		{
			if(appManager.featureAvailable("Prints").StartsWith ("YES") && !appManager.licenceExpired().StartsWith ("Expired")) 
			{		
				setDialogActive(true);
				
				PrintDocument printDoc1 = new PrintDocument();
				printDoc1.PrintPage += new PrintPageEventHandler(this.printDoc_PrintPage);
				PrintDialog printDialog1 = new PrintDialog();
				printDialog1.PrintToFile = false;
				printDialog1.Document = printDoc1;
				DialogResult result = printDialog1.ShowDialog(this); 
				if (result == DialogResult.OK)   
				{ 
			 		printDoc1.Print();
			 		appManager.updateUsageCounter ("Rotations", 1);
					checkRecommend();
				} 
				setDialogActive(false);
			}
			else {
				switchMode(Mode.EXPIRED);
			}
		}
		
		/// <summary>
		/// Scales the photo to fit the printable area and centres it. Example: an 800x1100 area and
		/// an 800x600 image give offsets of 0 and 250.
		/// </summary>
		void printDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
		 	Bitmap memImage = new Bitmap(photo.getPath());
			
		 	// Mono leaves the printable area empty (0 x 0), so there the page's bounds stand in for it.
		 	RectangleF area = e.PageSettings.PrintableArea.IsEmpty ? e.PageBounds : e.PageSettings.PrintableArea;
		 	Rectangle r = Photo.scaleImage(memImage, area.Width, area.Height, false);
		 	int leftOffset = (int)(area.Width - r.Width)/2;
		 	int topOffset = (int)(area.Height - r.Height)/2;
		 	
		 	e.Graphics.DrawImage(memImage, area.X + leftOffset, area.Y + topOffset, r.Width, r.Height);
		 	
		 	memImage.Dispose();
		}
		
		void about_click(object sender, HtmlElementEventArgs e)
		{
			setDialogActive(true);
			AboutBox aboutBox = new AboutBox(this);
			aboutBox.ShowDialog(this);
			setDialogActive(false);
			

		}
		
		/// <summary>
		/// Switching to UTILITY afterwards also closes any popup that led here, such as the email
		/// verification popup.
		/// </summary>
		void options_click(object sender, HtmlElementEventArgs e)
		{
			setDialogActive(true);
			OptionsDialog optionsDialog = new OptionsDialog();
			optionsDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			optionsDialog.ShowDialog(this);
			setDialogActive(false);
			
			//return the user to the browser window
			switchMode(Mode.UTILITY);

		}
		
		void recommend_click(object sender, HtmlElementEventArgs e) {
			switchMode(Mode.EMAILRECOMMEND);
		}

		/// <summary>
		/// Passes the chosen addresses to the page's setAddresses script only when the dialog
		/// produced any.
		/// </summary>
		void addressbook_click(object sender, HtmlElementEventArgs e)
		{
	    	setDialogActive(true);
			AddressBook addressBookDialog = new AddressBook();
			addressBookDialog.ShowDialog(this);
			setDialogActive(false);
		    
			if (addressBookDialog.addressesJson != null) {
				browser.Document.InvokeScript ("setAddresses", new object[]{addressBookDialog.addressesJson});
			}
		}
		
		/// <summary>
		/// Shared by the email, recommend and payment-success cancel buttons; clears the recipient
		/// box before leaving.
		/// </summary>
		void cancelemail_click(object sender, HtmlElementEventArgs e)
		{
		 	HtmlElement textBox = browser.Document.GetElementById("addresses");
			textBox.InnerText = "";
			
			switchMode(Mode.UTILITY);
		}
		
		void confirmemail_click(object sender, HtmlElementEventArgs e) {
			
			if(!(appManager.isAlive())) {
				MessageBox.Show(resourceManager.GetString("serverError"), Resources.messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			HtmlElement textBox = browser.Document.GetElementById("addresses");

			if (textBox.InnerText == null || textBox.InnerText.Length == 0) return;

			string[] listofrecipients;
			
			char[] delimiterChars = { ',', ';', ' '};
			listofrecipients = textBox.InnerText.Split(delimiterChars);

			for (int i = 0 ; i < listofrecipients.Length ; i++) {
				if (listofrecipients[i].Length > 0 && !helper.isEmail(listofrecipients[i])) {
					MessageBox.Show ("The address '" + listofrecipients[i] + "' is not a valid email address", "Mibeno", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}

			setDialogActive(true);
			String uploadUrl = null;
			// uploadImage returns the URL, or an ERROR string, before the transfer runs.
			// appManager.upload runs the transfer on a worker thread, while this loop updates the
			// progress every 50 ms and keeps the window responsive with DoEvents.
			if (mode == Mode.EMAILPIC) {
				uploadUrl = appManager.uploadImage (photo.getPath());
				Thread workerThread = new Thread(new ThreadStart(appManager.upload));
				workerThread.Start();
				
				ProgressDialog progressDialog = new ProgressDialog(this);
				
				progressDialog.Show(this);
				hidePopupDiv();
			    
			    while (!appManager.uploadFinished) {
			    	progressDialog.setProgress(Int16.Parse(appManager.uploadProgress));
			   		Application.DoEvents();
			   		Thread.Sleep(50);
			    }
			    progressDialog.Close();
			    
			    // Checked only after the upload loop ends, so the progress dialog is always closed
			    // first.
			    if (uploadUrl.StartsWith("ERROR")) {
					setDialogActive(false);
					MessageBox.Show ("Unable to upload image - check your internet connection", "Mibeno", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}
			
			Cursor.Current = Cursors.WaitCursor;
	        foreach (string recipient in listofrecipients)
	        {
	         	if (recipient.Length > 0) {
					if (mode == Mode.EMAILRECOMMEND) {
						appManager.sendFriend(recipient, Options.getEmailAddress(), Options.getEmailAddress() + " " + Resources.emailSubject, browser.Document.GetElementById("personalnote").InnerText);
					}
					else if(mode == Mode.EMAILPIC){
						appManager.sendImage(recipient, Options.getEmailAddress(), Options.getEmailAddress() + " " + Resources.emailPicSubject, browser.Document.GetElementById("personalnote").InnerText, uploadUrl);
					}
				}
	        }
			Cursor.Current = Cursors.Default;

	        //clear the recipient list
			textBox.InnerText = "";
			setDialogActive(false);
			// Counted once per send, however many recipients there are.
			if (mode == Mode.EMAILRECOMMEND) {
				appManager.updateUsageCounter("Recommend", 1);
			}
			switchMode(Mode.UTILITY);
			
		}
		
		void email_click(object sender, HtmlElementEventArgs e) {
		   if (PictureList.isNoImage()) return;
		   switchMode(Mode.EMAILPIC);

		}
		
		
		static string GetDefaultBrowserPath()
    	{
	        string key = "htmlfile\\shell\\open\\command";
	        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key, false);
	        // get default browser path
	        return ((string)registryKey.GetValue(null, null)).Split('"')[1];
    	}
		

	  	 /// <summary>
	  	 /// With the "Renames" feature allowed, a non-empty name renames the photo, and an empty
	  	 /// one still counts the use and returns to the slideshow. In every case the name fields
	  	 /// are then reset to whatever photo.getFilename returns.
	  	 /// </summary>
	  	 void attemptToRenamePhoto(string name)
		  {
		  	
		  	if (appManager.featureAvailable("Renames").StartsWith("YES") && !appManager.licenceExpired().StartsWith("Expired")) {
	
			  	if (name.Length > 0) {
		             photo.renameTo(name);
			  	}
			  	appManager.updateUsageCounter("Renames", 1);
		     	checkRecommend();
		     	switchMode (Mode.SLIDESHOW);
		  	}
		  	else {
				switchMode(Mode.EXPIRED);
			  }
		  	browser.Document.GetElementById ("nameControl").SetAttribute ("value", photo.getFilename());
		  	browser.Document.GetElementById ("imagepath").InnerText = photo.getFilename();


		  }
		
		/// <summary>
		/// Starts an instant fade-out and blanks the image and file name, so the next fadeInPhoto
		/// starts from an empty frame.
		/// </summary>
		void clearImage() {
	    	browser.Document.InvokeScript("fadeOut", new object[] {0});
	    	HtmlElement textBox;
	    	textBox = browser.Document.GetElementById("image");
			textBox.SetAttribute ("src", Options.appPath + @"\images\blank.gif");
	    	textBox = browser.Document.GetElementById("imagepath");
			textBox.InnerHtml = "";
		}
		    
		/// <summary>
		/// Focus moving to the "testDiv" or "image" elements keeps the edit open; focus moving
		/// anywhere else abandons it and restores the file name. A null target leaves the state
		/// unchanged.
		/// </summary>
		void namebox_lostfocus (object sender, HtmlElementEventArgs e)
		{
		 	if (e.ToElement != null) {
		 		if (e.ToElement.Id != "testDiv" && e.ToElement.Id != "image") {		 	
		 			nameBoxedFocused = false;
			    	browser.Document.GetElementById ("nameControl").SetAttribute ("value", photo.getFilename());	
			 	}
		 	}
		 	
		}
	
	    /// <summary>
	    /// Enter (key code 13) commits the rename. With Shift held, key codes 191 and 186 are
	    /// cancelled, so they never reach the box.
	    /// </summary>
	    void namebox_keypressed (object sender, HtmlElementEventArgs e)
	    {
	        if (e.KeyPressedCode == 13) {
	        	//the photo handles all the renaming stuff and returning you to the main window
	        	attemptToRenamePhoto (browser.Document.GetElementById("nameControl").GetAttribute ("value")); 
	        	nameBoxedFocused = false;
				browser.Focus();
				return;
	        }
	        if (e.ShiftKeyPressed) {
	            if (e.KeyPressedCode == 191 || e.KeyPressedCode == 186) {
	                e.ReturnValue = false;
	            }
	        }
	        
	    }
	    
	    /// <summary>
	    /// Opens the name box seeded with the key that started it: pressing 'b' in slideshow or
	    /// utility mode opens the box containing "b".
	    /// </summary>
	    void namebox_click (string name)
	    {
	    	HtmlElement renameControl = browser.Document.GetElementById("nameControl");
	    	
	    	if (PictureList.isNoImage()) return;
	    	if (name != null) {
	    		renameControl.SetAttribute ("value", name);
	    	}
	    	else {
		    	renameControl.SetAttribute ("value", "");
	    	}
	    	nameBoxedFocused = true;
	    	// The page's focusNameBox shows the box and gives it the focus.
	    	browser.Document.InvokeScript("focusNameBox");
	    	
	    	
	    }
	    
	    /// <summary>
	    /// Uses a save-file dialog as the rename UI, filtered to the photo's own extension. The
	    /// dialog pre-fills the name box's text, or the current name plus extension when the box
	    /// has no value, and highlights the name unless the user was typing.
	    /// </summary>
	    void picture_click (object sender, HtmlElementEventArgs e) {
	    	HtmlElement renameControl = browser.Document.GetElementById("nameControl");
	    	string nameControlValue = renameControl.GetAttribute ("value");
	        if (PictureList.isNoImage()) return;
	        
			if(appManager.featureAvailable("Renames").StartsWith ("YES") && !appManager.licenceExpired().StartsWith ("Expired")) 
		    {
		    
				// TickCount is in milliseconds, so a click within 200 ms of the dialog closing is
				// ignored.
				if (saveDialogClosed != 0 && Environment.TickCount - saveDialogClosed < 200) {
					//prevents the dialog appearing twice if you click image after closing with cancel...wierd behaviour
					return;
				}
		
		    	setDialogActive(true);
				SaveFileDialogWithHightlightSwitch renameDialog = new SaveFileDialogWithHightlightSwitch();
				string imageFilter = "Image Files (*" + photo.getExt() + ")|*" + photo.getExt();
				renameDialog.Title = "Rename Image To";
				renameDialog.Filter = imageFilter;
				renameDialog.InitialDirectory = photo.getFolder();
				renameDialog.HighlightFile = !nameBoxedFocused;
				
				if (nameControlValue == null) {
					renameDialog.FileName = photo.getFilename() + photo.getExt();
				}
				else {
					renameDialog.FileName = nameControlValue;
				}
				
				if (renameDialog.ShowDialog (this) == DialogResult.OK) {
					attemptToRenamePhoto (renameDialog.FileName);
				}
				saveDialogClosed = Environment.TickCount;
				setDialogActive(false);
				switchMode(Mode.SLIDESHOW);
			}
			else {
				switchMode(Mode.EXPIRED);
			}
	    }

		
	    void browser_mousemove(object sender, HtmlElementEventArgs e)
	    {
	        mouseMoved(e.MousePosition.X, e.MousePosition.Y);

	        
	        
	        // Mouse movement is still recorded above whether or not the browser default is
	        // suppressed.
	        if (mode == Mode.UTILITY || mode == Mode.SLIDESHOW) {	
		        //ReturnValue = false disables the browser default mouse over links, button clicks and maintains a silver cross cursor instead of an I beam 
		        //when over the image
		        e.ReturnValue = false;
		    }
	    }  
	    
	    void browser_mousedown(object sender, HtmlElementEventArgs e)
	    {
	        userActivity();
	    }
	    
	    /// <summary>
	    /// Blanks the image, then scales the photo into the browser minus a margin of 250 by 150
	    /// pixels: a 1920x1080 browser gives a 1670x930 box. It then sets the image size and source
	    /// and the file name fields, and runs the page's fadeIn for the given time (0 means
	    /// instant).
	    /// </summary>
	    void fadeInPhoto (int fadeInTime)
	    {
	    	
	    	//clear the image:
			HtmlElement textBox = browser.Document.GetElementById("image");
			textBox.SetAttribute ("src", Options.appPath + @"\images\blank.gif");
			
			//first calc width without new rotated photo to fit in width
			//noticed diff between clockwise and anticlockwise sometimes, so insert bias here
			int widthBias = 250;
			int heightBias = 150;
			
			int imageWidth = browser.Width - widthBias;
			int imageHeight = browser.Height - heightBias;
			
			System.Drawing.Rectangle r = photo.scaleImage(imageWidth, imageHeight);
			
			string imageUrl = photo.createBrowserImage(r);
			textBox.SetAttribute ("width", Convert.ToString(r.Width));
			textBox.SetAttribute ("height", Convert.ToString(r.Height));
			textBox.SetAttribute ("src", imageUrl);
			
	    	
	    	textBox = browser.Document.GetElementById("nameControl");
	    	textBox.SetAttribute ("value", photo.getFilename());
	    	
	    	textBox = browser.Document.GetElementById("imagepath");
	    	if (PictureList.isNoImage()) {
	    		textBox.InnerHtml = "";
	    	}
	    	else {
	    		textBox.InnerText = photo.getFilename();
	    	}
			
	    	browser.Document.InvokeScript("fadeIn", new object[] {fadeInTime});
	    }
	    
	    /// <summary>
	    /// Runs on the UI thread through Invoke from the slideshow thread; each call advances to
	    /// the next picture before fading it in.
	    /// </summary>
	    void fadeInFunc()
	    {

			
	    	photo = PictureList.getNextPicture();

		    fadeInPhoto(Options.fadeInTime);
	    }
	    
	    void fadeInPhotoQuickly()
	    {
		    fadeInPhoto(0);
	    }

	    void fadeOutFunc()
	    {
	    	browser.Document.InvokeScript("fadeOut", new object[] {Options.fadeOutTime});

	    }
	    
	    /// <summary>
	    /// One-time page setup: wires the rename box, the slideshow area and every action, sizes
	    /// the table and starts the slideshow thread. Thread.Start must not run twice, which the
	    /// loaded flag also prevents.
	    /// </summary>
	    void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			
	        if (loaded) return;
	        loaded = true;
	        
			HtmlElement textBox;
			textBox = browser.Document.GetElementById("nameControl");
			textBox.Click += new HtmlElementEventHandler(this.picture_click);
			textBox.LosingFocus += new HtmlElementEventHandler(this.namebox_lostfocus);
            textBox.KeyDown += new HtmlElementEventHandler(this.namebox_keypressed);
            textBox.SetAttribute("title", "Rename this photo");
            
            textBox = browser.Document.GetElementById("slideShow");
            textBox.Click += new HtmlElementEventHandler(this.picture_click);
            
            textBox = browser.Document.GetElementById("filmstrip");
            // The filmstrip background image is loaded from the application's images folder.
            textBox.Style = "padding-top:5px;padding-bottom:5px;background-position:top;background-repeat:no-repeat;background-image:url(\"" + Options.appPath + @"images\filmstrip.png" + "\");";

			HtmlElement element;
            foreach (BrowserClickAction action in actions) {
            	// Every action name must match an element id in main.htm, since the result is used
            	// without a null check.
            	element = browser.Document.GetElementById(action.name);
            	
            	if (action.function != null) {
            		element.Click += new HtmlElementEventHandler(action.function);
            	}
            	
            	// img elements get their image file, hover and press swaps, and alt text; other
            	// tags get only a title.
            	if (element.TagName.ToLower().Equals ("img")) {
            		element.SetAttribute ("src", Options.appPath + @"images\" + action.imagename);
            		element.MouseEnter += new HtmlElementEventHandler(this.img_mouseenter);
            		element.MouseLeave += new HtmlElementEventHandler(this.img_mouseleave);
            		element.MouseUp += new HtmlElementEventHandler(this.img_mouseup);
            		element.MouseDown += new HtmlElementEventHandler(this.img_mousedown);
            		if (action.description != null) {
				         element.SetAttribute("alt", action.description);
				    }
            	}
            	else {
            		if (action.description != null) {
				         element.SetAttribute("title", action.description);
				    }
				    
            	}
            }
			browser.Document.MouseMove += new HtmlElementEventHandler(this.browser_mousemove);
            browser.Document.MouseDown += new HtmlElementEventHandler(this.browser_mousedown);
            
            //we have to set the size of the table as a window resize event doesnt seem to get called on load
			textBox = browser.Document.GetElementById("tableRow");
			// The row takes the browser's full height so the page fills the screen.
			textBox.SetAttribute ("height", Convert.ToString(browser.Height));
            
			hideCursor();

			browser.Visible = true;
			// Started only here, after the elements the thread's fades touch exist.
			mainThread.Start();
			checkPrevButton();
			
		}
        
        /// <summary>
        /// Letters arrive as uppercase key values. The key is lowercased when Caps Lock and Shift
        /// are both on or both off: 'A' pressed with neither gives 'a' (97), while 'A' with Shift
        /// only stays 65. Non-letter codes such as 39 or 46 are unchanged by char.ToLower.
        /// </summary>
        void browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        	//the preview down key is caught by the control in focus (usually the webbrowser control
        	//so the usual KeyDown event doesn't recieve the event, but this function does
        	if ((Control.IsKeyLocked(Keys.CapsLock) == true && (e.Shift))
        	 || (Control.IsKeyLocked(Keys.CapsLock) == false && (e.Shift == false))) {
				keyPressed(char.ToLower((char)e.KeyValue));
			}
			else {
				keyPressed(e.KeyValue);
			}
        }
        
        /// <summary>
        /// In SLIDESHOW it fades out (skipped while there is no photo), waits up to fadeOutTime +
        /// 1000 ms, then fades in the next photo and waits fadeInTime + pictureHoldTime. For
        /// example, 1000, 1000 and 5000 give a cycle of at most 8 seconds. In other modes it waits
        /// up to 1 s and then runs the inactivity check. Any pulse ends a wait early.
        /// </summary>
        void threadFunc()
        {
        	while (threadAlive) {
            	try {
	                // this is the main thread loop
	                if (mode == Mode.SLIDESHOW && threadAlive) {
	                   
						if (photo != null && threadAlive) {

		                    //fadeOut                    
		                    this.Invoke(fadeOutDelegate);
		                    lock (waitObject) {
		                      	Monitor.Wait(waitObject, Options.fadeOutTime + 1000);
		                    }
						}
						
	                    // The mode is checked again because a pulse during the fade-out wait may
	                    // have left the slideshow.
	                    if (mode == Mode.SLIDESHOW && threadAlive) {
		                    //fade In
		                    this.Invoke(fadeInDelegate);
		                    lock (waitObject) {
		                      	Monitor.Wait(waitObject, Options.fadeInTime + Options.pictureHoldTime);
		                    }
						}
	                }
	                else if (threadAlive) {
	               
	                    lock (waitObject) {
	                        Monitor.Wait(waitObject, 1000);
	                    }
	                    
	                    // Checked again because Dispose may have run during the wait.
	                    if (threadAlive) {
		                    this.Invoke(checkInactivityDelegate);
		                }
	                }
	            }
	            catch (Exception e) {
	                // A step that fails, such as a photo that can no longer be read, is skipped and
	                // the loop goes on to the next.
	                Console.WriteLine(e);
	                continue;
	            }
			}
        }
        
    
        void OnMouseMove(object sender, MouseEventArgs e)
        {
        	mouseMoved(e.X, e.Y);
        }
        
        void OnKeyDown(object sender, KeyEventArgs e)
        {
         	if ((Control.IsKeyLocked(Keys.CapsLock) == true && (e.Shift))
        	 || (Control.IsKeyLocked(Keys.CapsLock) == false && (e.Shift == false))) {
				keyPressed(char.ToLower((char)e.KeyValue));
			}
			else {
				keyPressed(e.KeyValue);
			}
        }

	    /// <summary>
	    /// Ignores the bottom-left pixel (x &lt; 1 and y in the last row) and counts only moves
	    /// larger than mouseThreshold. The first position seen is stored as the baseline, so it
	    /// never counts as a move.
	    /// </summary>
	    public void mouseMoved(int x, int y)
	    {
	        if (x < 1 && y >= browser.Height - 1) {
	            // this is the hidden context menu, dont do anything
	            return;
	        }

	        Boolean bigMove = false;
	        if (mouseX == 0 && mouseY == 0) {
	            mouseX = x;
	            mouseY = y;
	        }

	        if (Math.Abs (mouseX - x) > mouseThreshold || Math.Abs (mouseY - y) > mouseThreshold) {
	            bigMove = true;
	        }

	        mouseX = x;
	        mouseY = y;

	        if (bigMove) {
	            userActivity();
	        }
	    }
	    
	    /// <summary>
	    /// Escape (27) closes the form. userActivity runs first and turns SLIDESHOW into UTILITY,
	    /// so the checks below see UTILITY. Arrow keys and letter capture are skipped while the
	    /// name box has focus, but the Delete key is handled either way.
	    /// </summary>
	    public void keyPressed(int keyCode)
	    {
			if (keyCode == 27) {
				Close();
				return;
			}

		   	userActivity(); //to prevent the screensaver kicking in 
		    if (mode == Mode.UTILITY || mode == Mode.SLIDESHOW) {
				if (!nameBoxedFocused) {
					if (keyCode == 39) { //right arrow
						next_click (null, null);
					}
					if (keyCode == 37) { //left arrow
						prev_click (null, null);
					}
				}
				if (keyCode == 46) { //delete key
					delete_click (null, null);
					return;
				}
				if (!dialogActive && Char.IsLetterOrDigit((char)keyCode) && !nameBoxedFocused) {
					namebox_click (new String ((char)keyCode, 1));
				}
	       
	    	}
	    }
	    
	    /// <summary>
	    /// Any counted activity leaves the slideshow.
	    /// </summary>
	    public void userActivity() {
	        lastActivity = DateTime.Now.Ticks;
	        if (mode == Mode.SLIDESHOW) {
	            switchMode (Mode.UTILITY);
	        }
	    }
	    
	    /// <summary>
	    /// Runs only in UTILITY with no dialog open. Ticks divided by 10000 give milliseconds:
	    /// 35,000,000 ticks is 3500 ms, compared against Options.inActivityTime.
	    /// </summary>
	    public void checkInactivityFunc ()
	    {
	    	if (!dialogActive && mode == Mode.UTILITY) {
			    long millisecs = (DateTime.Now.Ticks - lastActivity)/10000;
		        long inactivity = Options.inActivityTime;
		        
		        if (nameBoxedFocused) {
	            	inactivity = 30000; //override to 30 seconds if editing a filename, so they dont disappear.
	            }
	
		        if (millisecs > inactivity) {
		            switchMode (Mode.SLIDESHOW);
		        }
	        }
	    }
	    
	    void notImplemented() 
	    {
		    setDialogActive(true);
	    	MessageBox.Show(this, "Feature not implemented yet!", "Mibeno", MessageBoxButtons.OK, MessageBoxIcon.Information);
	    	setDialogActive (false);
	    	
	    }
	    
	    /// <summary>
	    /// Clearing the flag counts as activity, so the idle timeout restarts from when the dialog
	    /// closed.
	    /// </summary>
	    void setDialogActive(bool dialogActive) {
	        this.dialogActive = dialogActive;
	    	if (!dialogActive) {
	    		userActivity();
	    	}
	    }

	    /// <summary>
	    /// Saves the position only on the first hide, so a repeated hide does not overwrite it with
	    /// the parked position; the pointer is parked 1000 pixels below the form.
	    /// </summary>
	    void hideCursor() {
			if (!cursorHidden) {
				oldCursorPos = Cursor.Position;
				Cursor.Position = new Point(0, Height + 1000);
			}
			Cursor.Hide();
			cursorHidden = true;
		}
   
	    void showCursor() {
			if (cursorHidden) {
				Cursor.Position = oldCursorPos;
			}
			Cursor.Show();
			cursorHidden = false;
		}
			
		/// <summary>
		/// The element must exist on the page, since GetElementById's result is used directly.
		/// </summary>
		string getFormElementValue(string id) {
			return browser.Document.GetElementById(id).GetAttribute("value");
		}
		
		void setElementText(string id, string text) {
			browser.Document.GetElementById(id).InnerText = text;
		}
		
		void setElementHtml(string id, string text) {
			browser.Document.GetElementById(id).InnerHtml = text;
		}
		
		void setElementVisibility(string id, bool visibility) {
			if (visibility) {
				browser.Document.GetElementById(id).Style = "visibility:visible";
			}
			else {
				browser.Document.GetElementById(id).Style = "visibility:hidden";
			}
		}
		
		/// <summary>
		/// While paymentinitiated holds a parsable time less than 15 minutes old, or the payment
		/// dialog is still open, it polls the personal or gift endpoint according to
		/// checkPaymentsPurchaseType. For example, a payment started 14 minutes ago is polled, and
		/// at 16 minutes polling stops unless the dialog is open. It then checks email
		/// verification.
		/// </summary>
		void serverCheckTimer_Tick(object sender, EventArgs e) {

			//check the payments
			string paymentInitiatedTime = appManager.readLocalXML(appManager._xmlURI, "paymentinitiated");
					
			if (paymentInitiatedTime != null && paymentInitiatedTime.Length > 0 && !paymentInitiatedTime.StartsWith("ERROR")) {
				DateTime paymentInitiatedDateTime = Convert.ToDateTime(paymentInitiatedTime);
				
				TimeSpan elapsed = DateTime.Now.Subtract(paymentInitiatedDateTime);
				
				string response;
				
				if (elapsed.TotalMinutes < 15 || paymentDialog != null) {
				
					if(appManager.isAlive())
					{
						
						if (checkPaymentsPurchaseType == PurchaseType.PERSONALCOPY) {
							response = appManager.checkPayments();
						}
						else {
							response = appManager.checkGiftPayments();
						}

						// Success is recognised only by these two exact response strings.
						if (response == "Payment received" || response == "Gift payment received") {
							paymentSuccessNotify();
							if (paymentDialog != null) {
								paymentDialog.Close();
								paymentDialog = null;
							}
						}
						
					}
				}
			}
			
			//check the email if necessary
			if (!Options.isEmailVerified()) {
				if (Options.checkEmailVerified()) {

				    // These are the modes whose popup depends on verification, so BUMPMODE redraws
				    // them now that the address is verified.
				    if (mode == Mode.GIFT || mode == Mode.EMAILPIC || mode == Mode.EMAILRECOMMEND) {
						switchMode(Mode.BUMPMODE);
					}
				}
			}
		}        
    
	}

}
