// A plain stand-in for the browser engine (renderer) under Mono: what the document and its
// elements share, the event handlers that FireEvent runs.
using System;
using System.Collections.Generic;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal abstract class Node : INode
    {
        private readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();

        /// <summary>
        /// Runs the handlers attached for an event. The name may come with or without "on"
        /// ("onclick" or "click"), in any case.
        /// </summary>
        public void FireEvent(string eventName)
        {
            List<Delegate> list;
            if (!handlers.TryGetValue(EventKey(eventName), out list))
            {
                return;
            }
            // Only handlers attached to this node run, in the order they were attached, whereas a
            // browser event such as click would bubble and also run the handlers on the node's
            // ancestors.
            foreach (Delegate handler in list.ToArray())
            {
                NodeEventHandler nodeHandler = handler as NodeEventHandler;
                if (nodeHandler != null)
                {
                    nodeHandler(this, new NodeEventArgs(this));
                }
                else
                {
                    ((EventHandler)handler)(this, EventArgs.Empty);
                }
            }
        }

        public void AttachEventHandler(string eventName, EventHandler handler)
        {
            AddHandler(EventKey(eventName), handler);
        }

        public void DetachEventHandler(string eventName, EventHandler handler)
        {
            RemoveHandler(EventKey(eventName), handler);
        }

        // The DOM event names, as Mono's Gecko engine uses them.
        private static string EventKey(string eventName)
        {
            string key = eventName.Trim().ToLowerInvariant();
            if (key.StartsWith("on"))
            {
                key = key.Substring(2);
            }
            // Here focusin, focusout and mouseout share the handlers of focus, blur and
            // mouseleave, whereas in the DOM they are separate events, and the first three bubble
            // while the other three do not.
            switch (key)
            {
                case "focusin":
                    return "focus";
                case "focusout":
                    return "blur";
                case "mouseout":
                    return "mouseleave";
                default:
                    return key;
            }
        }

        private void AddHandler(string key, Delegate handler)
        {
            if (handler == null)
            {
                return;
            }
            List<Delegate> list;
            if (!handlers.TryGetValue(key, out list))
            {
                list = new List<Delegate>();
                handlers.Add(key, list);
            }
            // Attaching the same handler twice makes it run twice, and each detach removes one
            // copy, whereas the DOM's addEventListener ignores a repeat of the same listener.
            list.Add(handler);
        }

        private void RemoveHandler(string key, Delegate handler)
        {
            List<Delegate> list;
            if (handlers.TryGetValue(key, out list))
            {
                list.Remove(handler);
            }
        }

        public event NodeEventHandler Click
        {
            add { AddHandler("click", value); }
            remove { RemoveHandler("click", value); }
        }

        public event NodeEventHandler DoubleClick
        {
            add { AddHandler("dblclick", value); }
            remove { RemoveHandler("dblclick", value); }
        }

        public event NodeEventHandler KeyDown
        {
            add { AddHandler("keydown", value); }
            remove { RemoveHandler("keydown", value); }
        }

        public event NodeEventHandler KeyPress
        {
            add { AddHandler("keypress", value); }
            remove { RemoveHandler("keypress", value); }
        }

        public event NodeEventHandler KeyUp
        {
            add { AddHandler("keyup", value); }
            remove { RemoveHandler("keyup", value); }
        }

        public event NodeEventHandler MouseDown
        {
            add { AddHandler("mousedown", value); }
            remove { RemoveHandler("mousedown", value); }
        }

        public event NodeEventHandler MouseEnter
        {
            add { AddHandler("mouseenter", value); }
            remove { RemoveHandler("mouseenter", value); }
        }

        public event NodeEventHandler MouseLeave
        {
            add { AddHandler("mouseleave", value); }
            remove { RemoveHandler("mouseleave", value); }
        }

        public event NodeEventHandler MouseMove
        {
            add { AddHandler("mousemove", value); }
            remove { RemoveHandler("mousemove", value); }
        }

        public event NodeEventHandler MouseOver
        {
            add { AddHandler("mouseover", value); }
            remove { RemoveHandler("mouseover", value); }
        }

        public event NodeEventHandler MouseUp
        {
            add { AddHandler("mouseup", value); }
            remove { RemoveHandler("mouseup", value); }
        }

        public event NodeEventHandler OnFocus
        {
            add { AddHandler("focus", value); }
            remove { RemoveHandler("focus", value); }
        }

        public event NodeEventHandler OnBlur
        {
            add { AddHandler("blur", value); }
            remove { RemoveHandler("blur", value); }
        }

        // Not used by the program.
        public IAttributeCollection Attributes
        {
            get { throw new NotSupportedException(); }
        }

        public INodeList ChildNodes
        {
            get { throw new NotSupportedException(); }
        }

        public INode FirstChild
        {
            get { throw new NotSupportedException(); }
        }

        public INode LastChild
        {
            get { throw new NotSupportedException(); }
        }

        public string LocalName
        {
            get { throw new NotSupportedException(); }
        }

        public INode Next
        {
            get { throw new NotSupportedException(); }
        }

        public IDocument Owner
        {
            get { throw new NotSupportedException(); }
        }

        public INode Parent
        {
            get { throw new NotSupportedException(); }
        }

        public INode Previous
        {
            get { throw new NotSupportedException(); }
        }

        public NodeType Type
        {
            get { throw new NotSupportedException(); }
        }

        public string Value
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IntPtr AccessibleObject
        {
            get { throw new NotSupportedException(); }
        }

        public INode InsertBefore(INode newChild, INode refChild)
        {
            throw new NotSupportedException();
        }

        public INode ReplaceChild(INode newChild, INode oldChild)
        {
            throw new NotSupportedException();
        }

        public INode RemoveChild(INode child)
        {
            throw new NotSupportedException();
        }

        public INode AppendChild(INode child)
        {
            throw new NotSupportedException();
        }

        public void AttachEventHandler(string eventName, Delegate handler)
        {
            throw new NotSupportedException();
        }

        public void DetachEventHandler(string eventName, Delegate handler)
        {
            throw new NotSupportedException();
        }
    }
}
