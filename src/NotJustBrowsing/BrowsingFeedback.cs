/*
 * Builds a small status indicator from three WinForms panels and maps SIGNAL values to colours
 * that callers can paint onto them. A bordered base panel holds a progress strip docked to the top
 * and an info strip docked to the bottom. The getters return the panel instances themselves, so
 * any change a caller makes appears in the indicator directly. A tooltip and an empty tip string
 * are created alongside the panels, and disposal releases the panels and the tooltip together.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace NotJustBrowsing
{
    public class BrowsingFeedback : IDisposable
    {
        private Panel PFBBase;
        private Panel PnlFB_info;
        private Panel PnlFB_progress;
        private ToolTip tooltip;
        private String tip_str;

        public BrowsingFeedback()
        {
            InitializeFeedbackPanels();
            tooltip = new ToolTip();
            tip_str = "";
        }

        private void DisposePanels()
        {
            // Each field is read once into a local typed as IDisposable, so the null check and the
            // Dispose call act on the same reference.
            IDisposable pnlFB_progress, pfBBase, pnlFB_info;

            // The base panel is disposed first; disposing a WinForms control also disposes its
            // child controls, so both strips are normally already disposed by the later calls.
            pfBBase = this.PFBBase;
            if (pfBBase != null)
                pfBBase.Dispose();

            pnlFB_info = this.PnlFB_info;
            if (pnlFB_info != null)
                pnlFB_info.Dispose();

            pnlFB_progress = this.PnlFB_progress;
            if (pnlFB_progress != null)
                pnlFB_progress.Dispose();
        }

        public Panel GetFBPanel()
        {
            return PFBBase;
        }

        public Panel GetProgressFBPanel()
        {
            return PnlFB_progress;
        }

        public Panel GetInfoFBPanel()
        {
            return PnlFB_info;
        }

        /// <summary>
        /// Each listed SIGNAL gets one fixed colour; for example, NAV_ERR gives Red and RESET gives
        /// LightGreen.
        /// </summary>
        public Color GetFBColor(SIGNAL signal)
        {
            Color FB_color = new Color();

            switch (signal)
            {
                case SIGNAL.SECURE:
                    FB_color = Color.Black;
                    break;
                case SIGNAL.UNSECURE:
                    FB_color = Color.White;
                    break;
                case SIGNAL.NAV_ERR:
                    FB_color = Color.Red;
                    break;
                case SIGNAL.NAV_CMP:
                    FB_color = Color.Green;
                    break;
                case SIGNAL.GEN_ERR:
                    FB_color = Color.Pink;
                    break;
                case SIGNAL.RESET:
                    FB_color = Color.LightGreen;
                    break;
                case SIGNAL.BUSY:
                    FB_color = Color.Orange;
                    break;
                case SIGNAL.INTERRUPTED:
                    FB_color = Color.Yellow;
                    break;
                case SIGNAL.POPUP_BLOCKED:
                    FB_color = Color.Blue;
                    break;
                // Any unlisted value yields the empty Color, whose IsEmpty is true, rather than
                // throwing.
                default:
                    FB_color = new Color();
                    break;
            }
            return FB_color;
        }

        private void InitializeFeedbackPanels()
        {
            this.PFBBase = new System.Windows.Forms.Panel();
            this.PnlFB_info = new System.Windows.Forms.Panel();
            this.PnlFB_progress = new System.Windows.Forms.Panel();

            // Where the 3D border is 2 pixels a side, the 20x22 outer size leaves 16x18 inside.
            // The 16-wide strips fill that width, and the two 8-high strips leave a 2-pixel gap
            // between them.
            this.PFBBase.BorderStyle = BorderStyle.Fixed3D;
            this.PFBBase.Controls.Add(this.PnlFB_info);
            this.PFBBase.Controls.Add(this.PnlFB_progress);
            this.PFBBase.Name = "PFBBase";
            this.PFBBase.Size = new Size(20, 22);

            // The starting colour matches what GetFBColor returns for RESET.
            PnlFB_progress.BackColor = Color.LightGreen;
            PnlFB_progress.BorderStyle = BorderStyle.Fixed3D;
            PnlFB_progress.Dock = System.Windows.Forms.DockStyle.Top;
            PnlFB_progress.Location = new System.Drawing.Point(0, 0);
            PnlFB_progress.Name = "PnlFB_progress";
            PnlFB_progress.Size = new System.Drawing.Size(16, 8);

            // The starting colour matches what GetFBColor returns for UNSECURE.
            PnlFB_info.BackColor = Color.White;
            PnlFB_info.BorderStyle = BorderStyle.Fixed3D;
            PnlFB_info.Dock = DockStyle.Bottom;
            PnlFB_info.Location = new Point(0, 8);
            PnlFB_info.Name = "PnlFB_info";
            PnlFB_info.Size = new Size(16, 8);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            // Panels and the tooltip are released only on the explicit Dispose path; with false
            // nothing is touched.
            if (bDisposing)
            {
                DisposePanels();
                tooltip.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
