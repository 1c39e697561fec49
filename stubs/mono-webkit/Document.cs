// A plain stand-in for the browser engine (renderer) under Mono: the page, parsed by
// HtmlAgilityPack and kept as it is, with no layout and no script.
using System;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal sealed class Document : Node, IDocument
    {
        private const string BlankPage = "<html><head></head><body></body></html>";
        private const string BlankUrl = "about:blank";

        private readonly WebBrowser browser;

        // One Element per parsed node, so handlers attached through one HtmlElement wrapper
        // run for any other wrapper of the same element.
        private readonly ConditionalWeakTable<HtmlNode, Element> elements = new ConditionalWeakTable<HtmlNode, Element>();

        private HtmlNode root;
        private string url;

        internal Document(WebBrowser browser)
        {
            this.browser = browser;
            Load(BlankPage, BlankUrl);
        }

        private void Load(string html, string address)
        {
            root = Parse(html ?? "");
            if (root == null)
            {
                // A page with no top-level html element is wrapped in one here, and
                // HtmlAgilityPack adds no head or body to it, unlike a browser, which also adds
                // the missing head and body elements.
                root = Parse("<html>" + html + "</html>");
            }
            url = address;
        }

        private static HtmlNode Parse(string html)
        {
            HtmlAgilityPack.HtmlDocument parsed = new HtmlAgilityPack.HtmlDocument();
            parsed.LoadHtml(html);
            foreach (HtmlNode node in parsed.DocumentNode.ChildNodes)
            {
                if (node.NodeType == HtmlNodeType.Element && node.Name == "html")
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>A navigated address: nothing is fetched, so the page is blank.</summary>
        internal void LoadBlankPage(string address)
        {
            Load(BlankPage, address);
        }

        /// <summary>The page given to DocumentElement.OuterHTML, that is, to DocumentText.</summary>
        internal void LoadDocumentText(string html)
        {
            Load(html, BlankUrl);
            browser.RaiseLoadFinished(BlankUrl);
        }

        internal bool IsRoot(HtmlNode node)
        {
            return node == root;
        }

        internal Element Wrap(HtmlNode node)
        {
            return elements.GetValue(node, delegate(HtmlNode key) { return new Element(this, key); });
        }

        public IElement DocumentElement
        {
            get { return Wrap(root); }
        }

        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// The first element, in document order, whose id or name is the given one, ignoring case,
        /// as in the browser the program was written for.
        /// </summary>
        public IElement GetElementById(string id)
        {
            if (id == null)
            {
                return null;
            }
            foreach (HtmlNode node in root.DescendantsAndSelf())
            {
                if (node.NodeType != HtmlNodeType.Element)
                {
                    continue;
                }
                if (string.Equals(node.GetAttributeValue("id", null), id, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(node.GetAttributeValue("name", null), id, StringComparison.OrdinalIgnoreCase))
                {
                    return Wrap(node);
                }
            }
            return null;
        }

        /// <summary>Runs nothing: the call is recorded in WebBrowser.ScriptCalls.</summary>
        public string InvokeScript(string script)
        {
            WebBrowser.RecordScriptCall(script);
            return null;
        }

        // Not used by the program.
        public IElement Active
        {
            get { throw new NotSupportedException(); }
        }

        public string ActiveLinkColor
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IElementCollection Anchors
        {
            get { throw new NotSupportedException(); }
        }

        public IElementCollection Applets
        {
            get { throw new NotSupportedException(); }
        }

        public string Background
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string BackColor
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// This throws here, whereas a browser document gives its body element.
        /// </summary>
        public IElement Body
        {
            get { throw new NotSupportedException(); }
        }

        public string Charset
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string Cookie
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IDocumentType DocType
        {
            get { throw new NotSupportedException(); }
        }

        public string Domain
        {
            get { throw new NotSupportedException(); }
        }

        public string ForeColor
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IElementCollection Forms
        {
            get { throw new NotSupportedException(); }
        }

        public IElementCollection Images
        {
            get { throw new NotSupportedException(); }
        }

        public IDOMImplementation Implementation
        {
            get { throw new NotSupportedException(); }
        }

        public string LinkColor
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IElementCollection Links
        {
            get { throw new NotSupportedException(); }
        }

        public IStylesheetList Stylesheets
        {
            get { throw new NotSupportedException(); }
        }

        public string Title
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string VisitedLinkColor
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IWindow Window
        {
            get { throw new NotSupportedException(); }
        }

        public IAttribute CreateAttribute(string name)
        {
            throw new NotSupportedException();
        }

        public IElement CreateElement(string tagName)
        {
            throw new NotSupportedException();
        }

        public IElement GetElement(int x, int y)
        {
            throw new NotSupportedException();
        }

        public IElementCollection GetElementsByTagName(string id)
        {
            throw new NotSupportedException();
        }

        public void Write(string text)
        {
            throw new NotSupportedException();
        }

        public event EventHandler LoadStopped
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
    }
}
