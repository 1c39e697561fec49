// A plain stand-in for the browser engine (renderer) under Mono: navigation only records the
// address, as nothing is fetched or shown.
using System;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal sealed class Navigation : INavigation
    {
        private readonly WebBrowser browser;

        internal Navigation(WebBrowser browser)
        {
            this.browser = browser;
        }

        // Every WebBrowser.Navigate overload ends here.
        public void Go(string url)
        {
            browser.NavigateTo(url);
        }

        // WebBrowser.Refresh ends here. Mono's Control calls Refresh when it hides a control whose
        // parent is not created yet, as MainForm's InitializeComponent does.
        public void Reload(ReloadOption option)
        {
            browser.Reload();
        }

        // Not used by the program.
        public bool CanGoBack
        {
            get { throw new NotSupportedException(); }
        }

        public bool CanGoForward
        {
            get { throw new NotSupportedException(); }
        }

        public int HistoryCount
        {
            get { throw new NotSupportedException(); }
        }

        public bool Back()
        {
            throw new NotSupportedException();
        }

        public bool Forward()
        {
            throw new NotSupportedException();
        }

        public void Home()
        {
            throw new NotSupportedException();
        }

        public void Reload()
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
            throw new NotSupportedException();
        }

        public void Go(int index)
        {
            throw new NotSupportedException();
        }

        public void Go(int index, bool relative)
        {
            throw new NotSupportedException();
        }

        public void Go(string url, LoadFlags flags)
        {
            throw new NotSupportedException();
        }
    }
}
