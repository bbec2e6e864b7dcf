/*
 * Checks that MovementHandler keeps one entry for each served session, enables the back and
 * forward labels by where its pointer stands, and gives each label a tooltip counting the sessions
 * that lie that way.
 */
using System.Collections;
using System.Windows.Forms;
using Xunit;

namespace NotJustBrowsing.Tests
{
  public class MovementTests
  {
    [Fact]
    public void LabelsAndTooltipsFollowThePointer()
    {
      Label fwd = new Label(), bkd = new Label();
      ToolTip tips = new ToolTip();
      MovementHandler handler = new MovementHandler(fwd, bkd, tips);
      ArrayList[] sessions = new ArrayList[3];
      for (int i = 0; i < 3; i++)
      {
        sessions[i] = new ArrayList();
        handler.NewBrowsingInitiated(sessions[i]);
        sessions[i].Add("pack " + i);
        handler.AddBrowsingServedList();
        // The second call adds no further entry; the counts asserted below still show exactly
        // three sessions.
        handler.AddBrowsingServedList();
      }
      // The final MoveForward is expected to return only "pack 2", so a change made to a list
      // after it was served does not reach the handler.
      sessions[2].Add("added later");

      Assert.True(bkd.Enabled);
      Assert.False(fwd.Enabled);
      Assert.Equal("2 more to go", tips.GetToolTip(bkd));
      Assert.Equal(new object[] { "pack 1" }, handler.MoveBackward().ToArray());
      Assert.True(fwd.Enabled);
      Assert.Equal("1 more to go", tips.GetToolTip(fwd));
      // After one move back, GetTooTip reports the same count that the back label's tooltip shows.
      Assert.Equal("1 more to go", handler.GetTooTip(DIRECTION.BACKWARD));
      handler.MoveBackward();
      Assert.False(bkd.Enabled);
      handler.MoveForward();
      Assert.Equal(new object[] { "pack 2" }, handler.MoveForward().ToArray());
    }
  }
}
