/*
 * Builds one embedded web browser with its toolbar and hands both out as a single panel. The
 * engine is either the WinForms WebBrowser (IE) or the Gecko ActiveX control (AxMozillaBrowser).
 * Each constructor first stores the image list and tooltip, then calls one InitializeBrowserPack
 * overload. That overload picks the engine from the node's browser setting, an explicit BROWSER
 * value, or the location URL, and records it in mytype. It then builds either the linear or the
 * multiple toolbar and joins toolbar and browser in RapperPanel through SetRapperPanel. Callers
 * read the buttons, URL combo and feedback object through getters to wire their own events, and
 * paint status through SetFeedback and SetSecurityFeedbackTooltip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Microsoft.Win32;
using AxMOZILLACONTROLLib;

namespace NotJustBrowsing
{
  /// <summary>
  /// A DevicePack that owns one browser control plus its toolbar controls, and disposes them
  /// through ReleaseResources when Dispose() is called.
  /// </summary>
  public class BrowserPack : DevicePack, IDisposable
  {
    /// <summary>
    /// Header of the group this pack belongs to, stored and returned only through SetGroupHeader
    /// and GetGroupHeader; nothing here reads it.
    /// </summary>
    private NodeData       headerData; 
    /// <summary>
    /// Node the pack was built from; it stays null when the pack is built from a BROWSER value or a
    /// null node, until SetNodeData is called.
    /// </summary>
    private NodeData       nodeData; 

    /// <summary>
    /// Tree node linked to this pack by callers through SetTreeNode; this class only stores it.
    /// </summary>
    private TreeNode       tnode;

    /// <summary>
    /// Set only when an IE engine is created; GetBrowser checks this field before mzWebBrowser.
    /// </summary>
    private WebBrowser     ieWebBrowser;
    /// <summary>
    /// Set only when a Gecko engine is created; GetBrowser returns it only when ieWebBrowser is
    /// null.
    /// </summary>
    private AxMozillaBrowser mzWebBrowser;
    /// <summary>
    /// Toolbar panel (linear or multiple) docked at the top of RapperPanel; ReleaseResources
    /// disposes whichever panel this field holds at that time.
    /// </summary>
    private Panel          CntrlPanel;
    /// <summary>
    /// Outer panel returned by GetRapperPanel; it holds the bordered browser panel and the toolbar.
    /// </summary>
    private Panel          RapperPanel;
    /// <summary>
    /// URL combo, recreated by both toolbar builders so it always belongs to the current
    /// CntrlPanel.
    /// </summary>
    private ComboBox       CBUrl;
    /// <summary>
    /// BtnSeeThrough, BtnGoNew and BtnClose are created only by the linear toolbar, and BtnGo only
    /// by the multiple one, so the getters for the others return null in each mode.
    /// </summary>
    private Button         BtnSeeThrough;
    private Button         BtnGo;
    private Button         BtnGoNew;
    private Button         BtnClose;
    private Button         BtnCancel;
    private Button         BtnReload;
    private Button         BtnForward;
    private Button         BtnBackward;

    /// <summary>
    /// Feedback object whose progress and info panels show navigation and security state; it is
    /// created inside whichever toolbar builder runs.
    /// </summary>
    private BrowsingFeedback BrFeedback;
		/// <summary>
		/// Shared tooltip for every toolbar button and the security indicator; it must exist before
		/// a toolbar is built.
		/// </summary>
		private ToolTip        toolTip;
    /// <summary>
    /// Last security tooltip text shown on the info panel.
    /// </summary>
    private string         tip_str;

    /// <summary>
    /// Slot number assigned by callers; every InitializeBrowserPack overload resets it to 0.
    /// </summary>
    private short          browser_position;
    /// <summary>
    /// Engine kind reported by GetDeviceType; each browser-creating path overwrites it with BZR_IE
    /// or BZR_GECKO.
    /// </summary>
    private DEVICE_TYPE    mytype;
    /// <summary>
    /// Toolbar icons read by fixed index: 0 back, 1 forward, 2 reload, 3 cancel, 4 go, 5 go-new, 6
    /// close, 7 see-through. The linear toolbar needs at least eight images and the multiple
    /// toolbar at least five, or ImageList indexing throws.
    /// </summary>
    private ImageList      il4Browsing;

    #region -------------------------------------------------------  - Dispose - 

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    private void ReleaseResources()
    {
      // Each field is checked for null because the linear and multiple toolbars create different
      // buttons, and only one engine field is set per pack.
      if (ieWebBrowser != null) 
        ieWebBrowser.Dispose();
      if (mzWebBrowser != null) 
        mzWebBrowser.Dispose();
      if (BtnGo != null)
        BtnGo.Dispose();
      if (BtnGoNew != null)
        BtnGoNew.Dispose();
      if (BtnClose != null)
        BtnClose.Dispose();
      if (BtnSeeThrough != null)
        BtnSeeThrough.Dispose();
      if (CBUrl != null)
        CBUrl.Dispose();
      if (BtnCancel != null)
        BtnCancel.Dispose();
      if (BtnReload != null)
        BtnReload.Dispose();
      if (BtnForward != null)
        BtnForward.Dispose();
      if (BtnBackward != null)
        BtnBackward.Dispose();
      if (BrFeedback != null)
        BrFeedback.Dispose();
      if (CntrlPanel != null) 
        CntrlPanel.Dispose();
      if (RapperPanel != null) 
        RapperPanel.Dispose();
    }
    #endregion

    #region -------------------------------------------------------  - Constructors -
    /// <summary>
    /// A null node gets the NJB engine, since there is no address to choose by.
    /// </summary>
    public BrowserPack(NodeData nd, bool linear, bool btns, ImageList il)
    {
      // Stores the image list and tooltip before any InitializeBrowserPack overload runs, because
      // both toolbar builders read them.
      KeepPackData(nd, il);
      // With a null node, nodeData also stays null, and the NJB path builds an IE engine because
      // the BROWSER overload maps NJB to IE.
      if (nd == null)
        InitializeBrowserPack(BROWSER.NJB, linear, btns);
      else
        InitializeBrowserPack(nd, linear, btns);
    }

    /// <summary>
    /// Always builds the linear toolbar; nd must be non-null because CreateNewBrowser calls
    /// nd.GetBrowser() directly.
    /// </summary>
    public BrowserPack(NodeData nd, ImageList il)
    {
      KeepPackData(nd, il);
      InitializeBrowserPack(nd);
    }

    /// <summary>
    /// Builds from an engine choice alone with the linear toolbar; no node data is attached until
    /// SetNodeData.
    /// </summary>
    public BrowserPack(BROWSER brzr_type, ImageList il)
    {
      KeepPackData(null, il);
      InitializeBrowserPack(brzr_type);
    }

    /// <summary>
    /// The toolbars need il4Browsing and toolTip before they are built.
    /// </summary>
    private void KeepPackData(NodeData nd, ImageList il)
    {
      // The ImageList is kept by reference; its images are read later, when the buttons are built.
      il4Browsing = il;
      toolTip     = new ToolTip();
      tip_str     = "";
      nodeData    = nd;
    }
    #endregion

    /// <summary>
    /// Device's own functions
    /// </summary>
    public override DEVICE_TYPE GetDeviceType()
    {
      // Reports the kind of the last browser created in this pack, for example BZR_GECKO after an
      // NJB node with an http address.
      return mytype;
    }

    /// <summary>
    /// nd must be non-null. The linear flag picks the full toolbar with close, go-new and
    /// see-through buttons. Otherwise the multiple toolbar is built, with nav buttons only if btns
    /// is true and no close button; btns is ignored in linear mode.
    /// </summary>
    private void InitializeBrowserPack(NodeData nd, bool linear, bool btns)
    {
      Control       br_cmp     = null;

      // currently only this
      br_cmp = CreateNewBrowser(nd);

      if (linear == true)
      {
        CntrlPanel = NewLinearBrowserControlPanel();
      }
      else // view in Multi Pack
      {
        CntrlPanel = NewMultipleBrowserControlPanel(btns);
      }

      // Set up browser component in UI
      SetRapperPanel(br_cmp, CntrlPanel);
      browser_position = 0;
    }

    /// <summary>
    /// Node-driven build that always uses the linear toolbar; this is the path behind the
    /// two-argument node constructor.
    /// </summary>
    private void InitializeBrowserPack(NodeData nd)
    {
      Panel       pnl        = null;
      Control     br_cmp;

      br_cmp = CreateNewBrowser(nd);

      pnl = NewLinearBrowserControlPanel();
      CntrlPanel = pnl;

      // Set up browser component in UI
      SetRapperPanel(br_cmp, pnl);
      browser_position = 0;
    }

    /// <summary>
    /// Same as the node-data overload, except the engine is given directly. NJB is treated as
    /// IE here.
    /// </summary>
    private void InitializeBrowserPack(BROWSER brzr_type, bool linear, bool btns)
    {
      WebBrowser        ieWebBr    = null;
      AxMozillaBrowser  mozWebBr   = null;
      Control           br_cmp     = null;

      // A BROWSER value outside these three cases leaves br_cmp null and mytype unchanged, and the
      // null control is still handed to SetRapperPanel.
      switch (brzr_type)
      {
        case BROWSER.INTERNET_EXPLORER:
        case BROWSER.NJB:
          ieWebBr = new WebBrowser();
          ieWebBr.Dock = DockStyle.Fill;

          ieWebBrowser = ieWebBr;
          mytype = DEVICE_TYPE.BZR_IE;

          br_cmp = ieWebBr;
          break;

        case BROWSER.FIREFOX:
          mozWebBr = new AxMozillaBrowser();
          mozWebBr.Dock = DockStyle.Fill;

          mzWebBrowser = mozWebBr;
          mytype = DEVICE_TYPE.BZR_GECKO;

          br_cmp = mozWebBr;
          break;
      }
      
      // Both branches assign CntrlPanel, so GetBrowserControlPanel and ReleaseResources see the
      // toolbar that was actually built.
      if (linear == true)
      {
        CntrlPanel = NewLinearBrowserControlPanel();
      }
      else
      { 
        CntrlPanel = NewMultipleBrowserControlPanel(btns);
      }

      // Set upg browser component in UI
      SetRapperPanel(br_cmp, CntrlPanel);
      browser_position = 0;
    }

    /// <summary>
    /// Builds the given engine with the full linear toolbar. NJB is treated as IE.
    /// </summary>
    private void InitializeBrowserPack(BROWSER brzr_type)
    {
      WebBrowser        ieWebBr    = null;
      AxMozillaBrowser  mozWebBr   = null;
      Control           br_cmp     = null;

      // Same engine mapping as the three-argument BROWSER overload: IE and NJB give a WebBrowser,
      // FIREFOX gives the Gecko control, and anything else leaves br_cmp null.
      switch (brzr_type)
      {
        case BROWSER.INTERNET_EXPLORER:
        case BROWSER.NJB:
          ieWebBr = new WebBrowser();
          ieWebBr.Dock = DockStyle.Fill;

          ieWebBrowser = ieWebBr;
          mytype = DEVICE_TYPE.BZR_IE;

          br_cmp = ieWebBr;
          break;
          
        case BROWSER.FIREFOX: 
          mozWebBr = new AxMozillaBrowser();
          mozWebBr.Dock = DockStyle.Fill;

          mzWebBrowser = mozWebBr;
          mytype = DEVICE_TYPE.BZR_GECKO;

          br_cmp = mozWebBr;
          break;
      }

      // The control panel must exist before SetRapperPanel, because the wrapper docks it above the
      // browser.
      Panel pnl = NewLinearBrowserControlPanel();
      CntrlPanel = pnl;

      // Set upg browser component in UI
      SetRapperPanel(br_cmp, pnl);
      browser_position = 0;
    }

    #region -------------------------------------------------------  Init Browser - 
    /// <summary>
    /// Chooses the engine from a raw address. Anything that is not https and not an existing
    /// directory goes to Gecko, for example an http address. An https address, or a string such as
    /// C:\docs that parses as a file URI and names an existing folder, goes to IE.
    /// </summary>
    private void InitializeBrowserPack(string url_str)
    {
      Control        browser             = null;

      try
      {
        if ( !(new Uri(url_str)).Scheme.Equals("https") && !Directory.Exists(url_str))
        {
          browser = NewGeckoBrowser();
        }
        else
        {
          browser = NewIEBrowser();
        }
      }
      catch (Exception e)
      {
        // A string that does not parse as an absolute URI, such as one with no scheme, throws
        // UriFormatException and falls back to IE. In CreateRelevantBrowser the same failure falls
        // back to Gecko.
        browser = NewIEBrowser();
      }

      // add Linear Control Panel
      Panel pnl = NewLinearBrowserControlPanel();
      CntrlPanel = pnl;

      // Set upg browser component in UI
      SetRapperPanel(browser, pnl);
      browser_position = 0;
    }
    #endregion
    #region ------------------------------------------------  Get New Browser -
    /// <summary>
    /// Creates a docked engine and records it in the matching field and mytype, like the inline
    /// switch cases in the InitializeBrowserPack overloads.
    /// </summary>
    private Control GetNewBrowser(BROWSER br_type)
    {
      WebBrowser        ieWebBr    = null;
      AxMozillaBrowser  mozWebBr   = null;
      Control           br_cmp     = null;

      // BROWSER.NJB has no case here, so it returns null. Only INTERNET_EXPLORER and FIREFOX
      // produce a control.
      switch (br_type)
      {
        case BROWSER.INTERNET_EXPLORER:
          ieWebBr = new WebBrowser();
          ieWebBr.Dock = DockStyle.Fill;

          ieWebBrowser = ieWebBr;
          mytype = DEVICE_TYPE.BZR_IE;

          br_cmp = ieWebBr;
          break;
          
        case BROWSER.FIREFOX: 
          mozWebBr = new AxMozillaBrowser();
          mozWebBr.Dock = DockStyle.Fill;

          mzWebBrowser = mozWebBr;
          mytype = DEVICE_TYPE.BZR_GECKO; 

          br_cmp = mozWebBr;
          break;
      }
      
      return br_cmp;
    }

    /// <summary>
    /// Used for NJB nodes. Only FILE and WEB view types inspect the location URL; every other view
    /// type gets Gecko. For those two types: https goes to IE, a file URL naming an existing
    /// directory goes to IE, any other file URL or scheme goes to Gecko, and an unparsable location
    /// goes to Gecko.
    /// </summary>
    private Control CreateRelevantBrowser(NodeData nd)
    {
      VIEWTYPE      viewtype;
      Control       browser     = null;

      viewtype = nd.GetViewType();
      switch (viewtype)
      {
        case VIEWTYPE.FILE:
        case VIEWTYPE.WEB:
          try
          {
            Uri url = new Uri(nd.GetLocationUrl());
           
            if (url.Scheme.Equals("https"))
            {
              browser = NewIEBrowser();
            }
            else if (url.Scheme.Equals("file"))
            {
              // Uri.AbsolutePath keeps spaces escaped as %20, so they are turned back into spaces
              // before the folder check; other escape sequences are left as they are.
              if (Directory.Exists(url.AbsolutePath.Replace("%20", " ")))
              {
                browser = NewIEBrowser();        
              }
              else
              {
                browser = NewGeckoBrowser(); 
              }
            }
            else
            {
              browser = NewGeckoBrowser();    
            }
          }
          catch (Exception e)
          {
            // Any exception from parsing or checking the location selects Gecko, so a bad address
            // still yields a browser control.
            browser = NewGeckoBrowser();  
          }
          break;
        
        default:
          // Same steps as NewGeckoBrowser, written inline.
          AxMozillaBrowser mozWebBr = new AxMozillaBrowser();
          mozWebBr.Dock = DockStyle.Fill;

          mzWebBrowser = mozWebBr;
          mytype = DEVICE_TYPE.BZR_GECKO;

          browser = mozWebBr;
          break;
      }
      
      return browser;
    }

    /// <summary>
    /// The node's BROWSER value decides the engine: FIREFOX and INTERNET_EXPLORER are used as
    /// given, while NJB is settled by CreateRelevantBrowser from the view type and the address.
    /// </summary>
    private Control CreateNewBrowser(NodeData nd)
    {
      WebBrowser        ieWebBr    = null;
      AxMozillaBrowser  mozWebBr   = null;
      BROWSER           brzr_type;
      Control           br_cmp     = null;

      brzr_type = nd.GetBrowser();
      // Only FIREFOX, INTERNET_EXPLORER and NJB create a control. Any other value returns null and
      // leaves the browser fields and mytype unchanged.
      switch (brzr_type)
      {
        case BROWSER.FIREFOX:
          mozWebBr = new AxMozillaBrowser();
          mozWebBr.Dock = DockStyle.Fill;

          mzWebBrowser = mozWebBr;
          mytype = DEVICE_TYPE.BZR_GECKO;

          br_cmp = mozWebBr;
          break;

        case BROWSER.INTERNET_EXPLORER:
          ieWebBr = new WebBrowser();
          ieWebBr.Dock = DockStyle.Fill;

          ieWebBrowser = ieWebBr;
          mytype = DEVICE_TYPE.BZR_IE;

          br_cmp = ieWebBr;
          break;

        case BROWSER.NJB:
          br_cmp = CreateRelevantBrowser(nd);
          break;
      }
      
      return br_cmp;
    }
    #endregion
    #region ------------------------------------------------- - Create UI -
    /// <summary>
    /// Builds a new RapperPanel on every call and replaces the field. The browser goes in a
    /// bordered panel set to fill, and base_pnl is expected to dock at the top.
    /// </summary>
    public void SetRapperPanel(Control br_cntrl, Panel base_pnl)
    {															 
      // Container to hold CntrlPanel and wrapper Panel
      Panel       pnl;

      RapperPanel = new Panel();

      RapperPanel.BorderStyle     = BorderStyle.None;		
      RapperPanel.AutoScroll      = true;
      RapperPanel.Name            = "RapperPanel";
      RapperPanel.BackColor       = System.Drawing.SystemColors.Control;
      // Starting size only; the panel takes its real size from whatever parent it is placed in.
      RapperPanel.Size            = new System.Drawing.Size(528, 480);

      pnl                         = new Panel();

      pnl.BorderStyle   = BorderStyle.Fixed3D;
      pnl.Dock          = DockStyle.Fill;
      pnl.Controls.Add(br_cntrl);

      // The fill panel is added before the toolbar. WinForms docks the last-added control first,
      // so the top-docked toolbar takes its strip and the browser fills only what is left.
      // Reversing the order would let the browser panel lie under the toolbar.
      RapperPanel.Controls.Add(pnl);
      RapperPanel.Controls.Add(base_pnl);
    }

    public Panel GetRapperPanel()
    {
      return RapperPanel;
    }
    #endregion
    #region ------------------------------------------------- - Create Linear ControlPanel -

    /// <summary>
    /// Buttons are placed at fixed x positions 26 pixels apart, each 24 wide: see-through 4, back
    /// 30, forward 56, reload 82, cancel 108, go-new 134. The last ends at 158, inside the 160-wide
    /// button panel.
    /// </summary>
    private void AddLinearBrowserControlButtons(Panel btn_panel)
    {
      BtnCancel   = new System.Windows.Forms.Button();
      BtnReload   = new System.Windows.Forms.Button();
      BtnForward  = new System.Windows.Forms.Button();
      BtnBackward = new System.Windows.Forms.Button();
      BtnGoNew    = new System.Windows.Forms.Button();
      BtnSeeThrough = new System.Windows.Forms.Button();

      // The buttons use fixed Location values rather than docking, so adding them before the
      // panel's DockPadding is set does not move them.
      btn_panel.Controls.AddRange( new System.Windows.Forms.Control[] 
        { this.BtnReload,
          this.BtnCancel,
          this.BtnForward,
          this.BtnBackward, 
          this.BtnGoNew,
          this.BtnSeeThrough});

      //
      // BtnGoNew
      // 
      this.BtnGoNew.Image = il4Browsing.Images[5];
      this.BtnGoNew.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnGoNew.BackColor = System.Drawing.SystemColors.Control;
      this.BtnGoNew.Location = new System.Drawing.Point(134, 4);
      this.BtnGoNew.Name = "BtnGoNew";
      this.BtnGoNew.Size = new System.Drawing.Size(24, 24);
      this.BtnGoNew.TabIndex = 1;
      this.toolTip.SetToolTip(this.BtnGoNew, "Open in new browser");
      // 
      // BtnCancel
      // 
      this.BtnCancel.Image = il4Browsing.Images[3];
      this.BtnCancel.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnCancel.BackColor = System.Drawing.SystemColors.Control;
      this.BtnCancel.Location = new System.Drawing.Point(108, 4);
      this.BtnCancel.Name = "BtnCancel";
      this.BtnCancel.Size = new System.Drawing.Size(24, 24);
      this.BtnCancel.TabIndex = 0;
      this.toolTip.SetToolTip(this.BtnCancel, "cancel");
      // 
      // BtnReload
      // 
      this.BtnReload.Image = il4Browsing.Images[2];
      this.BtnReload.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnReload.BackColor = System.Drawing.SystemColors.Control;
      this.BtnReload.Location = new System.Drawing.Point(82, 4);
      this.BtnReload.Name = "BtnReload";
      this.BtnReload.Size = new System.Drawing.Size(24, 24);
      this.BtnReload.TabIndex = 4;
      this.toolTip.SetToolTip(this.BtnReload, "refresh");
      // 
      // BtnForward
      // 
      this.BtnForward.Image = il4Browsing.Images[1];
      this.BtnForward.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnForward.BackColor = System.Drawing.SystemColors.Control;
      this.BtnForward.Location = new System.Drawing.Point(56, 4);
      this.BtnForward.Name = "BtnForward";
      this.BtnForward.Size = new System.Drawing.Size(24, 24);
      this.BtnForward.TabIndex = 3;
      this.toolTip.SetToolTip(this.BtnForward, "next page");
      // 
      // BtnBackward
      // 
      this.BtnBackward.Image = il4Browsing.Images[0];
      this.BtnBackward.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnBackward.BackColor = System.Drawing.SystemColors.Control;
      this.BtnBackward.Location = new System.Drawing.Point(30, 4);
      this.BtnBackward.Name = "BtnBackward";
      this.BtnBackward.Size = new System.Drawing.Size(24, 24);
      this.BtnBackward.TabIndex = 2;
      this.toolTip.SetToolTip(this.BtnBackward, "previous page");
      // 
      // BtnSeeThrough
      // 
      this.BtnSeeThrough.Image = il4Browsing.Images[7];
      this.BtnSeeThrough.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnSeeThrough.BackColor = System.Drawing.SystemColors.Control;
      this.BtnSeeThrough.Location = new System.Drawing.Point(4, 4);
      this.BtnSeeThrough.Name = "BtnSeeThrough";
      this.BtnSeeThrough.Size = new System.Drawing.Size(24, 24);
      this.BtnSeeThrough.TabIndex = 1;
      this.toolTip.SetToolTip(this.BtnSeeThrough, "See Through");
    }

    /// <summary>
    /// Builds the linear toolbar as a 36-high strip docked at the top. It has three parts: buttons
    /// docked left (160 wide), a trail docked right (56 wide) holding the feedback panel and close
    /// button, and the URL combo filling the middle. At the starting width of 600, that leaves
    /// about 384 pixels, minus the 3D border, for the combo.
    /// </summary>
    private Panel NewLinearBrowserControlPanel()
    {
      // Panel to hold Linear browser contol UI
      Panel       pnl_cntrl;    
      Panel       pnl_ctrl_Site;
      Panel       cntrl_trail;
      Panel       cntrl_center;
      Panel       fb_base_pnl;
    
      pnl_cntrl = new System.Windows.Forms.Panel();
      cntrl_center = new System.Windows.Forms.Panel();
      cntrl_trail = new System.Windows.Forms.Panel();
      pnl_ctrl_Site = new System.Windows.Forms.Panel();
      // CBUrl and BtnClose are field assignments, so they replace any controls a previous build
      // stored.
      CBUrl = new System.Windows.Forms.ComboBox();
      BtnClose = new System.Windows.Forms.Button();

      // 
      // PnlControl
      // 
      pnl_cntrl.BackColor = System.Drawing.SystemColors.Control;
      pnl_cntrl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      // The fill panel is listed first so the left and right panels, added after it, dock first
      // and the centre takes only the remaining width.
      pnl_cntrl.Controls.AddRange( new System.Windows.Forms.Control[] 
        { cntrl_center,
          cntrl_trail,
          pnl_ctrl_Site });
      pnl_cntrl.Dock = System.Windows.Forms.DockStyle.Top;
      pnl_cntrl.Location = new System.Drawing.Point(0, 0);
      pnl_cntrl.Name = "Control Panel";
      pnl_cntrl.Size = new System.Drawing.Size(600, 36);
      pnl_cntrl.TabIndex = 0;
      // 
      // PnlControlLocation
      // 
      cntrl_center.Controls.Add(this.CBUrl);
      cntrl_center.Dock = System.Windows.Forms.DockStyle.Fill;
      cntrl_center.DockPadding.Bottom = 2;
      cntrl_center.DockPadding.Left = 4;
      cntrl_center.DockPadding.Right = 2;
      cntrl_center.DockPadding.Top = 6;
      cntrl_center.Location = new System.Drawing.Point(128, 0);
      cntrl_center.Name = "PLCntrlLocation";
      cntrl_center.Size = new System.Drawing.Size(408, 36);
      cntrl_center.TabIndex = 2;
      // 
      // CBUrl
      // 
      this.CBUrl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.CBUrl.Location = new System.Drawing.Point(1, 1);
      this.CBUrl.Name = "CBUrl";
      this.CBUrl.Size = new System.Drawing.Size(560, 21);
      this.CBUrl.TabIndex = 0;
      // 
      // PnlControlIndktrBase
      // 
      cntrl_trail.Dock = System.Windows.Forms.DockStyle.Right;
      cntrl_trail.DockPadding.Bottom = 6;
      cntrl_trail.DockPadding.Left = 8;
      cntrl_trail.DockPadding.Right = 4;
      cntrl_trail.DockPadding.Top = 6;
      cntrl_trail.Location = new System.Drawing.Point(536, 0);
      cntrl_trail.Name = "PLCntrlIndktrBase";
      cntrl_trail.Size = new System.Drawing.Size(56, 36);
      cntrl_trail.TabIndex = 3;

      // 
      // BtnClose
      // 
      this.BtnClose.Image = il4Browsing.Images[6];
      this.BtnClose.ImageAlign = ContentAlignment.BottomRight;
      this.BtnClose.BackColor = System.Drawing.SystemColors.Control;
      // Close sits at x 28 in the trail, to the right of the feedback panel placed at x 4.
      this.BtnClose.Location = new System.Drawing.Point(28, 4);
      this.BtnClose.Name = "BtnClose";
      this.BtnClose.Size = new System.Drawing.Size(24, 24);
      this.BtnClose.TabIndex = 1;
      this.toolTip.SetToolTip(this.BtnClose, "Close this browser");

      cntrl_trail.Controls.Add(this.BtnClose);
      // BrFeedback is created here and in the multiple builder only, so SetFeedback and
      // SetSecurityFeedbackTooltip depend on one toolbar having been built.
      BrFeedback = new BrowsingFeedback();
      fb_base_pnl = BrFeedback.GetFBPanel();
      fb_base_pnl.Location = new System.Drawing.Point(4, 6);
      cntrl_trail.Controls.Add(fb_base_pnl);

      // Control Access Panel
      // 
      // PLCntrlCmnds
      // 
      AddLinearBrowserControlButtons(pnl_ctrl_Site);
      pnl_ctrl_Site.Cursor = System.Windows.Forms.Cursors.Default;
      pnl_ctrl_Site.Dock = System.Windows.Forms.DockStyle.Left;
      pnl_ctrl_Site.DockPadding.Bottom = 4;
      pnl_ctrl_Site.DockPadding.Left = 4;
      pnl_ctrl_Site.DockPadding.Right = 4;
      pnl_ctrl_Site.DockPadding.Top = 4;
      pnl_ctrl_Site.Location = new System.Drawing.Point(0, 0);
      pnl_ctrl_Site.Name = "PLCntrlCmnds";
      pnl_ctrl_Site.Size = new System.Drawing.Size(160, 32);
      pnl_ctrl_Site.TabIndex = 1;
  
      return pnl_cntrl;
    }
    #endregion
    #region ----------------------------------------------- - Create Multiple ControlPanel -
    /// <summary>
    /// Multiple toolbar buttons, 26 pixels apart: back 4, forward 30, reload 56, cancel 82, go 108.
    /// The last ends at 132, inside the 134-wide button panel. There is no see-through, go-new or
    /// close button in this mode.
    /// </summary>
    private void AddMultipleBrowserControlButtons(Panel btn_panel)
    {
      BtnCancel   = new System.Windows.Forms.Button();
      BtnReload   = new System.Windows.Forms.Button();
      BtnForward  = new System.Windows.Forms.Button();
      BtnBackward = new System.Windows.Forms.Button();
      BtnGo       = new System.Windows.Forms.Button();
      
      btn_panel.Controls.AddRange( new System.Windows.Forms.Control[] 
        { this.BtnReload,
          this.BtnCancel,
          this.BtnForward,
          this.BtnBackward, 
          this.BtnGo});
      // 
      // BtnGo
      // 
      this.BtnGo.Image = il4Browsing.Images[4];
      this.BtnGo.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnGo.BackColor = System.Drawing.SystemColors.Control;
      this.BtnGo.Location = new System.Drawing.Point(108, 4);
      this.BtnGo.Name = "BtnGoNew";
      this.BtnGo.Size = new System.Drawing.Size(24, 24);
      this.BtnGo.TabIndex = 1;
      this.toolTip.SetToolTip(this.BtnGo, "Go and get it");
      // 
      // BtnCancel
      // 
      this.BtnCancel.Image = il4Browsing.Images[3];
      this.BtnCancel.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnCancel.BackColor = System.Drawing.SystemColors.Control;
      this.BtnCancel.Location = new System.Drawing.Point(82, 4);
      this.BtnCancel.Name = "BtnCancel";
      this.BtnCancel.Size = new System.Drawing.Size(24, 24);
      this.BtnCancel.TabIndex = 0;
      this.toolTip.SetToolTip(this.BtnCancel, "cancel");
      // 
      // BtnReload
      // 
      this.BtnReload.Image = il4Browsing.Images[2];
      this.BtnReload.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnReload.BackColor = System.Drawing.SystemColors.Control;
      this.BtnReload.Location = new System.Drawing.Point(56, 4);
      this.BtnReload.Name = "BtnReload";
      this.BtnReload.Size = new System.Drawing.Size(24, 24);
      this.BtnReload.TabIndex = 4;
      this.toolTip.SetToolTip(this.BtnReload, "refresh");
      // 
      // BtnForward
      // 
      this.BtnForward.Image = il4Browsing.Images[1];
      this.BtnForward.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnForward.BackColor = System.Drawing.SystemColors.Control;
      this.BtnForward.Location = new System.Drawing.Point(30, 4);
      this.BtnForward.Name = "BtnForward";
      this.BtnForward.Size = new System.Drawing.Size(24, 24);
      this.BtnForward.TabIndex = 3;
      this.toolTip.SetToolTip(this.BtnForward, "next page");
      // 
      // BtnBackward
      // 
      this.BtnBackward.Image = il4Browsing.Images[0];
      this.BtnBackward.ImageAlign = ContentAlignment.MiddleCenter;
      this.BtnBackward.BackColor = System.Drawing.SystemColors.Control;
      this.BtnBackward.Location = new System.Drawing.Point(4, 4);
      this.BtnBackward.Name = "BtnBackward";
      this.BtnBackward.Size = new System.Drawing.Size(24, 24);
      this.BtnBackward.TabIndex = 2;
      this.toolTip.SetToolTip(this.BtnBackward, "previous page");
    }

    /// <summary>
    /// Same layout as the linear toolbar, except that the trail is only 30 wide and holds just the
    /// feedback panel. The button area keeps its 134 width even when btns is false and it stays
    /// empty.
    /// </summary>
    private Panel NewMultipleBrowserControlPanel(bool btns)
    {
      // Panel to hold Multiple browser contol UI
      Panel       pnl_cntrl;    
      Panel       pnl_ctrl_Site;
      Panel       cntrl_trail;
      Panel       cntrl_center;
      Panel       fb_base_pnl;

      pnl_cntrl = new System.Windows.Forms.Panel();
      cntrl_center = new System.Windows.Forms.Panel();
      cntrl_trail = new System.Windows.Forms.Panel();
      pnl_ctrl_Site = new System.Windows.Forms.Panel();
      CBUrl = new System.Windows.Forms.ComboBox();
      // 
      // PnlControl
      // 
      pnl_cntrl.BackColor = System.Drawing.SystemColors.Control;
      pnl_cntrl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      pnl_cntrl.Controls.AddRange( new System.Windows.Forms.Control[] 
        { cntrl_center,
          cntrl_trail,
          pnl_ctrl_Site });
      pnl_cntrl.Dock = System.Windows.Forms.DockStyle.Top;
      pnl_cntrl.Location = new System.Drawing.Point(0, 0);
      pnl_cntrl.Name = "Control Panel";
      pnl_cntrl.Size = new System.Drawing.Size(600, 36);
      pnl_cntrl.TabIndex = 0;
      // 
      // PnlControlLocation
      // 
      cntrl_center.Controls.Add(this.CBUrl);
      cntrl_center.Dock = System.Windows.Forms.DockStyle.Fill;
      cntrl_center.DockPadding.Bottom = 2;
      cntrl_center.DockPadding.Left = 4;
      cntrl_center.DockPadding.Right = 2;
      cntrl_center.DockPadding.Top = 6;
      cntrl_center.Location = new System.Drawing.Point(128, 0);
      cntrl_center.Name = "PMCntrlLocation";
      cntrl_center.Size = new System.Drawing.Size(408, 36);
      cntrl_center.TabIndex = 2;
      // 
      // CBUrl
      // 
      this.CBUrl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.CBUrl.Location = new System.Drawing.Point(1, 1);
      this.CBUrl.Name = "CBUrl";
      this.CBUrl.Size = new System.Drawing.Size(560, 21);
      this.CBUrl.TabIndex = 0;
      // 
      // PnlControlIndktrBase
      // 
      cntrl_trail.Dock = System.Windows.Forms.DockStyle.Right;
      cntrl_trail.DockPadding.Bottom = 6;
      cntrl_trail.DockPadding.Left = 8;
      cntrl_trail.DockPadding.Right = 4;
      cntrl_trail.DockPadding.Top = 6;
      cntrl_trail.Location = new System.Drawing.Point(536, 0);
      cntrl_trail.Name = "PMCntrlIndktrBase";
      cntrl_trail.Size = new System.Drawing.Size(30, 36);
      cntrl_trail.TabIndex = 3;
      
      BrFeedback = new BrowsingFeedback();
      fb_base_pnl = BrFeedback.GetFBPanel();
      fb_base_pnl.Location = new System.Drawing.Point(4, 6);
      cntrl_trail.Controls.Add(fb_base_pnl);
    
      // Control Access Panel
      // 
      // PLCntrlCmnds
      // 
      if (btns == true)
      {
        AddMultipleBrowserControlButtons(pnl_ctrl_Site);
      }
      pnl_ctrl_Site.Cursor = System.Windows.Forms.Cursors.Default;
      pnl_ctrl_Site.Dock = System.Windows.Forms.DockStyle.Left;
      pnl_ctrl_Site.DockPadding.Bottom = 4;
      pnl_ctrl_Site.DockPadding.Left = 4;
      pnl_ctrl_Site.DockPadding.Right = 4;
      pnl_ctrl_Site.DockPadding.Top = 4;
      pnl_ctrl_Site.Location = new System.Drawing.Point(0, 0);
      pnl_ctrl_Site.Name = "PMCntrlCmnds";
      pnl_ctrl_Site.Size = new System.Drawing.Size(134, 32);
      pnl_ctrl_Site.TabIndex = 1;

      return pnl_cntrl;
    }
    #endregion
    #region ------------------------------------------------  - Feedback -
    public BrowsingFeedback GetBrowsingFeedback()
    {
      return BrFeedback;
    }

    /// <summary>
    /// Paints the info panel for the page's encryption level and sets its tooltip text. Only
    /// Insecure gets the UNSECURE colour. All six other WebBrowserEncryptionLevel values, including
    /// Mixed and Unknown, go through SetFeedback with SECURE.
    /// </summary>
    public void SetSecurityFeedbackTooltip(WebBrowserEncryptionLevel security_level)
    {
      Panel       window;
      BrowsingFeedback    brFback;
      Color       color;

      // The tooltip is attached to the info panel, the same panel whose colour shows the security
      // state.
      Panel       logo_win     = BrFeedback.GetInfoFBPanel();

      tip_str.Remove(0, tip_str.Length);

      switch (security_level)
      {
        // Does the same painting as SetFeedback(SIGNAL.UNSECURE), written inline: colour the info
        // panel, then refresh both panels.
        case WebBrowserEncryptionLevel.Insecure:
          color = BrFeedback.GetFBColor(SIGNAL.UNSECURE);
          brFback = BrFeedback;    
          Panel prog = brFback.GetProgressFBPanel();
          window = brFback.GetInfoFBPanel();
          window.BackColor = color;
          prog.Refresh();
          window.Refresh();
          tip_str = string.Copy("no security encryption");
          break;

        case WebBrowserEncryptionLevel.Mixed:
          this.SetFeedback(SIGNAL.SECURE);
          tip_str = string.Copy("multiple security encryption methods used");
          break;

        case WebBrowserEncryptionLevel.Unknown:
          this.SetFeedback(SIGNAL.SECURE);
          tip_str = string.Copy("security encryption level is not known");
          break;

        case WebBrowserEncryptionLevel.Bit40:
          this.SetFeedback(SIGNAL.SECURE);
          tip_str = string.Copy("40-bit security encryption");
          break;

        case WebBrowserEncryptionLevel.Bit56:
          this.SetFeedback(SIGNAL.SECURE);
          tip_str = string.Copy("56-bit security encryption");
          break;

        case WebBrowserEncryptionLevel.Fortezza:
          this.SetFeedback(SIGNAL.SECURE);
          tip_str = string.Copy("Fortezza security encryption");
          break;

        case WebBrowserEncryptionLevel.Bit128:
          this.SetFeedback(SIGNAL.SECURE);
          tip_str = string.Copy("128-bit security encryption");
          break;
      }
      // The seven cases cover every WebBrowserEncryptionLevel member, so tip_str has always been
      // replaced by this point.
      toolTip.SetToolTip(logo_win, tip_str);
    }

    /// <summary>
    /// The two security signals colour the info window; every navigation and status signal colours
    /// the progress bar. The colour comes from BrowsingFeedback.GetFBColor for the signal.
    /// </summary>
    public void SetFeedback(SIGNAL signal)
    {
      BrowsingFeedback brFback = BrFeedback;
      Color color = brFback.GetFBColor(signal);
      Panel bar, window;
      bar = brFback.GetProgressFBPanel();   
      window = brFback.GetInfoFBPanel();   

      switch (signal)
      {
        case SIGNAL.SECURE:
          window.BackColor = color;
          break;
        
        case SIGNAL.UNSECURE:
          window.BackColor = color;
          break;
        
        case SIGNAL.NAV_ERR:
           bar.BackColor = color;
          break;
        
        case SIGNAL.NAV_CMP:
          bar.BackColor = color;
          break;
        
        case SIGNAL.GEN_ERR:
          bar.BackColor = color;
          break;
        
        case SIGNAL.RESET:
          bar.BackColor = color;
          break;
        
        case SIGNAL.BUSY:
          bar.BackColor = color;
          break;
        
        case SIGNAL.INTERRUPTED:
          bar.BackColor = color;
          break;
        
        case SIGNAL.POPUP_BLOCKED:
          bar.BackColor = color;
          break;
      }
      // Both panels are refreshed whatever the signal, which forces an immediate repaint so the
      // colour shows even while the UI thread stays busy; a signal with no case here only
      // repaints.
      bar.Refresh();
      window.Refresh();
    }
    #endregion
    #region ------------------------------------------------ - Get Methods -

    public Panel GetBrowserControlPanel()
    {
      return CntrlPanel;
    }

    /// <summary>
    /// Replaces only the reference; RapperPanel keeps the toolbar it already holds, and
    /// ReleaseResources will dispose this new panel instead.
    /// </summary>
    public void  SetBrowserControlPanel(Panel cntrl_panel)
    {
      CntrlPanel = cntrl_panel;
    }

    public ComboBox GetUrlCombo()
    {
      return CBUrl;
    }

    public Button GetSeeThroughButton()
    {
      return BtnSeeThrough;
    }

    public Button GetGoNewButton()
    {
      return BtnGoNew;
    }

    public Button GetGoButton()
    {
      return BtnGo;
    }

    public Button GetCloseButton()
    {
      return BtnClose;
    }

    public Button GetCancelButton()
    {
      return BtnCancel;
    }

    public Button GetReloadButton()
    {
      return BtnReload;
    }

    public Button GetForwardButton()
    {
      return BtnForward;
    }

    public Button GetBackwardButton()
    {
      return BtnBackward;
    }

    /// <summary>
    /// Sets Cornsilk on the outer toolbar panel. Child panels without their own colour follow it,
    /// while the buttons keep the SystemColors.Control colour set on them; nothing in this class
    /// sets the colour back.
    /// </summary>
    public void ChangeControlPanelColor()
    {
      Color color = Color.Cornsilk;
      CntrlPanel.BackColor = color;
    }
    #endregion
    #region -------------------------------------------  - Group related methods -
    /// <summary>
    /// Group header and node data are separate: the header marks the group, while nodeData is the
    /// pack's own node.
    /// </summary>
    public NodeData GetGroupHeader()
    {
      return headerData;
    }

    public void SetGroupHeader(NodeData hdr_nd)
    {
      headerData = hdr_nd;
    }
    #endregion
    #region ------------------------------------------  - DevicePack Methods -

    public NodeData GetNodeData()
    {
      return nodeData;
    }

    public void SetNodeData(NodeData nd)
    {
      nodeData = nd;
    }

    public TreeNode GetTreeNode()
    {
      return tnode;
    }

    public void SetTreeNode(TreeNode tnd)
    {
      tnode = tnd;
    }

    /// <summary>
    /// Stored for callers; this class only resets it to 0 during initialization.
    /// </summary>
    public void SetBrowserPosition(short pos)
    {
      browser_position = pos;
    }

    public short GetBrowserPosition()
    {
      return browser_position;
    }

    /// <summary>
    /// Returns the IE control if one exists, otherwise the Gecko control, or null when no engine
    /// was created, for example an unmatched BROWSER value.
    /// </summary>
    public Control GetBrowser()
    {
      WebBrowser        ieWebBr    = null;
      AxMozillaBrowser  mozWebBr   = null;
      Control           br_cmp     = null;

      ieWebBr = ieWebBrowser;
      if (ieWebBr != null) 
      {
        br_cmp = (Control)ieWebBr;
      }
      else
      {
        mozWebBr = mzWebBrowser;
        if (mozWebBr != null)
        {
          br_cmp = (Control)mozWebBr;
        }
      }
      return br_cmp;
    }

    /// <summary>
    /// Helper used by the URL-based choices; it records the control in mzWebBrowser and sets mytype
    /// so GetBrowser and GetDeviceType agree with it.
    /// </summary>
    private AxMozillaBrowser NewGeckoBrowser()
    {
      AxMozillaBrowser mozWebBr = new AxMozillaBrowser();
      mozWebBr.Dock = DockStyle.Fill; 
      
      mzWebBrowser = mozWebBr;
      mytype = DEVICE_TYPE.BZR_GECKO;
      return mozWebBr;
    }

    /// <summary>
    /// IE counterpart of NewGeckoBrowser: it records ieWebBrowser and sets mytype to BZR_IE.
    /// </summary>
    private WebBrowser NewIEBrowser()
    {
      WebBrowser          ieWebBr;

      ieWebBr = new WebBrowser();
      ieWebBr.Dock = DockStyle.Fill; 

      ieWebBrowser = ieWebBr;
      mytype = DEVICE_TYPE.BZR_IE;

      return ieWebBr;
    }

    /// <summary>
    /// Only the disposing path does work, because every resource released here is a managed
    /// control.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        ReleaseResources();
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    public void Dispose()
    {
      // Releases the controls, then tells the runtime not to run a finalizer for this object.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
