// Stand-in for the Mozilla ActiveX browser control (AxMOZILLACONTROLLib.AxMozillaBrowser), which
// can't be had here. It renders nothing: it loads http and file addresses with WebClient into a
// small DOM over HtmlAgilityPack that answers MSHTML's interfaces, and shows that document's HTML
// as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using mshtml;

namespace AxMOZILLACONTROLLib
{
	public class AxMozillaBrowser : UserControl
	{
		private TextBox PageText;
		private WebClient loading;
		private ArrayList history;
		private int history_pos;
		private string location_url;
		private MozillaDocument document;

		public event EventHandler BeforeNavigate2;
		public event EventHandler DocumentComplete;
		public event EventHandler NavigateError;

		public AxMozillaBrowser()
		{
			PageText = new TextBox();
			PageText.Multiline = true;
			PageText.ReadOnly = true;
			PageText.ScrollBars = ScrollBars.Vertical;
			PageText.Dock = DockStyle.Fill;
			Controls.Add(PageText);
			history = new ArrayList();
			history_pos = -1;
			location_url = "";
			document = new MozillaDocument("<html><head></head><body></body></html>", this);
		}

		public object Document
		{
			get { return document; }
		}

		public string LocationURL
		{
			get { return location_url; }
		}

		public string LocationName
		{
			get { return document.GetTitle(); }
		}

		/// <summary>
		/// A new address drops the entries ahead of the current one.
		/// </summary>
		public void Navigate(string url)
		{
			history.RemoveRange(history_pos + 1, history.Count - history_pos - 1);
			history.Add(url);
			history_pos = history.Count - 1;
			LoadAddress(url);
		}

		public void GoBack()
		{
			if (history_pos > 0)
				LoadAddress((string)history[--history_pos]);
		}

		public void GoForward()
		{
			if (history_pos < history.Count - 1)
				LoadAddress((string)history[++history_pos]);
		}

		/// <summary>
		/// Reloads the current address, as WebBrowser.Refresh does.
		/// </summary>
		public override void Refresh()
		{
			if (history_pos >= 0)
				LoadAddress((string)history[history_pos]);
		}

		/// <summary>
		/// A stopped load ends as a failed one.
		/// </summary>
		public void Stop()
		{
			if (loading != null)
				loading.CancelAsync();
		}

		private void LoadAddress(string url)
		{
			location_url = url;
			if (loading != null)
				loading.CancelAsync();
			if (BeforeNavigate2 != null)
				BeforeNavigate2(this, EventArgs.Empty);
			try
			{
				loading = new WebClient();
				loading.DownloadStringCompleted += new DownloadStringCompletedEventHandler(Loaded);
				loading.DownloadStringAsync(new Uri(url));
			}
			catch (Exception)
			{
				loading = null;
				if (NavigateError != null)
					NavigateError(this, EventArgs.Empty);
			}
		}

		private void Loaded(object sender, DownloadStringCompletedEventArgs e)
		{
			// A load that a later one replaced is no longer heard.
			if (sender != loading)
				return;
			loading = null;
			if (e.Error != null || e.Cancelled)
			{
				if (NavigateError != null)
					NavigateError(this, EventArgs.Empty);
				return;
			}
			document = new MozillaDocument(e.Result, this);
			if (DocumentComplete != null)
				DocumentComplete(this, EventArgs.Empty);
		}

		internal void ShowPage(string html)
		{
			PageText.Text = html;
		}
	}

	public class MozillaDocument : IHTMLDocument2
	{
		private HtmlDocument html;
		private AxMozillaBrowser browser;

		public MozillaDocument(string page, AxMozillaBrowser br)
		{
			html = new HtmlDocument();
			html.LoadHtml(page);
			browser = br;
			Changed();
		}

		public object all
		{
			get { return new MozillaElementCollection(html.DocumentNode, this); }
		}

		public IHTMLElement body
		{
			get
			{
				HtmlNode node = html.DocumentNode.SelectSingleNode("//body");
				return node == null ? null : new MozillaElement(node, this);
			}
		}

		public IHTMLElement createElement(string eTag)
		{
			return new MozillaElement(html.CreateElement(eTag.ToLower()), this);
		}

		public string GetTitle()
		{
			HtmlNode node = html.DocumentNode.SelectSingleNode("//title");
			return node == null ? "" : node.InnerText;
		}

		internal void Changed()
		{
			browser.ShowPage(html.DocumentNode.OuterHtml);
		}
	}

	public class MozillaElement : IHTMLElement
	{
		private HtmlNode node;
		private MozillaDocument document;

		public MozillaElement(HtmlNode nd, MozillaDocument doc)
		{
			node = nd;
			document = doc;
		}

		public object getAttribute(string strAttributeName, int lFlags)
		{
			HtmlAttribute attribute = node.Attributes[strAttributeName];
			return attribute == null ? null : attribute.Value;
		}

		public string tagName
		{
			get { return node.Name.ToUpper(); }
		}

		/// <summary>
		/// Setting it puts the new markup in the element's place, and the element then stands for
		/// the first new element; "" takes the element out.
		/// </summary>
		public string outerHTML
		{
			get { return node.OuterHtml; }
			set
			{
				HtmlNode holder = node.OwnerDocument.CreateElement("div");
				holder.InnerHtml = value;
				List<HtmlNode> nodes = new List<HtmlNode>(holder.ChildNodes);
				holder.RemoveAllChildren();
				HtmlNode parent = node.ParentNode;
				if (parent != null)
				{
					foreach (HtmlNode new_node in nodes)
						parent.InsertBefore(new_node, node);
					parent.RemoveChild(node);
				}
				HtmlNode first = nodes.Find(delegate(HtmlNode n) { return n.NodeType == HtmlNodeType.Element; });
				if (first != null)
					node = first;
				document.Changed();
			}
		}

		public string innerHTML
		{
			get { return node.InnerHtml; }
			set
			{
				node.InnerHtml = value;
				document.Changed();
			}
		}

		public object all
		{
			get { return new MozillaElementCollection(node, document); }
		}
	}

	/// <summary>
	/// The elements below a node, in document order, as they stood when it was made.
	/// </summary>
	public class MozillaElementCollection : IHTMLElementCollection
	{
		private ArrayList elements;

		public MozillaElementCollection(HtmlNode root, MozillaDocument doc)
		{
			elements = new ArrayList();
			foreach (HtmlNode node in root.Descendants())
			{
				if (node.NodeType == HtmlNodeType.Element)
					elements.Add(new MozillaElement(node, doc));
			}
		}

		public IEnumerator GetEnumerator()
		{
			return elements.GetEnumerator();
		}
	}
}
