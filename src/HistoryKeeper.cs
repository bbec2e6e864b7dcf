/*
 * Sorts visited pages into a typed and a linked history list by a one-shot mark kept per browser
 * control. A caller marks a control with SetBrowsingType before it navigates. KeepForHistory then
 * reads and clears that mark and appends a NodeData to the matching list. InitializeData must run
 * before anything else, since the constructor creates neither the table nor the lists.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using AxMOZILLACONTROLLib;

public class HistoryKeeper : IDisposable {
    /// <summary>
    /// Keys are the control objects themselves, so the WebBrowser and Control overloads share one
    /// entry for the same control. An entry lasts until the next KeepForHistory for that control.
    /// </summary>
    private Hashtable engaged_browser_Htbl;

    private ArrayList typed_browsing_List;
    private ArrayList linked_browsing_List;

    #region functions

    #region init_sec

    public HistoryKeeper() {
    }

    /// <summary>
    /// Until this runs, the table and lists are null and every other member throws
    /// NullReferenceException. Calling it again drops all history and pending marks.
    /// </summary>
    public void InitializeData() {
        engaged_browser_Htbl = new Hashtable();
        linked_browsing_List = new ArrayList();
        typed_browsing_List = new ArrayList();
    }

    #endregion init_sec

    #region store_sec

    private void LinkedBrowsed(NodeData nd) {
        linked_browsing_List.Add(nd);
    }

    private void TypedBrowsed(NodeData nd) {
        typed_browsing_List.Add(nd);
    }

    /// <summary>
    /// Hands out the live list, not a copy, so later pages appear in it and changes made by the
    /// caller alter the stored history.
    /// </summary>
    public ArrayList GetTypedBrowsingHistory() {
        return typed_browsing_List;
    }

    public ArrayList GetLinkedBrowsingHistory() {
        return linked_browsing_List;
    }

    private void SetBrowsingType(AxMozillaBrowser br, String br_type) {
        if(engaged_browser_Htbl.ContainsKey(br)) {
            engaged_browser_Htbl.Remove(br);
        }
        engaged_browser_Htbl.Add(br, br_type);
    }

    /// <summary>
    /// Removing before adding lets a new mark replace an old one, where Hashtable.Add alone would
    /// throw on the duplicate key.
    /// </summary>
    public void SetBrowsingType(Control br, String br_type) {
        if(engaged_browser_Htbl.ContainsKey(br)) {
            engaged_browser_Htbl.Remove(br);
        }
        engaged_browser_Htbl.Add(br, br_type);
    }

    private void SetBrowsingType(WebBrowser br, String br_type) {
        if(engaged_browser_Htbl.ContainsKey(br)) {
            engaged_browser_Htbl.Remove(br);
        }
        engaged_browser_Htbl.Add(br, br_type);
    }

    /// <summary>
    /// The mark is consumed: after one read the control counts as LINKED again until it is marked
    /// anew. A control never marked is LINKED too.
    /// </summary>
    private String GetBrowsingType(WebBrowser br) {
        String type = "LINKED";

        if(engaged_browser_Htbl.ContainsKey(br)) {
            type = Convert.ToString(engaged_browser_Htbl[br]);
            engaged_browser_Htbl.Remove(br);
        }
        return type;
    }

    private String GetBrowsingType(AxMozillaBrowser br) {
        String type = "LINKED";

        if(engaged_browser_Htbl.ContainsKey(br)) {
            type = Convert.ToString(engaged_browser_Htbl[br]);
            engaged_browser_Htbl.Remove(br);
        }
        return type;
    }

    /// <summary>
    /// A mark other than exactly "TYPED" or "LINKED" (case-sensitive) stores the page in neither
    /// list.
    /// </summary>
    public void KeepForHistory(AxMozillaBrowser br, String namestr, String urlstr) {
        NodeData nd = new NodeData();
        nd.SetLocationName(namestr);
        nd.SetLocationUrl(urlstr);
        String type = GetBrowsingType(br);
        if(type.Equals("TYPED")) {
            typed_browsing_List.Add(nd);
        }
        else if(type.Equals("LINKED")) {
            linked_browsing_List.Add(nd);
        }
    }

    public void KeepForHistory(WebBrowser br, String namestr, String urlstr) {
        NodeData nd = new NodeData();
        nd.SetLocationName(namestr);
        nd.SetLocationUrl(urlstr);
        String type = GetBrowsingType(br);
        if(type.Equals("TYPED")) {
            typed_browsing_List.Add(nd);
        }
        else if(type.Equals("LINKED")) {
            linked_browsing_List.Add(nd);
        }
    }

    #endregion store_sec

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
