/*
 * Event arguments for a cancelable browser navigation, carrying the target URL, frame name,
 * navigation context, post data and an automation object to handlers. Handlers can cancel through
 * the inherited Cancel flag, and can swap the automation object or post data.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace ExtendedWebBrowser2
{
    internal class BrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Backs AutomationObject: it starts as the constructor's automation argument and can be
        /// replaced through the setter.
        /// </summary>
        private object _pDisp;
        private object _postData;

        public Uri Url
        {
            get { return _Url; }
        } Uri _Url;

        public string Frame
        {
            get { return _Frame; }
        } string _Frame;


        public UrlContext NavigationContext
        {
            get
            {
                return navigationContext;
            }
        } UrlContext navigationContext;

        /// <summary>
        /// The constructor never sets this, so it stays null until a caller assigns it.
        /// </summary>
        public object postData
        {
            get
            {
                return _postData;
            }
            set
            {
                _postData = value;
            }
        }

        /// <summary>
        /// Allow us to retrieve or attach automation data at the last minute
        /// </summary>
        public object AutomationObject
        {
            get
            {
                return this._pDisp;
            }
            set
            {
                _pDisp = value;
            }
        }

        /// <summary>
        /// Url, Frame and NavigationContext are fixed here, since they have no setters.
        /// </summary>
        public BrowserExtendedNavigatingEventArgs(object automation, Uri url, string frame, UrlContext navigationContext)
        {
            this._Url = url;
            this._Frame = frame;
            this.navigationContext = navigationContext;
            _pDisp = automation;
        }

    }
}
