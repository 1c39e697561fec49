// A plain stand-in for the browser engine (renderer) under Mono. Mono's WebBrowser loads it with
// MONO_BROWSER_ENGINE=webkit: it keeps the page as a DOM, runs no script and draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    /// <summary>
    /// The engine behind one System.Windows.Forms.WebBrowser. It holds a document from the start;
    /// setting the page (DocumentText) or navigating raises LoadFinished, so DocumentCompleted
    /// fires. Scripts are not run: each InvokeScript call is recorded in ScriptCalls instead.
    /// </summary>
    public class WebBrowser : IWebBrowser
    {
        private const int MaxScriptCalls = 100;

        private static readonly List<ScriptCall> scriptCalls = new List<ScriptCall>();
        private static string lastNavigatedUrl;

        private readonly Document document;
        private readonly Navigation navigation;
        private Control host;

        public WebBrowser()
        {
            document = new Document(this);
            navigation = new Navigation(this);
        }

        /// <summary>
        /// The last script calls of all instances, oldest first (at most 100). Mono's HtmlDocument
        /// passes InvokeScript(name, args) on as "eval ('name(args)');": strings in double quotes,
        /// other arguments as ToString() gives them.
        /// </summary>
        public static ReadOnlyCollection<ScriptCall> ScriptCalls
        {
            get
            {
                lock (scriptCalls)
                {
                    return new ReadOnlyCollection<ScriptCall>(scriptCalls.ToArray());
                }
            }
        }

        /// <summary>The address of the last Navigate of any instance, or null.</summary>
        public static string LastNavigatedUrl
        {
            get { return lastNavigatedUrl; }
        }

        public static void ClearScriptCalls()
        {
            lock (scriptCalls)
            {
                scriptCalls.Clear();
            }
        }

        internal static void RecordScriptCall(string script)
        {
            lock (scriptCalls)
            {
                scriptCalls.Add(new ScriptCall(script));
                if (scriptCalls.Count > MaxScriptCalls)
                {
                    scriptCalls.RemoveAt(0);
                }
            }
        }

        internal void NavigateTo(string url)
        {
            lastNavigatedUrl = url;
            document.LoadBlankPage(url);
            RaiseLoadFinished(url);
        }

        /// <summary>
        /// Keeps the page as it is and reports it finished at once, so that WebBrowser.Document,
        /// which Refresh has cleared, is there again before any later call.
        /// </summary>
        internal void Reload()
        {
            OnLoadFinished(document.Url);
        }

        /// <summary>
        /// Raises LoadFinished once the host's message loop runs again, as a browser reports a
        /// finished page after the call that started it.
        /// </summary>
        internal void RaiseLoadFinished(string url)
        {
            if (host != null && host.IsHandleCreated && !host.IsDisposed)
            {
                host.BeginInvoke(new MethodInvoker(delegate
                {
                    // BeginInvoke would keep an exception to itself: one thrown by a
                    // DocumentCompleted handler goes where any event handler's goes.
                    try
                    {
                        OnLoadFinished(url);
                    }
                    catch (System.Exception e)
                    {
                        Application.OnThreadException(e);
                    }
                }));
            }
            else
            {
                OnLoadFinished(url);
            }
        }

        private void OnLoadFinished(string url)
        {
            LoadFinishedEventHandler handler = LoadFinished;
            if (handler != null)
            {
                handler(this, new LoadFinishedEventArgs(url));
            }
        }

        public bool Load(IntPtr handle, int width, int height)
        {
            // Mouse down and move on the host control stand for the same events on the page.
            host = Control.FromHandle(handle);
            if (host != null)
            {
                host.MouseDown += delegate { document.FireEvent("mousedown"); };
                host.MouseMove += delegate { document.FireEvent("mousemove"); };
            }
            return true;
        }

        public void Shutdown()
        {
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void Resize(int width, int height)
        {
        }

        public void FocusOut()
        {
        }

        public IDocument Document
        {
            get { return document; }
        }

        public INavigation Navigation
        {
            get { return navigation; }
        }

        public event LoadFinishedEventHandler LoadFinished;

        // WebBrowserBase subscribes to these; the stand-in never raises them.
        public event NodeEventHandler MouseClick
        {
            add { }
            remove { }
        }

        public event EventHandler Focus
        {
            add { }
            remove { }
        }

        public event CreateNewWindowEventHandler CreateNewWindow
        {
            add { }
            remove { }
        }

        public event AlertEventHandler Alert
        {
            add { }
            remove { }
        }

        public event LoadStartedEventHandler LoadStarted
        {
            add { }
            remove { }
        }

        public event LoadCommitedEventHandler LoadCommited
        {
            add { }
            remove { }
        }

        public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged
        {
            add { }
            remove { }
        }

        public event StatusChangedEventHandler StatusChanged
        {
            add { }
            remove { }
        }

        public event SecurityChangedEventHandler SecurityChanged
        {
            add { }
            remove { }
        }

        public event ContextMenuEventHandler ContextMenuShown
        {
            add { }
            remove { }
        }

        // Not used by the program.
        public bool Initialized
        {
            get { throw new NotSupportedException(); }
        }

        public IWindow Window
        {
            get { throw new NotSupportedException(); }
        }

        public bool Offline
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public void FocusIn(FocusOption focus)
        {
            throw new NotSupportedException();
        }

        public void Render(byte[] data)
        {
            throw new NotSupportedException();
        }

        public void Render(string html)
        {
            throw new NotSupportedException();
        }

        public void Render(string html, string uri, string contentType)
        {
            throw new NotSupportedException();
        }

        public void ExecuteScript(string script)
        {
            throw new NotSupportedException();
        }

        public event NodeEventHandler KeyDown
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler KeyPress
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler KeyUp
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler MouseDoubleClick
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler MouseDown
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler MouseEnter
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler MouseLeave
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler MouseMove
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NodeEventHandler MouseUp
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event NavigationRequestedEventHandler NavigationRequested
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
    }
}
