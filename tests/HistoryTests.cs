/*
 * Checks how HistoryKeeper files loads: a type set by SetBrowsingType applies only to that
 * browser's next KeepForHistory, and a load with no type set is kept as linked.
 */
using System.Collections;
using System.Windows.Forms;
using AxMOZILLACONTROLLib;
using Xunit;

namespace NotJustBrowsing.Tests
{
  public class HistoryTests
  {
    [Fact]
    public void TypedTagCountsForTheNextLoadOnly()
    {
      HistoryKeeper keeper = new HistoryKeeper();
      keeper.InitializeData();
      AxMozillaBrowser br = new AxMozillaBrowser();
      keeper.SetBrowsingType(br, "TYPED");
      keeper.KeepForHistory(br, "A", "http://site.example/a");
      // The tag was used up by the first load, so B is kept as linked, and so is C, which comes
      // from another browser that had no tag.
      keeper.KeepForHistory(br, "B", "http://site.example/b");
      keeper.KeepForHistory(new WebBrowser(), "C", "https://site.example/c");

      ArrayList typed = keeper.GetTypedBrowsingHistory();
      Assert.Single(typed);
      Assert.Equal("http://site.example/a", ((NodeData)typed[0]).GetLocationUrl());
      Assert.Equal(2, keeper.GetLinkedBrowsingHistory().Count);
    }

    [Fact]
    public void UnknownTagIsConsumedWithoutRecording()
    {
      HistoryKeeper keeper = new HistoryKeeper();
      keeper.InitializeData();
      AxMozillaBrowser br = new AxMozillaBrowser();
      // Lower-case "typed" is not a tag KeepForHistory knows: that load goes into neither list,
      // yet the tag is still used up, as the second load shows.
      keeper.SetBrowsingType(br, "typed");
      keeper.KeepForHistory(br, "A", "http://site.example/a");
      Assert.Empty(keeper.GetTypedBrowsingHistory());
      Assert.Empty(keeper.GetLinkedBrowsingHistory());
      keeper.KeepForHistory(br, "A", "http://site.example/a");
      Assert.Single(keeper.GetLinkedBrowsingHistory());
    }
  }
}
