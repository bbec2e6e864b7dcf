/*
 * Downloads one page asynchronously and cuts out the HTML element around the first occurrence of
 * the id text GeneId. IsFeelingHungry starts a one-shot timeout and the download. The completion
 * handler and the timer each set op_complete under a lock on the timer. Both signal the shared
 * ManualResetEvent, as do the start and each progress step. Once IsFed is true, UnloadHoney finds
 * the tag name if none was given, locates the start tag before the id and its matching end tag,
 * and returns that slice. The caller's panel changes color to show each stage.
 */
using System;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Drawing;

namespace NotJustBrowsing {
    public class BB : IDisposable {
        private CutPieceInfo cpi;
        private WebClient client;
        private string juice;
        private string honey;
        private bool op_complete;
        private string GeneId;
        private string Tag;
        private short Depth;
        private short Level;
        private ManualResetEvent m_r_event;
        private TreeNode flower_map;
        private Panel indicator_pnl;
        private ComboBox urlCombo;
        private System.Timers.Timer timer;

        public BB(CutPieceInfo info, ManualResetEvent mr_evnt, Panel ind_pnl, ComboBox url_combo) {
            client = new WebClient();
            Encoding enc = Encoding.Default;
            client.Encoding = enc;
            client.Headers.Add(HttpRequestHeader.UserAgent, "ebbee/1.0 NotJustBrowsing/1.0.10");
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownloadStringCompleted);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
            op_complete = false;
            juice = "";
            honey = null;
            cpi = info;
            m_r_event = mr_evnt;
            indicator_pnl = ind_pnl;
            urlCombo = url_combo;
            // Tag starts from the info. When it is empty, the page's own tag name is discovered
            // before extraction.
            GeneId = String.Copy(info.GetElementID());
            Tag = String.Copy(info.GetType());
            timer = new System.Timers.Timer();
            // With AutoReset off, the timeout fires at most once per Start.
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
        }

        #region IO

        private void VisualIndication(BROWSING_EVENT br_evnt) {
            // The download's events come on pool threads, so the panel is set on its own thread.
            if(indicator_pnl != null && indicator_pnl.InvokeRequired) {
                indicator_pnl.BeginInvoke(new MethodInvoker(delegate { VisualIndication(br_evnt); }));
                return;
            }
            if(indicator_pnl != null) {
                switch(br_evnt) {
                    case BROWSING_EVENT.BE_START: {
                        indicator_pnl.BackColor = Color.Orange;
                        break;
                    }
                    case BROWSING_EVENT.BE_BUSY: {
                        indicator_pnl.BackColor = Color.Orange;
                        break;
                    }
                    case BROWSING_EVENT.BE_COMPLETE: {
                        indicator_pnl.BackColor = Color.LightGreen;
                        break;
                    }
                    case BROWSING_EVENT.BE_PROGRESS: {
                        indicator_pnl.BackColor = Color.Green;
                        break;
                    }
                    case BROWSING_EVENT.BE_INTERRUPT: {
                        indicator_pnl.BackColor = Color.Yellow;
                        break;
                    }
                    case BROWSING_EVENT.BE_ERROR: {
                        indicator_pnl.BackColor = Color.Red;
                        break;
                    }
                }
            }
        }

        private void StartSucking() {
            // A string that Uri can't parse as absolute throws UriFormatException here, after
            // IsFeelingHungry has already started the timer.
            Uri cpi_doc_url = new Uri(cpi.GetDocUrl());
            VisualIndication(BROWSING_EVENT.BE_START);
            cpi.StopWatch(true);
            client.DownloadStringAsync(cpi_doc_url);
            // Set right after the request starts, before any data arrives, so a signal alone
            // doesn't mean the page is in; IsFed tells that.
            m_r_event.Set();
        }

        /// <summary>
        /// The timeout in milliseconds is the info's access duration plus 2000, or 5000 when that
        /// duration is 0. Example: 3000 gives 5000, and 1500 gives 3500. The timer starts before
        /// the download so that it covers the whole request.
        /// </summary>
        public void IsFeelingHungry() {
            double inerval = cpi.GetAccessDuration();
            if(inerval == 0) {
                inerval = 5000;
            }
            else {
                inerval = inerval + 2000;
            }
            timer.Interval = inerval;
            timer.Start();
            StartSucking();
        }

