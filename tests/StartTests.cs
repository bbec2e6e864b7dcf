/*
 * Runs the program's two start paths end to end against a TestSite that serves pages and images:
 * MainWindow opened with addresses, with its toolbar buttons, see-through shadows and session
 * labels, and the picture view that Program.NewPictureView builds. Controls are found by name
 * through TestSite.Find. Loads finish asynchronously, so asserts that depend on them wait through
 * TestSite.WaitFor, or through a timer that runs inside Application.Run.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxMOZILLACONTROLLib;
using mshtml;
using Xunit;

namespace NotJustBrowsing.Tests
{
  public class StartTests
  {
    /// <summary>
    /// Each pack's outer panel holds a panel whose first child is the browser; the cast expects
    /// every pack in these tests to use the Gecko engine.
    /// </summary>
    private static AxMozillaBrowser BrowserOf(Control rapper_panel)
    {
      return (AxMozillaBrowser)rapper_panel.Controls[0].Controls[0];
    }

    /// <summary>
    /// A Label has no PerformClick, so the protected Control.OnClick is called by reflection; it
    /// raises the Click that MainWindow hooks up.
    /// </summary>
    private static void ClickLabel(Label lbl)
    {
      typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(lbl, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void AddressesOpenAsOneSessionOfLoadingPacks()
    {
      using (TestSite site = new TestSite())
      {
        site.Write("a.html", "<html><head><title>A</title></head><body><p id=\"a\">first page</p></body></html>");
        // Two addresses make one session of two packs; the second points at a page the site never
        // wrote, so its load fails.
        MainWindow window = new MainWindow(new string[] { site.HttpRoot + "a.html", site.HttpRoot + "gone.html" });
        window.Show();
        Control packs = TestSite.Find<Control>(window, "PnlPacks");
        Assert.Equal(2, packs.Controls.Count);
        AxMozillaBrowser first = BrowserOf(packs.Controls[0]);
        // The page arrives asynchronously, so the test waits until the document's body holds the
        // expected text.
        Assert.True(TestSite.WaitFor(() => ((IHTMLDocument2)first.Document).body.innerHTML.Contains("first page")));
        // A failed load still reports the address it was asked for, since LoadAddress stores it
        // before the download starts.
        Assert.Equal(site.HttpRoot + "gone.html", BrowserOf(packs.Controls[1]).LocationURL);

        // J4: the indicator of each pack tells how its load ended.
        Panel loaded = TestSite.Find<Panel>(packs.Controls[0], "PnlFB_progress");
        Panel failed = TestSite.Find<Panel>(packs.Controls[1], "PnlFB_progress");
        Assert.True(TestSite.WaitFor(() => failed.BackColor == Color.Red));
        // Green is expected for the finished load, and the combo box shows the address that
        // DocumentComplete wrote into it.
        Assert.Equal(Color.Green, loaded.BackColor);
        Assert.Equal(site.HttpRoot + "a.html", TestSite.Find<ComboBox>(packs.Controls[0], "CBUrl").Text);
        // A single session leaves both session labels disabled.
        Assert.False(TestSite.Find<Label>(window, "LblBackward").Enabled);
        Assert.False(TestSite.Find<Label>(window, "LblForward").Enabled);
        window.Close();
      }
    }

    [Fact]
    public void ToolbarAndLabelsMoveBetweenSessions()
    {
      // No address gives the first session a single empty pack.
      using (MainWindow window = new MainWindow(new string[0]))
      {
        window.Show();
        Control packs = TestSite.Find<Control>(window, "PnlPacks");
        Control empty_pack = packs.Controls[0];
        TestSite.Find<ComboBox>(empty_pack, "CBUrl").Text = "second session";
        // Go new opens a second session from the combo text and replaces the shown packs; the text
        // is no address, yet LocationURL still reports it.
        TestSite.Find<Button>(empty_pack, "BtnGoNew").PerformClick();

        Label back = TestSite.Find<Label>(window, "LblBackward");
        Assert.Single(packs.Controls);
        Assert.NotSame(empty_pack, packs.Controls[0]);
        Assert.Equal("second session", BrowserOf(packs.Controls[0]).LocationURL);
        Assert.True(back.Enabled);

        // See-through works as a toggle: the first press opens a Shadow form and the second closes
        // it.
        TestSite.Find<Button>(packs.Controls[0], "BtnSeeThrough").PerformClick();
        Assert.Equal(1, CountShadows());
        TestSite.Find<Button>(packs.Controls[0], "BtnSeeThrough").PerformClick();
        Assert.Equal(0, CountShadows());

        // Back brings back the first session's very same pack object and enables the forward
        // label.
        ClickLabel(back);
        Assert.Same(empty_pack, packs.Controls[0]);
        Assert.True(TestSite.Find<Label>(window, "LblForward").Enabled);
        // Closing removes the pack only from the shown copy, which leaves the panel empty.
        TestSite.Find<Button>(empty_pack, "BtnClose").PerformClick();
        Assert.Empty(packs.Controls);
      }
    }

    /// <summary>
    /// Counts every open Shadow form in the application, so a shadow left open by another test
    /// would be counted here as well.
    /// </summary>
    private static int CountShadows()
    {
      int count = 0;
      foreach (Form form in Application.OpenForms)
        if (form is Shadow)
          count++;
      return count;
    }

    [Fact]
    public void PictureViewPutsEachPieceInItsKeyedSlot()
    {
      using (TestSite site = new TestSite())
      {
        // NodeData's default 670 x 600 gives 111 x 100 slots. Key "879:": piece 0 goes to slot 1,
        // piece 1 to slot 0, the missing piece 2 to slot 2 and piece 3, no picture, to slot 3.
        string red = site.WriteImage("red.png", Color.Red, 111, 100);
        string blue = site.WriteImage("blue.png", Color.Blue, 111, 100);
        string missing = site.FileUrl("missing.png");
        // Write returns the file's address; a text file under a .png name gives a piece that can
        // be fetched but is no picture.
        string no_picture = site.Write("text.png", "not a picture");
        using (EPView view = Program.NewPictureView(new string[] { "--picture", "879:", red, blue, missing, no_picture }))
        {
          // Run as the start runs it; the view closes once the failed pieces are listed, or after 15 s.
          ComboBox not_loaded = TestSite.Find<ComboBox>(view, "CmBxNotLoaded");
          PictureBox picture = TestSite.Find<PictureBox>(view, "PicBxEPView");
          DateTime end = DateTime.Now.AddSeconds(15);
          // A Windows Forms timer ticks on the UI thread inside Application.Run, so its handler
          // can read the controls and close the view directly.
          Timer check = new Timer();
          Image shown = null;
          bool listed = false;
          check.Tick += delegate
          {
            listed = not_loaded.Visible;
            if (listed || DateTime.Now > end)
            {
              // The picture is taken while the view is still open.
              shown = picture.Image;
              view.Close();
            }
          };
          check.Start();
          Application.Run(view);
          check.Stop();
          Assert.True(listed);
          Bitmap bmp = (Bitmap)shown;
          // Pixels 50 in from each slot's left edge: slot 0 shows blue, slot 1 at x = 111 + 50
          // shows red, and slot 2 at x = 222 + 50 stays transparent with alpha 0.
          Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(50, 50).ToArgb());
          Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(111 + 50, 50).ToArgb());
          Assert.Equal(0, bmp.GetPixel(222 + 50, 50).A);
          // The failed pieces are expected in their argument order, the missing file first and the
          // non-picture second.
          Assert.Equal(new object[] { missing, no_picture }, not_loaded.Items.Cast<object>());
        }
      }
    }
  }
}
