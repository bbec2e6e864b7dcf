/*
 * Checks how DeviceStore picks and builds packs: which engine GetInitializedDevice gives for an
 * address, which device GetDevice gives for a view type and browser, which buttons a BrowserPack
 * toolbar gets from its flags, and which colours the feedback panels take. Every test uses the one
 * static store, built with the same placeholder image count of 8 that MainWindow uses.
 */
using System.Windows.Forms;
using Xunit;

namespace NotJustBrowsing.Tests
{
  public class DeviceTests
  {
    /// <summary>
    /// Shared by every test in the class; the two labels and the tooltip are never shown and only
    /// satisfy MovementHandler's constructor.
    /// </summary>
    private static DeviceStore store = new DeviceStore(
      new MovementHandler(new Label(), new Label(), new ToolTip()), new HistoryKeeper(),
      new Configurations(), MainWindow.NewPlaceholderImages(8));

    /// <summary>
    /// Only the view type, the address and the browser are set; every other field keeps NodeData's
    /// defaults.
    /// </summary>
    private static NodeData Node(VIEWTYPE view_type, string url, BROWSER browser)
    {
      NodeData nd = new NodeData();
      nd.SetViewType(view_type);
      nd.SetLocationUrl(url);
      nd.SetBrowser(browser);
      return nd;
    }

    /// <summary>
    /// Always asks with T_TREE and BROWSER.NJB, so only the address varies between the calls in the
    /// first test.
    /// </summary>
    private static DEVICE_TYPE Initialized(string url)
    {
      return store.GetInitializedDevice(Node(VIEWTYPE.T_TREE, url, BROWSER.NJB)).GetDeviceType();
    }

    [Fact]
    public void InitializedPackEngineFollowsTheAddress()
    {
      // https and file addresses are expected to get the IE engine, while http, text that is no
      // address and a null node get the Gecko one.
      Assert.Equal(DEVICE_TYPE.BZR_IE, Initialized("https://site.example/a.html"));
      Assert.Equal(DEVICE_TYPE.BZR_IE, Initialized("file:///tmp/a.html"));
      Assert.Equal(DEVICE_TYPE.BZR_GECKO, Initialized("http://site.example/a.html"));
      Assert.Equal(DEVICE_TYPE.BZR_GECKO, Initialized("not an address"));
      Assert.Equal(DEVICE_TYPE.BZR_GECKO, store.GetInitializedDevice(null).GetDeviceType());
      // A LIST_VIEW node is expected to give no initialized device at all.
      Assert.Null(store.GetInitializedDevice(Node(VIEWTYPE.LIST_VIEW, "http://site.example/", BROWSER.NJB)));
    }

    [Fact]
    public void DeviceFollowsTheViewTypeAndBrowser()
    {
      // Even a null node is expected to yield a BrowserPack that has a browser control.
      Assert.NotNull(((BrowserPack)store.GetDevice(null)).GetBrowser());
      // Here the node's BROWSER chooses the engine, so http gets IE and https gets Gecko, the
      // reverse of what the address chose in GetInitializedDevice.
      Assert.Equal(DEVICE_TYPE.BZR_IE, store.GetDevice(Node(VIEWTYPE.R_TREE, "http://site.example/", BROWSER.INTERNET_EXPLORER)).GetDeviceType());
      Assert.Equal(DEVICE_TYPE.BZR_GECKO, store.GetDevice(Node(VIEWTYPE.N_TREE, "https://site.example/", BROWSER.FIREFOX)).GetDeviceType());
      // Audio view types are expected to give audio devices, the video type VID_WMP, and NO_VIEW
      // null.
      Assert.IsType<AudioPack>(store.GetDevice(Node(VIEWTYPE.SP_SWF_AUDIO, "", BROWSER.NJB)));
      Assert.Equal(DEVICE_TYPE.AUD_WMP, store.GetDevice(Node(VIEWTYPE.I_FLASH_AUDIO, "", BROWSER.NJB)).GetDeviceType());
      Assert.Equal(DEVICE_TYPE.VID_WMP, store.GetDevice(Node(VIEWTYPE.SP_SWF_VIDEO, "", BROWSER.NJB)).GetDeviceType());
      Assert.Null(store.GetDevice(Node(VIEWTYPE.NO_VIEW, "", BROWSER.NJB)));
    }

    [Fact]
    public void CompactToolbarHasGoAndButtonsOnlyWhenAsked()
    {
      ImageList il = MainWindow.NewPlaceholderImages(8);
      // With the third flag true the pack gets Go and the page buttons but none of the session
      // buttons: Go new, see-through and close.
      BrowserPack with_btns = new BrowserPack(new NodeData(), false, true, il);
      Assert.NotNull(with_btns.GetGoButton());
      Assert.NotNull(with_btns.GetBackwardButton());
      Assert.Null(with_btns.GetGoNewButton());
      Assert.Null(with_btns.GetSeeThroughButton());
      Assert.Null(with_btns.GetCloseButton());
      // With both flags false no button is made, yet the address combo box is still there.
      BrowserPack no_btns = new BrowserPack(new NodeData(), false, false, il);
      Assert.Null(no_btns.GetGoButton());
      Assert.Null(no_btns.GetBackwardButton());
      Assert.NotNull(no_btns.GetUrlCombo());
    }

    [Fact]
    public void FeedbackShowsLoadAndSecurity()
    {
      // Feedback is set on the pack with no browser event behind it and read back from the panel
      // colours: busy gives orange, a failed load red, 128-bit security black and an insecure page
      // white.
      BrowserPack bp = new BrowserPack(BROWSER.INTERNET_EXPLORER, MainWindow.NewPlaceholderImages(8));
      BrowsingFeedback fb = bp.GetBrowsingFeedback();
      bp.SetFeedback(SIGNAL.BUSY);
      Assert.Equal(System.Drawing.Color.Orange, fb.GetProgressFBPanel().BackColor);
      bp.SetFeedback(SIGNAL.NAV_ERR);
      Assert.Equal(System.Drawing.Color.Red, fb.GetProgressFBPanel().BackColor);
      bp.SetSecurityFeedbackTooltip(WebBrowserEncryptionLevel.Bit128);
      Assert.Equal(System.Drawing.Color.Black, fb.GetInfoFBPanel().BackColor);
      bp.SetSecurityFeedbackTooltip(WebBrowserEncryptionLevel.Insecure);
      Assert.Equal(System.Drawing.Color.White, fb.GetInfoFBPanel().BackColor);
    }
  }
}
