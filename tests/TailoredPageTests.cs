/*
 * These tests check how TPEngine2.FetchTailoredPage fills a Mozilla browser control's document.
 * Given a list of cut pieces, the body is replaced by the copied pieces. Given an empty list, it
 * shows a message. Given a loaded page with vss tags, each tag is filled with the element it
 * names, and a progress panel is updated. Pieces and pages are files written through TestSite. The
 * found elements are read back by scanning doc.all.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using AxMOZILLACONTROLLib;
using mshtml;
using Xunit;

namespace NotJustBrowsing.Tests
{
  public class TailoredPageTests
  {
    private static CutPieceInfo Piece(string doc_url, string id)
    {
      CutPieceInfo cpi = new CutPieceInfo();
      cpi.SetDocUrl(doc_url);
      cpi.SetElementID(id);
      cpi.SetDstnLocation(new Point(10, 20));
      // The expected style in PiecesReplaceTheDocument reads height:100px and width:300px, so the
      // first argument lands in height. The point (10, 20) becomes left:10px and top:20px.
      cpi.SetSize(100, 300);
      return cpi;
    }

    private static ArrayList ElementsWithId(IHTMLDocument2 doc, string id)
    {
      ArrayList found = new ArrayList();
      // Equals(object) is called on the id string, so a null or non-string attribute value simply
      // doesn't match.
      foreach (IHTMLElement element in (IHTMLElementCollection)doc.all)
        if (id.Equals(element.getAttribute("id", 0)))
          found.Add(element);
      return found;
    }

    private class WatchedPanel : Panel
    {
      public bool SetFromOtherThread;

      protected override void OnBackColorChanged(EventArgs e)
      {
        // InvokeRequired is true when the call comes from a thread other than the panel's creator.
        // The |= keeps the flag set once any such call is seen.
        SetFromOtherThread |= InvokeRequired;
        base.OnBackColorChanged(e);
      }
    }

    [Fact]
    public void PiecesReplaceTheDocument()
    {
      using (TestSite site = new TestSite())
      {
        string page = site.Write("piece.html", "<html><body><div id=\"outer\"><div id=\"news\"><div>inner <img src=\"pic.png\"></div>"
          + "<a href=\"../up.html\" target=\"_top\">up</a><a href=\"https://secure.example/\">s</a><img src=\"//cdn.example/c.png\">"
          + "</div><p>after</p></div></body></html>");
        AxMozillaBrowser br = new AxMozillaBrowser();
        IHTMLDocument2 doc = (IHTMLDocument2)br.Document;
        doc.body.innerHTML = "<p>old</p>";
        ArrayList pieces = new ArrayList();
        pieces.Add(Piece(page, "news"));
        // This file is never written, and the Single assertion below expects it to contribute no
        // element.
        pieces.Add(Piece(site.FileUrl("gone.html"), "news"));

        new TPEngine2().FetchTailoredPage(br, pieces, null, null);

        Assert.DoesNotContain("old", doc.body.innerHTML);
        // The paragraph lies outside #news, so its absence shows only the named element is copied.
        Assert.DoesNotContain("after", doc.body.innerHTML);
        IHTMLElement news = (IHTMLElement)Assert.Single(ElementsWithId(doc, "news"));
        Assert.Equal("position:absolute; overflow:auto; top:20px; left:10px; height:100px; width:300px", news.getAttribute("style", 0));
        // The relative image source is expected to resolve against the piece's file address. A
        // target of _top is expected to become _blank.
        Assert.Contains("<div>inner <img src=\"" + site.FileUrl("pic.png") + "\"></div>", news.innerHTML);
        Assert.Contains("href=\"" + new Uri(new Uri(page), "../up.html").AbsoluteUri + "\" target=\"_blank\"", news.innerHTML);
        // The https link stays as it is, while the protocol-relative source gets an http: prefix.
        Assert.Contains("<a href=\"https://secure.example/\">s</a><img src=\"http://cdn.example/c.png\">", news.innerHTML);
      }
    }

    [Fact]
    public void EmptyListShowsTheMessage()
    {
      AxMozillaBrowser br = new AxMozillaBrowser();
      IHTMLDocument2 doc = (IHTMLDocument2)br.Document;
      doc.body.innerHTML = "<p>old</p>";
      new TPEngine2().FetchTailoredPage(br, new ArrayList(), null, null);
      Assert.DoesNotContain("old", doc.body.innerHTML);
      Assert.Contains("This is an empty Tailored Page.", doc.body.innerHTML);
    }

    [Fact]
    public void VssTagsOfALoadedPageAreFilled()
    {
      using (TestSite site = new TestSite())
      {
        // The note's tag holds no space, and its text does.
        string piece = site.Write("clock.html", "<html><body><span id=\"clock\">12:00</span><p\nid=\"note\">due at 1 pm</p></body></html>");
        string page = site.Write("page.html", "<html><body><p>own text</p><vss src=\"" + piece
          + "\" id=\"clock\" left=\"5px\" top=\"6px\" width=\"70px\" height=\"80px\"></vss><vss src=\"" + piece
          + "\" id=\"note\" left=\"1px\" top=\"2px\" width=\"3px\" height=\"4px\"></vss></body></html>");
        AxMozillaBrowser br = new AxMozillaBrowser();
        bool loaded = false;
        br.DocumentComplete += delegate { loaded = true; };
        br.Navigate(page);
        Assert.True(TestSite.WaitFor(() => loaded));
        // The progress panel is shown, and the downloads' threads may not touch it.
        Form window = new Form();
        WatchedPanel progress = new WatchedPanel();
        progress.BackColor = Color.White;
        window.Controls.Add(progress);
        window.Show();

        // This overload takes no piece list, so the pieces come from the loaded page's vss tags.
        new TPEngine2().FetchTailoredPage(br, progress, new ComboBox());

        IHTMLDocument2 doc = (IHTMLDocument2)br.Document;
        Assert.Contains("own text", doc.body.innerHTML);
        // The vss tag itself carries the id and comes first, so the filled element is the second
        // match.
        IHTMLElement clock = (IHTMLElement)ElementsWithId(doc, "clock")[1];
        Assert.Equal("SPAN", clock.tagName);
        Assert.Equal("12:00", clock.innerHTML);
        Assert.Equal("position:absolute; overflow:auto; top:6px; left:5px; height:80px; width:70px", clock.getAttribute("style", 0));
        IHTMLElement note = (IHTMLElement)ElementsWithId(doc, "note")[1];
        Assert.Equal("due at 1 pm", note.innerHTML);
        Assert.Equal("position:absolute; overflow:auto; top:2px; left:1px; height:4px; width:3px", note.getAttribute("style", 0));
        // The colour change is expected to arrive later, so messages are pumped until it shows.
        Assert.True(TestSite.WaitFor(() => progress.BackColor != Color.White));
        Assert.False(progress.SetFromOtherThread);
        window.Close();
      }
    }
  }
}
