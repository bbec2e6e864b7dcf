/*
 * Builds a tailored page inside a WinForms WebBrowser from pieces described by VSS elements,
 * reading each element's src, id, left, top, width and height into a CutPieceInfo. Each piece gets
 * a BB object that shares the MREvent and is queued on the thread pool. The calling thread then
 * waits on that event and, on each wake, takes the markup of one BB whose IsFed is true. That
 * markup has its src and href values made absolute, an absolute-position style added to its first
 * tag and "_top" targets turned into "_blank". It is then placed under the body's first child.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace NotJustBrowsing
{
	public class TPEngine : IDisposable
	{
		/// <summary>
		/// Starts unsignalled and is handed to every BB created here; the fetch loops block on it
		/// before each collection pass.
		/// </summary>
		private ManualResetEvent MREvent;

		private Hashtable TPagesInProgress;

		public TPEngine()
		{
			this.MREvent = new ManualResetEvent(false);
			this.TPagesInProgress = new Hashtable();
		}

		/// <summary>
		/// True for an empty list or when every BB reports IsFed; the loop still visits each item
		/// after finding a false one.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool AreBusyBeesFed(ArrayList busy_bees)
		{
			IEnumerator enumerator;
			bool t = true;
			enumerator = busy_bees.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					if (!((BB)enumerator.Current).IsFed())
					{
						t = false;
					}
				}
				while (enumerator.MoveNext());
			}
			return t;
		}

		/// <summary>
		/// Thread-pool callback: the queued state object is cast back to BB and its IsFeelingHungry
		/// runs off the calling thread.
		/// </summary>
		private static void FlyArround(object abee)
		{
			((BB)abee).IsFeelingHungry();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ValidateVSSTag(string vss_str)
		{
			return true;
		}

		/// <summary>
		/// "120px" gives IndexOf 3, Substring(0, 3) = "120", result 120. Text without "px" makes
		/// Substring throw ArgumentOutOfRangeException, and non-numeric text before it makes
		/// Convert throw FormatException.
		/// </summary>
		private int GetValue(string str)
		{
			short num = (short)(str.IndexOf("px"));
			return Convert.ToInt32(str.Substring(0, (int)num));
		}

		/// <summary>
		/// Takes the first place name occurs, even inside a longer word, and walks right from its
		/// end. A colon met before any double quote yields the text up to the next semicolon: for
		/// "left:10px;" the walk stops at 4 and returns Substring(5, 9 - 4 - 1) = "10px". Otherwise
		/// the text between the next two double quotes is returned. Returns null when name never
		/// occurs.
		/// </summary>
		private string GetAttribute(string str, string name)
		{
			short num;
			short ctr;
			string str1;
			ctr = 0;
			while (ctr < str.Length)
			{
				if (str.Substring((int)ctr).StartsWith(name))
				{
					num = (short)(name.Length + ctr);
					str1 = str.Substring((int)num);
					while (!str1.StartsWith("\""))
					{
						if (str1.StartsWith(":"))
						{
							int num3 = num + 1;
							return str.Substring(num3, (int)((short)(str.IndexOf(";", num3)) - num) - 1);
						}
						num = (short)(num + 1);
						str1 = str.Substring((int)num);
					}
					int num2 = num + 1;
					return str.Substring(num2, (int)((short)(str.IndexOf("\"", num2)) - num) - 1);
				}
				ctr = (short)(ctr + 1);
			}
			return null;
		}

		/// <summary>
		/// left, top, width and height must each be a number followed by "px", or parsing throws;
		/// height is passed to SetSize before width. src must be an absolute URI, since new Uri
		/// throws otherwise, and its host becomes the domain used later for root-relative links.
		/// </summary>
		private CutPieceInfo GetCpi(HtmlElement elmnt)
		{
			CutPieceInfo cutPieceInfo = new CutPieceInfo();
			cutPieceInfo.SetDocUrl(elmnt.GetAttribute("src"));
			cutPieceInfo.SetElementID(elmnt.GetAttribute("id"));
			string str2 = elmnt.GetAttribute("left");
			string str3 = elmnt.GetAttribute("top");
			short num = (short)(str3.IndexOf("px"));
			int num2 = Convert.ToInt32(str3.Substring(0, (int)num));
			short num3 = (short)(str2.IndexOf("px"));
			int num4 = Convert.ToInt32(str2.Substring(0, (int)num3));
			Point location = new Point(num4, num2);
			cutPieceInfo.SetDstnLocation(location);
			string str5 = elmnt.GetAttribute("height");
			string s = elmnt.GetAttribute("width");
			num3 = (short)(s.IndexOf("px"));
			int num7 = Convert.ToInt32(s.Substring(0, (int)num3));
			num = (short)(str5.IndexOf("px"));
			int num10 = Convert.ToInt32(str5.Substring(0, (int)num));
			cutPieceInfo.SetSize(num10, num7);
			Uri uri = new Uri(cutPieceInfo.GetDocUrl());
			cutPieceInfo.SetDomain(uri.Host);
			return cutPieceInfo;
		}

		private CutPieceInfo GetCpi(string str)
		{
			string str1;
			string str2;
			string str3;
			string str4;
			int num2;
			short startIndex;
			Point location;
			int num8;
			int num9;
			int num10;
			short num11;
			string str13;
			string s = this.GetAttribute(str, "src");
			CutPieceInfo cutPieceInfo = new CutPieceInfo();
			str13 = this.GetAttribute(str, "id");
			str4 = this.GetAttribute(str, "left");
			str3 = this.GetAttribute(str, "top");
			str1 = this.GetAttribute(str, "width");
			str2 = this.GetAttribute(str, "height");
			cutPieceInfo.SetDocUrl(s);
			cutPieceInfo.SetElementID(str13);
			startIndex = (short)(str3.IndexOf("px"));
			num10 = Convert.ToInt32(str3.Substring(0, (int)startIndex));
			num11 = (short)(str4.IndexOf("px"));
			num8 = Convert.ToInt32(str4.Substring(0, (int)num11));
			location = new Point(num8, num10);
			cutPieceInfo.SetDstnLocation(location);
			num11 = (short)(str1.IndexOf("px"));
			num9 = Convert.ToInt32(str1.Substring(0, (int)num11));
			startIndex = (short)(str2.IndexOf("px"));
			num2 = Convert.ToInt32(str2.Substring(0, (int)startIndex));
			cutPieceInfo.SetSize(num2, num9);
			return cutPieceInfo;
		}

		/// <summary>
		/// Any exception from GetCpi for one element leaves this method, so no list is returned for
		/// that document.
		/// </summary>
		private ArrayList ExtractCutPieces(HtmlDocument doc)
		{
			IEnumerator enumerator;
			CutPieceInfo cutPieceInfo;
			HtmlElement current;
			ArrayList arrayList = new ArrayList();
			enumerator = doc.GetElementsByTagName("VSS").GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					current = (HtmlElement)enumerator.Current;
					string str = current.OuterHtml;
					cutPieceInfo = this.GetCpi(current);
					if (cutPieceInfo != null)
					{
						arrayList.Add(cutPieceInfo);
					}
				}
				while (enumerator.MoveNext());
			}
			return arrayList;
		}

		/// <summary>
		/// The DIV is appended under the body's first child, which ClearDocument keeps, then
		/// replaced through OuterHtml by a fixed empty-page notice.
		/// </summary>
		private void DisplayMessage(WebBrowser br)
		{
			HtmlDocument document = br.Document;
			this.ClearDocument(document);
			HtmlElement elmnt = document.CreateElement("DIV");
			document.Body.FirstChild.AppendChild(elmnt);
			elmnt.OuterHtml = "<div><div>&nbsp</div><p align=\"center\"><Strong>Tailored Page</Strong> </p><div></div><p align=\"center\">&nbsp&nbsp&nbsp&nbsp This is an empty Tailored Page.</p></div>";
		}

		/// <summary>
		/// Works on the page already loaded in br and clears nothing, so fetched markup is added to
		/// the existing content. With no VSS elements nothing happens and no notice is shown.
		/// </summary>
		public void FetchTailoredPage(WebBrowser br, Panel ind_pnl, ComboBox cmbo_bx)
		{
			ArrayList pieces;
			pieces = this.ExtractCutPieces(br.Document);
			if (pieces.Count > 0)
			{
				this.FetchTailoredComponents(br, pieces, ind_pnl, cmbo_bx);
			}
		}

		public void FetchTailoredPage(WebBrowser br, ArrayList pieces, Panel ind_pnl, ComboBox cmbo_bx)
		{
			if (pieces.Count == 0)
			{
				this.DisplayMessage(br);
			}
			else
			{
				ArrayList values = new ArrayList();
				IEnumerator enumerator = pieces.GetEnumerator();
				if (enumerator.MoveNext())
				{
					do
					{
						// Each BB is kept in values so the wait loop below can find it once it
						// reports IsFed.
						BB b = new BB((CutPieceInfo)enumerator.Current, MREvent, ind_pnl, cmbo_bx);
						ThreadPool.QueueUserWorkItem(new WaitCallback(TPEngine.FlyArround), b);
						values.Add(b);
					}
					while (enumerator.MoveNext());
				}
				// Clearing happens only after every work item is queued, so it runs while pool
				// threads are already working.
				this.ClearDocument(br.Document);
				if (values.Count > 0)
				{
					do
					{
						// Blocks the calling thread until MREvent is signalled, then collects at
						// most one fed BB; the loop ends only when values is empty.
						MREvent.WaitOne();
						this.CollectHoney(br, values);
					}
					while (values.Count > 0);
				}
			}
		}

		private void FetchTailoredComponents(WebBrowser br, ArrayList pieces, Panel ind_pnl, ComboBox cmbo_bx)
		{
			if (pieces.Count > 0)
			{
				ArrayList values = new ArrayList();
				IEnumerator enumerator = pieces.GetEnumerator();
				if (enumerator.MoveNext())
				{
					do
					{
						BB b = new BB((CutPieceInfo)enumerator.Current, MREvent, ind_pnl, cmbo_bx);
						ThreadPool.QueueUserWorkItem(new WaitCallback(TPEngine.FlyArround), b);
						values.Add(b);
					}
					while (enumerator.MoveNext());
				}
				if (values.Count > 0)
				{
					do
					{
						MREvent.WaitOne();
						this.CollectHoney(br, values);
					}
					while (values.Count > 0);
				}
			}
		}

		/// <summary>
		/// num2 tracks the enumerator's index for RemoveAt. The break is required because changing
		/// an ArrayList invalidates its enumerator, and the next MoveNext would throw
		/// InvalidOperationException. Callers therefore loop to collect the rest.
		/// </summary>
		private void CollectHoney(WebBrowser br, ArrayList busy_bees)
		{
			BB current;
			IEnumerator enumerator;
			short num2 = -1;
			enumerator = busy_bees.GetEnumerator();
			while (enumerator.MoveNext())
			{
				current = (BB)enumerator.Current;
				num2 = (short)(num2 + 1);
				if (current.IsFed())
				{
					string str2 = current.UnloadHoney();
					this.StoreHoney(br, current.GetGeneticInfo(), str2);
					busy_bees.RemoveAt((int)num2);
					break;
				}
			}
		}

		/// <summary>
		/// Counts every "../" in url: "../../img/a.gif" gives 2.
		/// </summary>
		private short GetPathDepth(string url)
		{
			short num = (short)(url.IndexOf("../"));
			short num2 = 0;
			if (num != -1)
			{
				do
				{
					num2 = (short)(num2 + 1);
					num = (short)(url.IndexOf("../", num + 3));
				}
				while (num != -1);
			}
			return num2;
		}

		private string GetFileLocation(string doc_str, short ctr)
		{
			uint num;
			short num2;
			int num3 = ctr;
			if (0 < num3)
			{
				num = (uint)num3;
				do
				{
					num2 = (short)(doc_str.LastIndexOf("/"));
					if (num2 != -1)
					{
						doc_str = doc_str.Substring(0, (int)num2);
					}
					num -= 1;
				}
				while (num > 0);
			}
			return doc_str;
		}

		private string GetUrlLocation(string url_str, short ctr)
		{
			uint num;
			short num2;
			int num3 = ctr;
			if (0 < num3)
			{
				num = (uint)num3;
				do
				{
					num2 = (short)(url_str.IndexOf("../"));
					if (num2 != -1)
					{
						url_str = url_str.Substring(num2 + 3);
					}
					num -= 1;
				}
				while (num > 0);
			}
			return url_str;
		}

		/// <summary>
		/// Handles only the first tag match at or after indx1. The value is whatever lies between
		/// the next two double quotes after the tag, wherever they are. If the tag or either quote
		/// is missing, doc_str comes back unchanged.
		/// </summary>
		private string AbsoluteURL(string doc_str, string domain_str, string doc_locn_str, int indx1, string tag)
		{
			bool relative = true;
			indx1 = doc_str.IndexOf(tag, indx1);
			if (indx1 == -1)
			{
				return doc_str;
			}
			int num = doc_str.IndexOf("\"", indx1);
			if (num == -1)
			{
				return doc_str;
			}
			int num2 = doc_str.IndexOf("\"", num + 1);
			if (num2 == -1)
			{
				return doc_str;
			}
			string str = doc_str.Substring(num + 1, num2 - num);
			string oldValue = string.Copy(str);
			if (!str.Equals("\"") && !str.Contains("://"))
			{
				if (str.StartsWith("../") == relative)
				{
					short ctr = this.GetPathDepth(str);
					str = this.GetUrlLocation(str, ctr);
					doc_locn_str = this.GetFileLocation(doc_locn_str, ctr);
				}
				else if (str.StartsWith("./") == relative)
				{
					str = str.Substring(2);
				}
				else if (str.StartsWith("//") == relative)
				{
					doc_locn_str = "http:";
				}
				else if (str.StartsWith("/") == relative)
				{
					doc_locn_str = "http://" + domain_str;
				}
				string newValue = str.StartsWith("/") ? (doc_locn_str + str) : (doc_locn_str + "/" + str);
				// Only this value is rewritten: another URL may end with the same text.
				doc_str = doc_str.Remove(num + 1, oldValue.Length).Insert(num + 1, newValue);
			}
			return doc_str;
		}

		/// <summary>
		/// Each search resumes one character past the previous match in the rewritten string. A
		/// rewritten value now contains "://", so it is not changed twice.
		/// </summary>
		private string Urls2Absolute(string doc_str, string domain_str, string doc_locn_str)
		{
			int num;
			int indx1 = doc_str.IndexOf("src=", 0);
			if (indx1 != -1)
			{
				do
				{
					doc_str = this.AbsoluteURL(doc_str, domain_str, doc_locn_str, indx1, "src=");
					indx1 = doc_str.IndexOf("src=", indx1 + 1);
				}
				while (indx1 != -1);
			}
			num = doc_str.IndexOf("href=", 0);
			if (num != -1)
			{
				do
				{
					doc_str = this.AbsoluteURL(doc_str, domain_str, doc_locn_str, num, "href=");
					num = doc_str.IndexOf("href=", num + 1);
				}
				while (num != -1);
			}
			return doc_str;
		}

		/// <summary>
		/// The style string ends in a quote and a space, so it separates cleanly from what follows.
		/// If the markup has no "&lt;", it is returned unchanged.
		/// </summary>
		private string AddStyle(CutPieceInfo cpi, string hny_str)
		{
			int num;
			int num2;
			int num3;
			int index;
			string str;
			string str2;
			string str3;
			string str4;
			string str5;
			Point dstnLocation = cpi.GetDstnLocation();
			str5 = Convert.ToString(dstnLocation.Y) + "px";
			dstnLocation = cpi.GetDstnLocation();
			str4 = Convert.ToString(dstnLocation.X) + "px";
			str3 = Convert.ToString(cpi.GetHeight()) + "px";
			str2 = Convert.ToString(cpi.GetWidth()) + "px";
			str = string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(" style=\"position:absolute; overflow:auto; top:", str5), "; left:"), str4), "; height:"), str3), "; width:"), str2), "\" ");
			// "<div class=x>" has a space at 4 before ">", so the style goes in at 5. "<div>" has
			// ">" first, so it goes in at 4. With neither found it goes at index 0.
			index = hny_str.IndexOf("<");
			if (index != -1)
			{
				num3 = hny_str.IndexOf(">", index);
				num2 = hny_str.IndexOf(" ", index);
				num = 0;
				if (num3 == -1)
				{
					if (num2 != -1)
					{
						num = num2;
					}
				}
				else if (num2 == -1)
				{
					num = num3;
				}
				else if (num3 < num2)
				{
					num = num3;
				}
				else
				{
					num = num2 + 1;
				}
				hny_str = hny_str.Insert(num, str);
			}
			return hny_str;
		}

		private string LinksOpenInNewWindow(string hny_str)
		{
			return hny_str.Replace("\"_top\"", "\"_blank\"");
		}

		/// <summary>
		/// Empty markup is skipped. URLs are made absolute before AddStyle, so the style lands in
		/// the rewritten first tag. The placeholder element takes its tag name from the piece info.
		/// </summary>
		private void StoreHoney(WebBrowser br, CutPieceInfo cpi, string honey)
		{
			if (!honey.Equals(""))
			{
				string tagName = cpi.GetType();
				HtmlDocument document = br.Document;
				HtmlElement elmnt = document.CreateElement(tagName);
				document.Body.FirstChild.AppendChild(elmnt);
				honey = this.Urls2Absolute(honey, cpi.GetDomain(), cpi.GetDocLocation());
				honey = this.AddStyle(cpi, honey).Replace("\"_top\"", "\"_blank\"");
				elmnt.OuterHtml = honey;
			}
		}

		/// <summary>
		/// Sets every body element's outer HTML to empty except the body's first child itself, the
		/// container DisplayMessage and StoreHoney append to.
		/// </summary>
		private void ClearDocument(HtmlDocument doc)
		{
			IEnumerator enumerator = doc.Body.All.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					HtmlElement current = (HtmlElement)enumerator.Current;
					if (!current.Equals(doc.Body.FirstChild))
					{
						current.OuterHtml = "";
					}
				}
				while (enumerator.MoveNext());
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
