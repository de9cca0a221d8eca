/*
 * Shows one network connection as a tree node and rebuilds its label, icon and tooltip from the
 * INetwork it wraps. The constructor stores the network and the developer flag, then calls
 * Refresh. Refresh picks the icon and the status line, calls the virtual AppendInfo to add the
 * lines for each connection type, and only then copies mDisplayName into Text. Subclasses change
 * the tooltip and display name by overriding AppendInfo and the status-string properties; they
 * never replace Refresh itself.
 */
using System;
using System.Windows.Forms;
using Omron.Alranor.Modules.SystemLibrary;

namespace SystemLibMonitor
{
    /// <summary>
    /// Subclasses are normally built by Utility.CreateNetworkTreeNode, which chooses one from the
    /// network's type string.
    /// </summary>
    public class NetworkTreeNode : TreeNode
    {
        #region member

        /// <summary>
        /// ネットワーク情報
        /// </summary>
        private INetwork mNetwork;

        /// <summary>
        /// 開発者モードか
        /// </summary>
        private bool mIsDevelopper;

        /// <summary>
        /// 表示名
        /// </summary>
        protected string mDisplayName;

        #endregion member

        /// <summary>
        /// Refresh runs inside this base constructor, so an overriding AppendInfo runs before the
        /// subclass constructor body. It may rely only on mNetwork and mIsDevelopper.
        /// </summary>
        public NetworkTreeNode(INetwork network, bool isDevelopper)
        {
            mNetwork = network;
            mIsDevelopper = isDevelopper;

            // Uses Refresh(false), so the network is not asked to re-read its state during
            // construction.
            Refresh();
        }
        #region method


        /// <summary>
        /// リストボックスの情報をネットワーク情報を元に更新する
        /// </summary>
        public void Refresh()
        {
            // Rebuilds the label from the network's current values without calling
            // mNetwork.Refresh.
            Refresh(false);
        }

        /// <summary>
        /// 開発者モードか
        /// </summary>
        public bool DevelopperMode
        {
            get
            {
                return mIsDevelopper;
            }
        }

        /// <summary>
        /// With forced set to true, mNetwork.Refresh runs first, so the label reflects whatever
        /// that call loads.
        /// </summary>
        public void Refresh(bool forced)
        {
            if (forced)
            {
                mNetwork.Refresh();
            }

            // mDisplayName is reset before AppendInfo, so an override can replace it (for example
            // with the active-name format) and Text below picks up the change.
            mDisplayName = mNetwork.Name;

            // Each case assigns ToolTipText with = rather than +=, which clears the previous
            // tooltip. Without this, repeated refreshes would pile up lines.
            switch (Network.Status)
            {
                // Only Connected and Disconnected get their own icon; every other status shares
                // "Warning". The keys must exist in the TreeView's ImageList.
                case NetworkStatus.Connected:
                    ImageKey = "Connected";
                    SelectedImageKey = "Connected";
                    ToolTipText = Utility.ToItemString(Properties.Resources.ItemStatus, this.ConnectedStatusString);
                    break;
                case NetworkStatus.Disconnected:
                    ImageKey = "Disconnected";
                    SelectedImageKey = "Disconnected";
                    ToolTipText = Utility.ToItemString(Properties.Resources.ItemStatus, this.UnpluggedStatusString);
                    break;
                case NetworkStatus.Connecting:
                    ImageKey = "Warning";
                    SelectedImageKey = "Warning";
                    ToolTipText = Utility.ToItemString(Properties.Resources.ItemStatus, this.ConnectingStatusString);
                    break;
                case NetworkStatus.Suspend:
                    ImageKey = "Warning";
                    SelectedImageKey = "Warning";
                    ToolTipText = Utility.ToItemString(Properties.Resources.ItemStatus, this.SuspendedStatusString);
                    break;
                case NetworkStatus.Disabled:
                    ImageKey = "Warning";
                    SelectedImageKey = "Warning";
                    ToolTipText = Utility.ToItemString(Properties.Resources.ItemStatus, this.DisabledStatusString);
                    break;
                case NetworkStatus.Unknown:
                // Unknown and any value not listed here both show the Unknown text.
                default:
                    ImageKey = "Warning";
                    SelectedImageKey = "Warning";
                    ToolTipText = Utility.ToItemString(Properties.Resources.ItemStatus, this.UnknownStatusString);
                    break;
            }

            // AppendInfo adds lines after the status line, so the status always comes first in the
            // tooltip.
            this.AppendInfo();

            // Assigning Text here removes any child count that RefreshText added earlier.
            Text = mDisplayName;
        }

        /// <summary>
        /// By default, adds adapter description, interface address and subnet, each as a "label :
        /// value" line.
        /// </summary>
        public virtual void AppendInfo()
        {
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemAdapterName, mNetwork.Description);
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemIPAddress, mNetwork.InterfaceAddress);
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemSubnet, mNetwork.InterfaceSubnet);
        }

        /// <summary>
        /// Subclasses override these status strings to show other resource texts while still using
        /// the base switch.
        /// </summary>
        public virtual string ConnectedStatusString
        {
            get { return Properties.Resources.StatusConnected; }
        }
            
        public  virtual string UnpluggedStatusString 
        { 
            get { return Properties.Resources.StatusUnplugged; } 
        }
        
        public  virtual string ConnectingStatusString 
        { 
            get { return Properties.Resources.StatusConnecting; }
        }
        
        public  virtual string SuspendedStatusString
        {
            get { return Properties.Resources.StatusSuspend; }
        }
        
        public  virtual string UnknownStatusString
        { 
            get { return Properties.Resources.StatusUnknown; } 
        }
        
        public  virtual string DisabledStatusString
        {
            get { return Properties.Resources.StatusDisabled; }
        }
            

        /// <summary>
            /// ネットワークを有効化する
            /// </summary>
            public void Activate()
        {
            // If Activate throws, the message is shown and Refresh is skipped, so the node keeps
            // its old state.
            try
            {
                mNetwork.Activate();
                this.Refresh();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// ネットワークを無効化する
        /// </summary>
        public void Inactivate()
        {
            // Handles a failure the same way as Activate: the message box replaces the refresh.
            try
            {
                mNetwork.Inactivate();
                this.Refresh();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 表示名に子ノード数を付けて表示する
        /// </summary>
        public void RefreshText()
        {
            // For example, "LAN [3]" for a node with three children. The next Refresh drops the
            // count again.
            Text = String.Format("{0} [{1}]", mDisplayName, Nodes.Count);
        }

        #endregion method

        #region property
        /// <summary>
        /// ネットワーク情報を取得する。
        /// </summary>
        public INetwork Network
        {
            get
            {
                return mNetwork;
            }
        }
        #endregion property
    }

}
