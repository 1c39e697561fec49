// A plain stand-in for the browser engine (renderer) under Mono: one element of the page, with
// its tag name, attributes, style and content as they were parsed or set.
using System;
using System.IO;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal sealed class Element : Node, IElement
    {
        private readonly Document owner;
        private readonly HtmlNode node;

        internal Element(Document owner, HtmlNode node)
        {
            this.owner = owner;
            this.node = node;
        }

        public string TagName
        {
            get { return node.Name.ToUpperInvariant(); }
        }

        /// <summary>
        /// The attribute's value, or "" when it is missing. The value of a select is that of its
        /// selected option, the value of a textarea its text.
        /// </summary>
        public string GetAttribute(string name)
        {
            if (node.Name == "select" && string.Equals(name, "value", StringComparison.OrdinalIgnoreCase))
            {
                return SelectedValue();
            }
            if (node.Name == "textarea" && string.Equals(name, "value", StringComparison.OrdinalIgnoreCase))
            {
                return InnerText;
            }
            return AttributeValue(node, name) ?? "";
        }

        public void SetAttribute(string name, string value)
        {
            node.SetAttributeValue(name, HtmlDocument.HtmlEncode(value ?? ""));
        }

        public string Style
        {
            get { return GetAttribute("style"); }
            set { SetAttribute("style", value); }
        }

        public string InnerText
        {
            // This gives the text of every descendant text node as written, including any script
            // or style contents, whereas a browser's innerText leaves those out and follows the
            // rendered layout.
            get { return HtmlEntity.DeEntitize(node.InnerText); }
            set
            {
                node.RemoveAllChildren();
                node.AppendChild(node.OwnerDocument.CreateTextNode(HtmlDocument.HtmlEncode(value ?? "")));
            }
        }

        public string InnerHTML
        {
            get { return node.InnerHtml; }
            set { node.InnerHtml = value ?? ""; }
        }

        /// <summary>Only the document element takes new HTML: that is a new page (DocumentText).</summary>
        public string OuterHTML
        {
            get { return node.OuterHtml; }
            set
            {
                if (!owner.IsRoot(node))
                {
                    // Any element other than the document element throws here, whereas in a
                    // browser setting outerHTML replaces that element in place with the parsed
                    // HTML.
                    throw new NotSupportedException();
                }
                owner.LoadDocumentText(value);
            }
        }

        // A single select shows its last option marked selected, or else its first option.
        private string SelectedValue()
        {
            HtmlNode selected = null;
            foreach (HtmlNode option in node.Descendants("option"))
            {
                if (selected == null || option.Attributes["selected"] != null)
                {
                    selected = option;
                }
            }
            if (selected == null)
            {
                return "";
            }
            // An option without a value attribute gives its text trimmed at both ends, whereas a
            // browser also collapses each run of inner whitespace to one space.
            return AttributeValue(selected, "value") ?? HtmlEntity.DeEntitize(selected.InnerText).Trim();
        }

        private static string AttributeValue(HtmlNode element, string name)
        {
            HtmlAttribute attribute = element.Attributes[name];
            return attribute == null ? null : HtmlEntity.DeEntitize(attribute.Value);
        }

        // Not used by the program.
        public IElementCollection All
        {
            get { throw new NotSupportedException(); }
        }

        public IElementCollection Children
        {
            get { throw new NotSupportedException(); }
        }

        public int ClientWidth
        {
            get { throw new NotSupportedException(); }
        }

        public int ClientHeight
        {
            get { throw new NotSupportedException(); }
        }

        public int ScrollHeight
        {
            get { throw new NotSupportedException(); }
        }

        public int ScrollWidth
        {
            get { throw new NotSupportedException(); }
        }

        public int ScrollLeft
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public int ScrollTop
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public int OffsetHeight
        {
            get { throw new NotSupportedException(); }
        }

        public int OffsetWidth
        {
            get { throw new NotSupportedException(); }
        }

        public int OffsetLeft
        {
            get { throw new NotSupportedException(); }
        }

        public int OffsetTop
        {
            get { throw new NotSupportedException(); }
        }

        public IElement OffsetParent
        {
            get { throw new NotSupportedException(); }
        }

        public string OuterText
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public int TabIndex
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool Disabled
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public Stream ContentStream
        {
            get { throw new NotSupportedException(); }
        }

        public IElement AppendChild(IElement child)
        {
            throw new NotSupportedException();
        }

        public void Blur()
        {
            throw new NotSupportedException();
        }

        public void Focus()
        {
            throw new NotSupportedException();
        }

        public bool HasAttribute(string name)
        {
            throw new NotSupportedException();
        }

        public IElementCollection GetElementsByTagName(string id)
        {
            throw new NotSupportedException();
        }

        public void ScrollIntoView(bool alignWithTop)
        {
            throw new NotSupportedException();
        }
    }
}