        /// <summary>
        /// On timeout the page counts as done and empty, unless the download finished first. The
        /// request keeps running, and if it finishes later the completion handler still replaces
        /// juice.
        /// </summary>
        public void Timer_Elapsed(Object sender, ElapsedEventArgs e) {
            cpi.StopWatch(false);
            lock(timer) {
                if(!op_complete) {
                    juice = "";
                }
                op_complete = true;
            }
            // Timeout and completion both show light green, so the panel alone can't tell them
            // apart.
            VisualIndication(BROWSING_EVENT.BE_COMPLETE);
            m_r_event.Set();
        }

        private void DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e) {
            // Stopping the timer first keeps a later timeout from firing. One that is already
            // running waits for the lock and then finds the download complete.
            timer.Stop();
            cpi.StopWatch(false);
            lock(timer) {
                // Errors and cancellations give empty juice instead of reading e.Result, which
                // rethrows the download error.
                if(e.Error == null && !e.Cancelled) {
                    juice = String.Copy(e.Result); // data download complete.
                }
                else {
                    juice = "";
                }
                op_complete = true;
            }
            VisualIndication(BROWSING_EVENT.BE_COMPLETE);
            m_r_event.Set();
        }

        /// <summary>
        /// Each progress report signals the event too, so a waiter may wake many times before IsFed
        /// turns true.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            VisualIndication(BROWSING_EVENT.BE_PROGRESS);
            m_r_event.Set();
        }

        /// <summary>
        /// True after completion or timeout. In either case juice may still be empty.
        /// </summary>
        public bool IsFed() {
            return op_complete;
        }

        #endregion IO

        #region Manipulation

        /// <summary>
        /// Takes the tag name from the nearest '&lt;' before the first GeneId match, up to the next
        /// white space. Example: in `&lt;div class="x" id="main"&gt;` with GeneId "main" the name is
        /// "div", stored as "DIV".
        /// </summary>
        private void DiscoverTag() {
            int bgin_cut_indx;
            string tag;
            string tmp;
            string fnl;
            int indx_of_g = juice.IndexOf(GeneId);
            // A miss (-1) or a match at position 0 leaves Tag as it was.
            if(indx_of_g > 0) {
                tmp = juice.Substring(0, indx_of_g);
                bgin_cut_indx = tmp.LastIndexOf("<");
                // The name ends at the first white space after the '<', so it stops before any
                // attributes.
                int end_cut_indx = tmp.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '\f' }, bgin_cut_indx);
                fnl = tmp.Substring(bgin_cut_indx + 1, end_cut_indx - bgin_cut_indx - 1);
                Tag = fnl;
                tag = fnl.ToUpper();
                Tag = tag;
                cpi.SetType(tag);
            }
        }

        /// <summary>
        /// true gives the open prefix "&lt;" + Tag with no '&gt;', so attributes may follow. false
        /// gives "&lt;/" + Tag + "&gt;", or just "&gt;" for IMG, which has no end tag. Example: DIV
        /// gives "&lt;DIV" and "&lt;/DIV&gt;".
        /// </summary>
        private string GetBeginTag(bool begin) {
            string begin_tag;
            string end_tag;
            if(Tag.Equals("IMG")) {
                begin_tag = "<" + Tag;
                end_tag = ">";
            }
            else {
                begin_tag = "<" + Tag;
                end_tag = "</" + Tag + ">";
            }
            if(begin) {
                return begin_tag;
            }
            else {
                return end_tag;
            }
        }

        /// <summary>
        /// Case-insensitive search from indx for the end tag that matches the begin tag at indx.
        /// Each nested begin tag found before the current end pushes the end to the next one.
        /// Example: in `&lt;div&gt;&lt;div&gt;&lt;/div&gt;&lt;/div&gt;` from 0, the inner `&lt;div`
        /// at 5 comes before `&lt;/div&gt;` at 10, so the result is 16. With no matching end tag
        /// left the result is -1.
        /// </summary>
        private int GetIndex(int indx, string bg_tg, string end_tg) {
            bg_tg = bg_tg.ToLower();
            end_tg = end_tg.ToLower();
            // Both tags and a copy of the page are lowered, so matches ignore case.
            string smplMyStr = String.Copy(juice).ToLower();
            int my_end_indx = smplMyStr.IndexOf(end_tg, indx);
            // Starting at indx + 1 skips the begin tag at indx itself, so it is not taken as
            // nested.
            int my_bgin_indx = smplMyStr.IndexOf(bg_tg, indx + 1);
            if(my_bgin_indx != -1) {
                while(my_bgin_indx < my_end_indx) {
                    my_end_indx = smplMyStr.IndexOf(end_tg, my_end_indx + 1);
                    my_bgin_indx = smplMyStr.IndexOf(bg_tg, my_bgin_indx + 1);
                    if(my_bgin_indx == -1) {
                        break;
                    }
                }
            }
            if(my_end_indx != -1) {
                if(my_end_indx < my_bgin_indx)
                    return my_end_indx;
                else if(my_bgin_indx == -1)
                    return my_end_indx;
            }
            return -1;
        }

        /// <summary>
        /// Looks for tag both as given and in lower case, and returns the later hit, or -1 if there
        /// is none. Example: in "&lt;div&gt;&lt;DIV x" with "&lt;DIV", the upper-case hit is at 5
        /// and the lower-case one at 0, so the result is 5. Mixed case such as "&lt;Div" matches
        /// neither.
        /// </summary>
        private int GetLastIndex(string str, string tag) {
            int retval;
            int bgtg_indx = str.LastIndexOf(tag);
            string mytag = tag.ToLower();
            int endtg_indx = str.LastIndexOf(mytag);
            if(bgtg_indx != -1 && bgtg_indx > endtg_indx) {
                retval = bgtg_indx;
            }
            else {
                retval = endtg_indx;
            }
            return retval;
        }

        /// <summary>
        /// Example: juice `&lt;p id="main"&gt;x&lt;/p&gt;` with GeneId "main" and Tag "P" has its
        /// start tag at 0 and its end tag "&lt;/p&gt;" at 14. The slice length 4 + 14 = 18 covers
        /// the whole element. A GeneId not found after position 0 gives an empty string.
        /// </summary>
        private string ExtractHoneyByGeneID() {
            int start_indx;
            int end_indx;
            string begin_tag;
            string end_tag;
            int geneIDindx;
            string extr_honey = "";
            geneIDindx = juice.IndexOf(GeneId);
            if(geneIDindx > 0) {
                // Any exception from the search is swallowed and leaves the result empty.
                try {
                    begin_tag = GetBeginTag(true);
                    end_tag = GetBeginTag(false);
                    string tmp = juice.Substring(0, geneIDindx);
                    start_indx = GetLastIndex(tmp, begin_tag);
                    end_indx = GetIndex(start_indx, begin_tag, end_tag);
                    if(start_indx != -1 && end_indx != -1) {
                        // Adding the end tag's length takes the closing tag into the slice.
                        extr_honey = String.Copy(juice.Substring(start_indx, end_tag.Length + (end_indx - start_indx)));
                    }
                }
                catch(Exception e) {
                    e.ToString();
                }
            }
            return extr_honey;
        }

        /// <summary>
        /// Same as UnloadHoney, but the result is not kept in honey.
        /// </summary>
        private string ExtractHoney() {
            if(Tag.Equals(""))
                DiscoverTag();
            return ExtractHoneyByGeneID();
        }

        /// <summary>
        /// Before IsFed is true, juice is empty and so is the result. A non-empty Tag is used as
        /// given. Only an empty one triggers DiscoverTag, which also writes the found name back to
        /// the info.
        /// </summary>
        public string UnloadHoney() {
            if(Tag.Equals(""))
                DiscoverTag();
            string extr_honey = ExtractHoneyByGeneID();
            honey = extr_honey;
            return extr_honey;
        }

        #endregion Manipulation

        #region Properties

        public CutPieceInfo GetGeneticInfo() {
            return cpi;
        }

        #endregion Properties

        #region IDisposable Members

        /// <summary>
        /// Only the timer and the client are disposed here; the event, panel and combo box passed
        /// in are not.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources) {
            if(disposeManagedResources) {
                timer.Dispose();
                client.Dispose();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
