using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using AxMOZILLACONTROLLib;

namespace NotJustBrowsing
{
  public class Program
  {
    /// <summary>
    /// NotJustBrowsing.exe [ADDRESS ...] opens the main window with a pack for each address.
    /// NotJustBrowsing.exe --picture KEY ADDRESS ... shows the encrypted picture made of those
    /// pieces.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
      if (args.Length > 1 && args[0].Equals("--picture"))
        Application.Run(NewPictureView(args));
      else
        Application.Run(new MainWindow(args));
    }

    /// <summary>
    /// The picture node keeps NodeData's default size; its children hold the pieces in key order.
    /// </summary>
    public static EPView NewPictureView(string[] args)
    {
      TreeNode picture_tnd = new TreeNode();
      picture_tnd.Tag = new NodeData();
      for (int i = 2; i < args.Length; i++)
      {
        NodeData nd = new NodeData();
        nd.SetLocationUrl(args[i]);
        TreeNode piece_tnd = new TreeNode();
        piece_tnd.Tag = nd;
        picture_tnd.Nodes.Add(piece_tnd);
      }
      return new EPView(MainWindow.NewPlaceholderImages(4), picture_tnd, args[1]);
    }
  }

  /// <summary>
  /// Shows the packs of one browsing session side by side, under the back and forward labels that
  /// move between the sessions.
  /// </summary>
  public class MainWindow : Form
  {
    private Panel            PnlStrip;
    private Label            LblBackward;
    private Label            LblForward;
    private ToolTip          toolTip;
    private TableLayoutPanel PnlPacks;
    private ImageList        il4Browsing;

    private HistoryKeeper    historyKeeper;
    private MovementHandler  movementHandler;
    private Configurations   preferences;
    private DeviceStore      deviceStore;
    private TPEngine         tpEngine;
    private TPEngine2        tpEngine2;

    private ArrayList        shownPacks;
    private Hashtable        shadows;

    public MainWindow(string[] addresses)
    {
      InitializeComponent();
      il4Browsing     = NewPlaceholderImages(8);
      historyKeeper   = new HistoryKeeper();
      historyKeeper.InitializeData();
      movementHandler = new MovementHandler(LblForward, LblBackward, toolTip);
      preferences     = new Configurations();
      deviceStore     = new DeviceStore(movementHandler, historyKeeper, preferences, il4Browsing);
      tpEngine        = new TPEngine();
      tpEngine2       = new TPEngine2();
      shadows         = new Hashtable();

      OpenSession(addresses, null);
    }

    #region ------------------------------------------------- - Create UI -
    private void InitializeComponent()
    {
      this.PnlStrip    = new System.Windows.Forms.Panel();
      this.LblBackward = new System.Windows.Forms.Label();
      this.LblForward  = new System.Windows.Forms.Label();
      this.toolTip     = new System.Windows.Forms.ToolTip();
      this.PnlPacks    = new System.Windows.Forms.TableLayoutPanel();
      // 
      // LblBackward
      // 
      this.LblBackward.Dock = System.Windows.Forms.DockStyle.Left;
      this.LblBackward.Name = "LblBackward";
      this.LblBackward.Size = new System.Drawing.Size(64, 24);
      this.LblBackward.Text = "< Back";
      this.LblBackward.TextAlign = ContentAlignment.MiddleCenter;
      this.LblBackward.Click += delegate { ShowPacks(movementHandler.MoveBackward()); };
      // 
      // LblForward
      // 
      this.LblForward.Dock = System.Windows.Forms.DockStyle.Left;
      this.LblForward.Name = "LblForward";
      this.LblForward.Size = new System.Drawing.Size(64, 24);
      this.LblForward.Text = "Forward >";
      this.LblForward.TextAlign = ContentAlignment.MiddleCenter;
      this.LblForward.Click += delegate { ShowPacks(movementHandler.MoveForward()); };
      // 
      // PnlStrip
      // 
      // The last control docks first, so the back label sits at the left edge.
      this.PnlStrip.Controls.AddRange(new System.Windows.Forms.Control[] 
        { this.LblForward,
          this.LblBackward });
      this.PnlStrip.Dock = System.Windows.Forms.DockStyle.Top;
      this.PnlStrip.Name = "PnlStrip";
      this.PnlStrip.Size = new System.Drawing.Size(1056, 24);
      // 
      // PnlPacks
      // 
      this.PnlPacks.Dock = System.Windows.Forms.DockStyle.Fill;
      this.PnlPacks.Name = "PnlPacks";
      this.PnlPacks.RowCount = 1;
      this.PnlPacks.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      // 
      // MainWindow
      // 
      this.ClientSize = new System.Drawing.Size(1056, 584);
      this.Controls.AddRange(new System.Windows.Forms.Control[] 
        { this.PnlPacks,
          this.PnlStrip });
      this.Name = "MainWindow";
      this.Text = "NotJustBrowsing";
    }

    /// <summary>
    /// Blank placeholder images, for as many slots as the toolbars or a skin use.
    /// </summary>
    public static ImageList NewPlaceholderImages(int count)
    {
      ImageList il = new ImageList();
      for (int i = 0; i < count; i++)
        il.Images.Add(new Bitmap(16, 16));
      return il;
    }

    /// <summary>
    /// Shows a copy of the list, so closing a pack leaves the stored session as it was.
    /// </summary>
    private void ShowPacks(ArrayList packs)
    {
      shownPacks = new ArrayList(packs);
      PnlPacks.SuspendLayout();
      PnlPacks.Controls.Clear();
      PnlPacks.ColumnStyles.Clear();
      PnlPacks.ColumnCount = Math.Max(1, shownPacks.Count);
      foreach (BrowserPack bp in shownPacks)
      {
        PnlPacks.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F / shownPacks.Count));
        bp.GetRapperPanel().Dock = DockStyle.Fill;
        PnlPacks.Controls.Add(bp.GetRapperPanel());
      }
      PnlPacks.ResumeLayout();
    }
    #endregion
    #region ------------------------------------------------- - Serve Packs -
    /// <summary>
    /// The packs opened together are one browsing session. No address gives one empty pack.
    /// br_type, when given, tags each browser for the history.
    /// </summary>
    private void OpenSession(string[] addresses, string br_type)
    {
      ArrayList packs = new ArrayList();
      movementHandler.NewBrowsingInitiated(packs);
      if (addresses.Length == 0)
        packs.Add(ServePack(null));
      foreach (string url in addresses)
      {
        BrowserPack bp = ServePack(url);
        if (br_type != null)
          historyKeeper.SetBrowsingType(bp.GetBrowser(), br_type);
        Navigate(bp.GetBrowser(), url);
        packs.Add(bp);
      }
      movementHandler.AddBrowsingServedList();
      ShowPacks(packs);
    }

    private BrowserPack ServePack(string url)
    {
      NodeData nd = null;
      if (url != null)
      {
        nd = new NodeData();
        nd.SetLocationUrl(url);
        nd.SetViewType(VIEWTYPE.T_TREE);
      }
      BrowserPack bp = (BrowserPack)deviceStore.GetInitializedDevice(nd);
      bp.SetNodeData(nd);
      JoinPack(bp);
      return bp;
    }

    private void Navigate(Control br, string url)
    {
      if (br is WebBrowser)
        ((WebBrowser)br).Navigate(url);
      else
        ((AxMozillaBrowser)br).Navigate(url);
    }

    /// <summary>
    /// Joins the pack's toolbar and its browser's events to the feedback, the history and the
    /// tailored page engines. A button the pack's layout lacks is null and is passed over.
    /// </summary>
    private void JoinPack(BrowserPack bp)
    {
      Control          br = bp.GetBrowser();
      WebBrowser       ie = br as WebBrowser;
      AxMozillaBrowser mz = br as AxMozillaBrowser;
      ComboBox         cb = bp.GetUrlCombo();
      Panel            ind_pnl = bp.GetBrowsingFeedback().GetProgressFBPanel();

      if (ie != null)
      {
        ie.Navigating += delegate { bp.SetFeedback(SIGNAL.BUSY); };
        ie.DocumentCompleted += delegate
        {
          bp.SetFeedback(SIGNAL.NAV_CMP);
          cb.Text = ie.Url.ToString();
          historyKeeper.KeepForHistory(ie, ie.DocumentTitle, ie.Url.ToString());
          tpEngine.FetchTailoredPage(ie, ind_pnl, cb);
        };
        ie.EncryptionLevelChanged += delegate { bp.SetSecurityFeedbackTooltip(ie.EncryptionLevel); };
      }
      else
      {
        mz.BeforeNavigate2 += delegate { bp.SetFeedback(SIGNAL.BUSY); };
        mz.DocumentComplete += delegate
        {
          bp.SetFeedback(SIGNAL.NAV_CMP);
          cb.Text = mz.LocationURL;
          historyKeeper.KeepForHistory(mz, mz.LocationName, mz.LocationURL);
          tpEngine2.FetchTailoredPage(mz, ind_pnl, cb);
        };
        mz.NavigateError += delegate { bp.SetFeedback(SIGNAL.NAV_ERR); };
      }

      cb.DropDown += delegate
      {
        cb.Items.Clear();
        foreach (NodeData nd in historyKeeper.GetTypedBrowsingHistory())
          cb.Items.Add(nd.GetLocationUrl());
      };
      JoinButton(bp.GetGoButton(), delegate
      {
        historyKeeper.SetBrowsingType(br, "TYPED");
        Navigate(br, cb.Text);
      });
      JoinButton(bp.GetGoNewButton(), delegate { OpenSession(new string[] { cb.Text }, "TYPED"); });
      JoinButton(bp.GetBackwardButton(), delegate
      {
        if (ie != null) ie.GoBack(); else mz.GoBack();
      });
      JoinButton(bp.GetForwardButton(), delegate
      {
        if (ie != null) ie.GoForward(); else mz.GoForward();
      });
      JoinButton(bp.GetReloadButton(), delegate { br.Refresh(); });
      JoinButton(bp.GetCancelButton(), delegate
      {
        if (ie != null) ie.Stop(); else mz.Stop();
      });
      JoinButton(bp.GetCloseButton(), delegate
      {
        if (shadows.ContainsKey(bp))
          SeeThrough(bp);
        shownPacks.Remove(bp);
        ShowPacks(shownPacks);
      });
      JoinButton(bp.GetSeeThroughButton(), delegate { SeeThrough(bp); });
    }

    private void JoinButton(Button btn, EventHandler handler)
    {
      if (btn != null)
        btn.Click += handler;
    }

    /// <summary>
    /// The shadow covers the pack's browser, below the toolbar, so a second press can take it
    /// away.
    /// </summary>
    private void SeeThrough(BrowserPack bp)
    {
      Shadow shadow = (Shadow)shadows[bp];
      if (shadow != null)
      {
        shadows.Remove(bp);
        shadow.Close();
        return;
      }
      Control br = bp.GetBrowser();
      shadow = new Shadow();
      shadow.Owner = this;
      shadow.Show();
      // Set after Show, since showing scales the form by its AutoScaleBaseSize.
      shadow.Bounds = br.RectangleToScreen(br.ClientRectangle);
      shadows[bp] = shadow;
    }
    #endregion
  }
}
