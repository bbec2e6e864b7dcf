/*
 * Hands out display packs for nodes. It either builds new packs chosen by view type, or hands out
 * ready-made browser packs from an IE pool and a Gecko pool of ten each that refill when emptied.
 * The constructor fills both pools, and GetInitializedDevice picks a pool by the node's URL
 * scheme. AudioPack and VideoPack only report a fixed device type. Disposing the store disposes
 * the packs still pooled, not those already handed out.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace NotJustBrowsing {
    public class AudioPack : DevicePack, IDisposable {
        #region variables

        private DEVICE_TYPE mytype;

        #endregion variables

        #region functional

        #region init_sec

        /// <summary>
        /// The node is not read; every AudioPack reports AUD_WMP.
        /// </summary>
        public AudioPack(NodeData nd) {
            mytype = DEVICE_TYPE.AUD_WMP;
        }

        #endregion init_sec

        #region serve_sec

        public override DEVICE_TYPE GetDeviceType() {
            return mytype;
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

        #endregion functional

    }

    public class VideoPack : DevicePack, IDisposable {
        #region variables

        private DEVICE_TYPE mytype;

        #endregion variables

        #region functional

        #region init_sec

        /// <summary>
        /// Likewise the node is not read; every VideoPack reports VID_WMP.
        /// </summary>
        public VideoPack(NodeData nd) {
            mytype = DEVICE_TYPE.VID_WMP;
        }

        #endregion init_sec

        #region serve_sec

        public override DEVICE_TYPE GetDeviceType() {
            return mytype;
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

        #endregion functional

    }

    public class DeviceStore : IDisposable {
        /// <summary>
        /// Holds the result of the latest GetDevice call, null included.
        /// </summary>
        DevicePack device_pack;
        BrowserPack browser_pack;
        /// <summary>
        /// Pools of pre-built browser packs, taken from the front.
        /// </summary>
        private ArrayList zIEBrowserPackList;
        private ArrayList zGeckoBrowserPackList;
        private ArrayList zWMPPackList;
        MovementHandler movementHandler;
        HistoryKeeper historyKeeper;
        Configurations preferences;
        ImageList il4Browsing;

        #region functional

        #region init_sec

        /// <summary>
        /// il4Browsing is assigned before the pools are filled because every pooled pack is built
        /// with it. The store starts with twenty packs, ten per engine.
        /// </summary>
        public DeviceStore(MovementHandler mv_hndlr, HistoryKeeper hstry_kipr, Configurations prefs, ImageList il4browsing) {
            movementHandler = mv_hndlr;
            historyKeeper = hstry_kipr;
            preferences = prefs;
            il4Browsing = il4browsing;
            zIEBrowserPackList = new ArrayList();
            zGeckoBrowserPackList = new ArrayList();
            zWMPPackList = new ArrayList();
            CreateInitializedIEBrowserPacks();
            CreateInitializedGeckoBrowserPacks();
        }
        #endregion init_sec

        #region serve_sec

        /// <summary>
        /// A null node gets a BrowserPack built with both flags true, and tree view types get a
        /// BrowserPack for the node. SP_SWF_AUDIO and I_FLASH_AUDIO get an AudioPack, and the two
        /// matching VIDEO types get a VideoPack. Any other view type returns null.
        /// </summary>
        public DevicePack GetDevice(NodeData nd) {
            device_pack = null;
            if(nd == null) {
                device_pack = new BrowserPack(nd, true, true, il4Browsing);
            }
            else if((nd.GetViewType() == VIEWTYPE.T_TREE) || (nd.GetViewType() == VIEWTYPE.R_TREE) || (nd.GetViewType() == VIEWTYPE.N_TREE)) {
                device_pack = new BrowserPack(nd, il4Browsing);
            }
            else if((nd.GetViewType() == VIEWTYPE.SP_SWF_AUDIO) || (nd.GetViewType() == VIEWTYPE.I_FLASH_AUDIO)) {
                device_pack = new AudioPack(nd);
            }
            else if((nd.GetViewType() == VIEWTYPE.SP_SWF_VIDEO) || (nd.GetViewType() == VIEWTYPE.I_FLASH_VIDEO)) {
                device_pack = new VideoPack(nd);
            }
            return device_pack;
        }

        public DevicePack GetInitializedDevice(NodeData nd) {
            DevicePack d_p = null;
            if(nd == null) {
                d_p = GetInitializedGeckoBrowserPack();
            }
            else if((nd.GetViewType() == VIEWTYPE.T_TREE) || (nd.GetViewType() == VIEWTYPE.R_TREE) || (nd.GetViewType() == VIEWTYPE.N_TREE)) {
                Uri uri = null;

                try {
                    uri = new Uri(nd.GetLocationUrl());
                }
                catch(Exception) {
                    uri = null;
                }
                if(uri == null) {
                    d_p = GetInitializedGeckoBrowserPack();
                }
                else if(uri.Scheme.Equals("file") || uri.Scheme.Equals("https")) {
                    d_p = GetInitializedIEBrowserPack();
                }
                else {
                    d_p = GetInitializedGeckoBrowserPack();
                }
            }
            return d_p;
        }

        /// <summary>
        /// Adds ten packs to each pool on top of any already there.
        /// </summary>
        private void CreateInitializedDevices() {
            CreateInitializedIEBrowserPacks();
            CreateInitializedGeckoBrowserPacks();
        }

        private void CreateInitializedIEBrowserPacks() {
            uint atleast_x = 10;
            // The do-while adds exactly ten packs per call.
            do {
                DevicePack d_p = new BrowserPack(BROWSER.INTERNET_EXPLORER, il4Browsing);
                zIEBrowserPackList.Add(d_p);
                atleast_x = atleast_x - 1;
            } while (atleast_x > 0);
        }

        /// <summary>
        /// Takes the oldest pack. When that empties the pool, ten new packs are built at once
        /// inside this call. Returns null only if the pool was already empty.
        /// </summary>
        private DevicePack GetInitializedIEBrowserPack() {
            DevicePack pck = null;
            if(zIEBrowserPackList.Count > 0) {
                pck = (DevicePack)zIEBrowserPackList[0];
                zIEBrowserPackList.RemoveAt(0);
                if(zIEBrowserPackList.Count == 0) {
                    CreateInitializedIEBrowserPacks();
                }
            }
            return pck;
        }

        private void CreateInitializedGeckoBrowserPacks() {
            uint atleast_x = 10;
            do {
                DevicePack d_p = new BrowserPack(BROWSER.FIREFOX, il4Browsing);
                zGeckoBrowserPackList.Add(d_p);
                atleast_x = atleast_x - 1;
            } while (atleast_x > 0);
        }

        /// <summary>
        /// Follows the same take-and-refill rule as the IE pool.
        /// </summary>
        private DevicePack GetInitializedGeckoBrowserPack() {
            DevicePack pck = null;
            if(zGeckoBrowserPackList.Count > 0) {
                pck = (DevicePack)zGeckoBrowserPackList[0];
                zGeckoBrowserPackList.RemoveAt(0);
                if(zGeckoBrowserPackList.Count == 0) {
                    CreateInitializedGeckoBrowserPacks();
                }
            }
            return pck;
        }

        #endregion serve_sec

        #region mem_free

        #region IDisposable Members

        /// <summary>
        /// The packs still waiting in the pools are released with the store.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources) {
            if(disposeManagedResources) {
                foreach(IDisposable d_p in zIEBrowserPackList) {
                    d_p.Dispose();
                }
                foreach(IDisposable d_p in zGeckoBrowserPackList) {
                    d_p.Dispose();
                }
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion mem_free

        #endregion functional

    }
}
