/*
 * Keeps back/forward navigation as a list of list snapshots with a current position, and keeps two
 * labels' enabled state and tooltips in step with it. A caller hands over the live list with
 * NewBrowsingInitiated. AddBrowsingServedList then stores one copy of it at the end and moves to
 * it. MoveBackward and MoveForward shift the position, refresh the labels and return the entry
 * there.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using NotJustBrowsing;

public class MovementHandler : IDisposable {
    private ArrayList browsingList;
    private ArrayList curBrowseList;
    private short browsing_pointer;

    private Label fwd_Lbl;
    private Label bkd_Lbl;
    private ToolTip toolTips;

    /// <summary>
    /// Set by NewBrowsingInitiated and cleared once the snapshot is stored, so repeated
    /// AddBrowsingServedList calls for one browse add a single entry.
    /// </summary>
    private bool new_browsing_start;

    #region functions

    #region init_sec

    public MovementHandler(Label fwd_lbl, Label bkd_lbl, ToolTip ttip) {
        browsing_pointer = 0;
        browsingList = new ArrayList();
        fwd_Lbl = fwd_lbl;
        bkd_Lbl = bkd_lbl;
        toolTips = ttip;
    }

    #endregion init_sec

    #region store_sec

    public void NewBrowsingInitiated(ArrayList brpklst) {
        new_browsing_start = true;
        // Only the reference is kept here. The copy is taken in AddBrowsingServedList, so items
        // added to brpklst in between are included.
        curBrowseList = brpklst;
    }

    public void AddBrowsingServedList() {
        if(new_browsing_start == true) {
            // ArrayList.Clone is shallow: later changes to the caller's list leave this entry
            // alone, but the items are shared. Entries past the current position are kept, and the
            // position jumps to the new last one.
            browsingList.Add((ArrayList)curBrowseList.Clone());
            new_browsing_start = false;
            browsing_pointer = (short)(browsingList.Count - 1);
            UpdateNavigationButtons();
        }
    }

    #endregion store_sec

    #region serve_sec

    /// <summary>
    /// Example: with 3 entries at position 1, both labels are enabled and each tooltip reads "1
    /// more to go". At position 2, forward is disabled and its tooltip reads "0 more to go". A
    /// single entry disables both labels.
    /// </summary>
    public void UpdateNavigationButtons() {
        if(browsingList.Count > 0) {
            if(browsing_pointer == 0) {
                bkd_Lbl.Enabled = false;
            }
            else {
                bkd_Lbl.Enabled = true;
            }
            if(browsing_pointer == (browsingList.Count - 1)) {
                fwd_Lbl.Enabled = false;
            }
            else {
                fwd_Lbl.Enabled = true;
            }

            #region tooltips

            short forward_c = (short)browsingList.Count;
            short f = (short)(forward_c - browsing_pointer - 1);
            string fwd_txt = f.ToString() + " more to go";
            toolTips.SetToolTip(fwd_Lbl, fwd_txt);

            short b = browsing_pointer;
            string bkd_txt = b.ToString() + " more to go";
            toolTips.SetToolTip(bkd_Lbl, bkd_txt);

            #endregion tooltips
        }
        else {
            fwd_Lbl.Enabled = false;
            bkd_Lbl.Enabled = false;
        }
    }

    /// <summary>
    /// A direction other than FORWARD or BACKWARD leaves the position as it is and returns the
    /// current entry.
    /// </summary>
    private ArrayList GetTreeNodesList(DIRECTION dirn) {
        if(dirn == DIRECTION.FORWARD) {
            browsing_pointer++;
        }
        else if(dirn == DIRECTION.BACKWARD) {
            browsing_pointer--;
        }
        UpdateNavigationButtons();
        return (ArrayList)browsingList[browsing_pointer];
    }

    /// <summary>
    /// There is no range check, so call this only while the back label is enabled, meaning the
    /// position is above 0, or the indexer throws.
    /// </summary>
    public ArrayList MoveBackward() {
        browsing_pointer--;
        UpdateNavigationButtons();
        return (ArrayList)browsingList[browsing_pointer];
    }

    /// <summary>
    /// Likewise unchecked: call this only while the forward label is enabled, meaning the position
    /// is below the last index.
    /// </summary>
    public ArrayList MoveForward() {
        browsing_pointer = (short)(browsing_pointer + 1);
        UpdateNavigationButtons();
        return (ArrayList)browsingList[browsing_pointer];
    }

    /// <summary>
    /// Gives the same counts as the tooltips in UpdateNavigationButtons. An unknown direction
    /// returns an empty string.
    /// </summary>
    public string GetTooTip(DIRECTION dirn) {
        string txt = "";
        short str_count = (short)(browsingList.Count);
        if(dirn == DIRECTION.FORWARD) {
            short r1 = (short)(str_count - browsing_pointer - 1);
            txt = r1.ToString() + " more to go";
        }
        else if(dirn == DIRECTION.BACKWARD) {
            short r2 = browsing_pointer;
            txt = r2.ToString() + " more to go";
        }
        return txt;
    }

    #endregion serve_sec

    #region mem_free

    #region IDisposable Members

    protected virtual void Dispose(bool disposeManagedResources) {
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #endregion mem_free

    #endregion functions
}
