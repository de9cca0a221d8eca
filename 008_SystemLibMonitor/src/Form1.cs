/*
 * Runs controller discovery from the run button and shows the results as a tree under a "My
 * Computer" root. createButton_Click picks one network browser per tree parent (one for most
 * types, one per USB-attached gateway for "Gateway.EIP") and passes each pair to Browse. Browse
 * lists the networks of the chosen type and searches each connected one for devices. It does this
 * either synchronously, filling the tree at once, or asynchronously, in which case NodeFound and
 * Finished marshal results back to the UI thread. mGuiLockCounter keeps the run button disabled
 * while the click handler or any asynchronous discovery is still running, and mAsyncResult lets
 * FormClosing abort pending requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Omron.Alranor.Modules.SystemLibrary;
using SystemLibMonitor.Properties;

namespace SystemLibMonitor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds the Tag of the selected connection radio button, such as "Usb.All", "Ethernet",
        /// "Gateway.EIP" or "Manual"; this string is the network type passed to the browser.
        /// </summary>
        private string mNetType;
        private string mNetTypeDisplayName;
        /// <summary>
        /// Read once from the "developper" app setting; when true it reveals the extra options,
        /// logs stack traces, and attaches the context menu to network nodes.
        /// </summary>
        private bool mDevelopperMode;
        private object mGuiLockObj = new object();        
        /// <summary>
        /// Number of outstanding lock requests; the run button is enabled only at zero. It is
        /// guarded by mGuiLockObj because asynchronous Finished callbacks decrement it.
        /// </summary>
        private int mGuiLockCounter;
        /// <summary>
        /// Snapshot of the query box and checkbox taken at each run, so Browse uses the values from
        /// click time.
        /// </summary>
        private string mQuery;
        private bool mUseQuery;

        /// <summary>
        /// Gets one entry per StartDiscovery call in the current run; the list is replaced on every
        /// run and aborted on closing.
        /// </summary>
        private List<IDiscoveryAsyncResult> mAsyncResult;
        /// <summary>
        /// Set when the form starts closing so that late NodeFound and Finished callbacks stop
        /// touching controls.
        /// </summary>
        private bool mAppClosing;

        /// <summary>
        /// Converts the seconds in the timeout box to milliseconds, so a box value of 2 becomes
        /// 2000.
        /// </summary>
        private int mTimeResolution = 1000;

        /// <summary>
        /// Default timeouts in seconds for non-gateway and gateway types; the "timeout" and
        /// "gwtimeout" app settings can override them, and they are applied at start and when the
        /// type selection changes.
        /// </summary>
        private int cTimeoutDefault = 2;
        private int cTimeoutGWDefault = 10;

        public Form1()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it reads and changes the designer's
            // controls.
            InitializeParameters();
        }

        private void InitializeParameters()
        {
            mDevelopperMode = Utility.GetAppSettingsBool("developper", false);
            if (mDevelopperMode)
            {
                typeSerialRadioButton.Visible = true;
                optionGroupBox.Visible = true;
                asyncCheckBox.Visible = true;
                isAllCheckBox.Visible = true;
                queryCheckBox.Visible = true;
                queryTextBox.Visible = true;
                customRadioButton.Visible = true;
                paramTextBox.Visible = true;
                typeSimulatorRadioButton.Visible = true;
            }

            // タイムアウト値初期化
            cTimeoutDefault = Utility.GetAppSettingsInt("timeout", cTimeoutDefault);
            cTimeoutGWDefault = Utility.GetAppSettingsInt("gwtimeout", cTimeoutGWDefault);
            // The USB type checked at start is not a gateway, so its box starts at "timeout".
            timeoutNumericUpDown.Value = cTimeoutDefault;

            // The USB button is checked in the designer before its CheckedChanged handler is
            // attached, so no event sets the initial type; it is copied here instead.
            mNetType = (string)typeUsbRadioButton.Tag;
            mNetTypeDisplayName = typeUsbRadioButton.Text;

            // Assigns the comparer that orders tree nodes and sorts once.
            networkTreeView.TreeViewNodeSorter = new IPAddressSorter();
            networkTreeView.Sort();
        }

        private void ClearDisplay()
        {
            networkTreeView.Nodes.Clear();
            logTextBox.Text = String.Empty;
            infoTextBox.Text = String.Empty;
        }

        /// <summary>
        /// Only the first caller disables the button; nested callers just count. Example: the click
        /// handler locks (1) and two asynchronous discoveries lock (3). The button returns only
        /// after the click handler and both Finished callbacks unlock.
        /// </summary>
        private void LockUserInterface()
        {
            lock (mGuiLockObj)
            {
                if (mGuiLockCounter == 0)
                {
                    okButton.Enabled = false;
                }
                mGuiLockCounter++;
            }
        }

        /// <summary>
        /// Each call must match one earlier LockUserInterface; the button is re-enabled only when
        /// the count reaches zero.
        /// </summary>
        private void UnlockUserInterface()
        {
            lock (mGuiLockObj)
            {
                mGuiLockCounter--;
                if (mGuiLockCounter == 0)
                {
                    okButton.Enabled = true;
                }
            }
        }

        private void createButton_Click(object sender, EventArgs e)
        {
            // The click handler holds its own lock count, which it releases either at the end or
            // on the early return when no gateway is found.
            ClearDisplay();
            LockUserInterface();

            // 非同期リクエストの管理リスト作成
            this.mAsyncResult = new List<IDiscoveryAsyncResult>();

            // 複数接続のNetworkBrowserをリストに保持


            // Gatewayのときのみ複数ありえるので、それ以外の場合は長さ1のリストを作る
            List<INetworkBrowser> browsers = new List<INetworkBrowser>();

            // Without an address this browser serves every non-gateway type; for "Gateway.EIP" it
            // is used only to list the "Usb." network groups.
            INetworkBrowser browser = new NetworkBrowser();


            // For example, 10 in the box gives a 10000 ms timeout for every discovery of this run.
            int timeout = (int)timeoutNumericUpDown.Value * mTimeResolution;
            mQuery = queryTextBox.Text;
            mUseQuery = queryCheckBox.Checked;
                        
            AppendLogMessage(DateTime.Now.ToLongTimeString() + " Start browsing... ");

            TreeNode computer = networkTreeView.Nodes.Add(String.Format("My Computer ({0})", Environment.MachineName));
            computer.SelectedImageKey = "MyComputer";
            computer.ImageKey = "MyComputer";
            // Lets the tree repaint before the blocking library calls below.
            Application.DoEvents();

            // ここのリストは今後も参照するが、nullにはならないはず
            List<TreeNode> parents = new List<TreeNode>();

            // 選択された接続方式
            string type = mNetType;


            // For the custom button, the free text in the parameter box becomes the network type
            // string.
            if (type == "Manual")
            {
                type = paramTextBox.Text;
            }

            // For gateways, every network type starting with "Usb." is one USB group. Each group
            // that has a network and a gateway device gets a tree node and a browser bound to that
            // gateway's address.
            if (mNetType == "Gateway.EIP")
            {
                // すべてのネットワーク種別から該当を拾って回す
                try
                {
                foreach (string usbtype in browser.GetNetworkTypes().Where(net => net.StartsWith("Usb.")).ToList())
                {
                    // 各グループの配下にある接続先を取得
                    INetworkCollection networks = browser.GetNetworks(usbtype);

                    // ここのみ一時的にノードを作成して、各グループのネットワーク一覧が取れた場合に本来のリストに追加する
                    TreeNode tempnode = new TreeNode(mNetTypeDisplayName);
                    tempnode.SelectedImageKey = "Type";
                    tempnode.ImageKey = "Type";

                    // ツリー表示しないノードを作成しつつ情報を付加したTreeNode作成 
                    INode usbNode = GetUsbNode(ref tempnode, usbtype);

                    // The label becomes the display name followed by " [model] name" of the
                    // gateway device.
                    if (networks.Count != 0 && usbNode!=null)
                    {
                        tempnode.Text = tempnode.Text + " [" + usbNode.Model + "] " + usbNode.Name;

                        computer.Nodes.Add(tempnode);

                        try
                        {
                            // The gateway device's address string is parsed as an IP address; a
                            // parse failure is logged and no browser is added for that group.
                            browsers.Add(new NetworkBrowser(System.Net.IPAddress.Parse(usbNode.Address)));
                            // The browse loop pairs browsers and parents by index, so each gateway
                            // node is appended in the same order as its browser.
                            parents.Add(tempnode);
                        }
                        catch(Exception ex)
                        {
                            DumpErrorMessage(ex);
                        }
                    }
                }
                }
                catch (Exception ex)
                {
                    DumpErrorMessage(ex);
                }

                // No usable gateway: shows a "not found" node, releases the click handler's lock
                // and returns before browsing.
                if ( browsers.Count == 0 )
                {
                    TreeNode type_node = computer.Nodes.Add(mNetTypeDisplayName);
                    type_node.SelectedImageKey = "Type";
                    type_node.ImageKey = "Type";

                    TreeNode none_node = type_node.Nodes.Add(Resources.NotFound);
                    none_node.SelectedImageKey = "None";
                    none_node.ImageKey = "None";

                    computer.ExpandAll();
                    UnlockUserInterface();

                    return;
                }
            }
            else
            {
                // Gateway以外の場合は、上で作成したBrowserを使用する
                browsers.Add(browser);

                TreeNode type_node = computer.Nodes.Add(mNetTypeDisplayName);
                type_node.SelectedImageKey = "Type";
                type_node.ImageKey = "Type";
                parents.Add(type_node);
            }

            computer.Expand();
            Application.DoEvents();

            // browse
            for ( int ii = 0 ; ii < browsers.Count ; ii++ )
            {
                // Browse logs its own exceptions, so a failure on one gateway does not stop the
                // rest. In asynchronous mode it returns once discoveries are started, so the
                // unlock below releases only the click handler's count.
                Browse(browsers.ElementAt(ii), type, timeout, parents.ElementAt(ii), isAllCheckBox.Checked);
            }
            UnlockUserInterface();
        }


        /// <summary>
        /// USBノードを作成する(Treeで表示しないルートノード)
        /// GWリストとの兼ね合い上、ルートノードを先に作成してから追加する
        /// group="Usb.GWList_0"
        /// </summary>
        private INode GetUsbNode(ref TreeNode root, string group)
        {
            // Returns the first device found on the group's single USB network and writes the USB
            // and gateway details into root's tooltip. It returns null for zero networks, for more
            // than one network, when no device is found, or on any exception, which is logged.
            try
            {
                INetworkBrowser browser = new NetworkBrowser();
                INetworkCollection networks;

                AppendLogMessage("Discover USB connections - Start");

                // Uses its own browser rather than the caller's.
                networks = browser.GetNetworks(group);
                AppendLogMessage("Discover USB connections - End");

                if (networks.Count == 0)
                {
                    AppendLogMessage(group.Replace("Usb.", String.Empty) + ": USB connection not found.");
                }
                else if (networks.Count == 1)
                {
                    // Gateway型番の場合は接続先が１つしかない
                    INetwork network = networks.Item(0);

                    AppendLogMessage("USB - " + Utility.NetworkToString(network));

                    // 接続先_0
                    TreeNode gw_node = new UsbNetworkTreeNode(network, this.mDevelopperMode);
                    
                    // 階層表示しない情報付加
                    root.ToolTipText = "== USB ==" + Environment.NewLine;
                    root.ToolTipText += gw_node.ToolTipText + Environment.NewLine;

                    // 対象Gateway内のDetectedIOデバイス（Gateway＋PLC)
                    INodeCollection plcs = network.DiscoverNodes();

                    // 接続先_1
                    // EIPでgatewayを１つのみ指定した場合は、gatewayのDetectIO結果が１になる
                    INode usbnode = null;

                    // Only the first discovered device is used; the loop breaks right after it.
                    foreach (INode plc in plcs)
                    {
                        // For group "Usb.GWList_0" the heading reads "== Gateway GWList_0 ==".
                        root.ToolTipText += "== Gateway " + group.Replace("Usb.", String.Empty) +" ==" + Environment.NewLine;
                        root.ToolTipText += (new UsbDeviceTreeNode(plc, this.mDevelopperMode)).ToolTipText;

                        usbnode = plc;
                        break;
                    }
                    return usbnode;
                }
                else
                {
                    // Two or more networks in one group count as a duplicate, and null is
                    // returned.
                    AppendLogMessage("Detected USB connection duplicate.");
                }
            }
            catch (Exception ex)
            {
                DumpErrorMessage(ex);
            }
            return null;
        }

        private void Browse(INetworkBrowser browser, string type, int timeout, TreeNode parent, bool isAll)
        {

            // Any exception in this method is logged and stops processing of the remaining
            // networks under this parent.
            try
            {
                // A gateway parent whose tooltip, written by GetUsbNode, mentions "HMI" gets a
                // not-supported node and is not browsed.
                if ( type == "Gateway.EIP" && IsHMIGateway(parent))
                {
                    return;
                }
                AppendLogMessage("Discover networks");

                foreach (var network in browser.GetNetworks(type , isAll ) )
                {
                    NetworkTreeNode subNode = Utility.CreateNetworkTreeNode(network, type, this.mDevelopperMode);
                    // Right-clicking selects the node (see networkTreeView_NodeMouseClick), so the
                    // menu handlers find this network node in SelectedNode.
                    if (mDevelopperMode)
                    {
                        subNode.ContextMenuStrip = contextMenuStrip;
                    }
                    parent.Nodes.Add(subNode);
                    AppendLogMessage("Network - " + Utility.NetworkToString(network));
                }

                parent.Expand();
                Application.DoEvents();

                AppendLogMessage(String.Format("Found {0} network(s)", parent.Nodes.Count));
                // With no networks, a placeholder is added and the method returns before the loop
                // below, which casts every child to NetworkTreeNode.
                if (parent.Nodes.Count == 0)
                {
                    // 見つからなかった
                    TreeNode childNode = parent.Nodes.Add(Resources.NotFound);
                    childNode.SelectedImageKey = "None";
                    childNode.ImageKey = "None";

                    parent.Expand();
                    return;
                }

                foreach (NetworkTreeNode subNode in parent.Nodes)
                {
                    INetwork network = subNode.Network;

                    // Networks that are not connected stay listed but are not searched.
                    if (network.Status == NetworkStatus.Connected)
                    {                       
                        AppendLogMessage("Start discovery - " + subNode.Text);
                        // NodeFound, the synchronous branch and the Discover menu read the Tag
                        // back as the network type when they build device nodes.
                        subNode.Tag = type;

                        // In asynchronous mode, devices arrive through NodeFound and completion
                        // through Finished, both for this network.
                        if (asyncCheckBox.Checked)
                        {
                            // 非同期デバイス探索
                            network.NodeFound += new NodeEventHandler(NodeFound);
                            network.DiscoveryFinished += new DiscoveryEventHandler(Finished);

                            subNode.RefreshText();
                            try
                            {
                                // Each started discovery takes one lock, which Finished releases.
                                // If StartDiscovery throws, the lock is released here and the
                                // exception goes to the outer catch.
                                LockUserInterface();
                                IDiscoveryAsyncResult result = null;

                                if ( mUseQuery)
                                {
                                    // subNode is the async state that NodeFound and Finished
                                    // receive back as args.AsyncState.
                                    result = network.StartDiscovery(subNode, timeout, mQuery);
                                }
                                else
                                {
                                    result = network.StartDiscovery(subNode, timeout);
                                }
                                // Kept so that FormClosing can abort it.
                                mAsyncResult.Add(result);
                                System.Threading.Thread.Sleep(100);
                            }
                            catch (Exception ex)
                            {
                                UnlockUserInterface();
                                throw ex;
                            }
                        }
                        else
                        {
                            // 同期デバイス探索
                            networkTreeView.BeginUpdate();
                            try
                            {
                            // In synchronous mode, DiscoverNodes blocks the UI thread for up to
                            // the timeout. Devices are then added in one AddRange between
                            // BeginUpdate and EndUpdate, so the tree redraws once.
                            List<DeviceTreeNode> children = new List<DeviceTreeNode>();
                            INodeCollection nodes = null;

                            if (mUseQuery)
                            {
                                nodes = network.DiscoverNodes(timeout, mQuery);
                            }
                            else
                            {
                                nodes = network.DiscoverNodes(timeout);
                            }

                            foreach (var node in nodes)
                            {
                                // 要素追加
                                children.Add(
                                    Utility.CreateDeviceTreeNode(node, (String)subNode.Tag, this.mDevelopperMode));

                                AppendLogMessage("Found a node - " + Utility.NodeToString(node));
                            }
                            subNode.Nodes.AddRange(children.ToArray());
                            }
                            finally
                            {
                                networkTreeView.EndUpdate();
                            }
                            AppendLogMessage("Finished discovery - " + subNode.Text);
                            subNode.RefreshText();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DumpErrorMessage(ex);
            }
        }

        /// <summary>
        /// Developer mode appends a new line and the stack trace; otherwise the exception type name
        /// is appended right after the message.
        /// </summary>
        private void DumpErrorMessage(Exception ex)
        {
            string errorMessage = ex.Message;
            if (this.mDevelopperMode)
            {
                errorMessage = errorMessage + Environment.NewLine + ex.StackTrace;
            }
            else
            {
                errorMessage = errorMessage + ex.GetType();
            }
            AppendLogMessage(errorMessage);
        }

        /// <summary>
        /// Each message ends with CRLF. The lock serialises appends, and any exception is swallowed
        /// so that logging never interrupts discovery.
        /// </summary>
        private void AppendLogMessage(String message)
        {
            try
            {   // ログメッセージ追加
                lock (logTextBox)
                {
                    logTextBox.AppendText(String.Format("{0}\r\n", message));
                }
            }
            catch { }
        }

        /// <summary>
        /// Raised for each device found by an asynchronous discovery, possibly on a worker thread.
        /// Tree work is run on the UI thread, and exceptions inside it are swallowed.
        /// </summary>
        private void NodeFound(object sender, INodeEventArgs args)
        {
            if (mAppClosing)
            {
                return;
            }

            // This is the NetworkTreeNode passed to StartDiscovery in Browse.
            NetworkTreeNode subNode = (NetworkTreeNode)args.AsyncState;
            INode plc = args.Node;

            MethodInvoker action = delegate
            {
                try
                {   // スレッドセーフなGUIへの書き込み、ウインドウ有効判定はここの内部だけで良い
                    subNode.Nodes.Add(Utility.CreateDeviceTreeNode(plc, (String)subNode.Tag, this.mDevelopperMode));

                    if (!subNode.IsExpanded)
                    {
                        // 展開
                        subNode.Expand();
                    }

                    subNode.RefreshText();

                    // 画面更新
                    Application.DoEvents();

                    // ログメッセージ追加
                    AppendLogMessage("Found a node - " + Utility.NodeToString(plc));
                }
                catch { }
            };

            // Invoke blocks the caller until the action has run on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Releases the lock that Browse took for this discovery; the run button returns once the
        /// click handler and every discovery have unlocked.
        /// </summary>
        private void Finished(object sender, IDiscoveryEventArgs args)
        {
            if (mAppClosing)
            {
                return;
            }

            // 非同期型だったときここにくる
            TreeNode subNode = (TreeNode)args.AsyncState;

            MethodInvoker action = delegate
            {
                try
                {
                    AppendLogMessage("Finished discovery - " + subNode.Text);
                    UnlockUserInterface();
                }
                catch { }
            };

            if (this.InvokeRequired)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void activeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // If the selection is not a network node, the cast throws and the error is shown
                // in a message box.
                NetworkTreeNode node = (NetworkTreeNode)this.networkTreeView.SelectedNode;
                node.Activate();
                node.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.GetType());
            }
        }

        private void inactiveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                NetworkTreeNode node = (NetworkTreeNode)this.networkTreeView.SelectedNode;
                node.Inactivate();
                node.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.GetType());
            }
        }

        private void discoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Repeats device discovery synchronously on the selected network, with the current
            // timeout box value, after removing its existing children.
            NetworkTreeNode node = (NetworkTreeNode)networkTreeView.SelectedNode;
            node.Nodes.Clear();
            try
            {
                foreach (var plc in node.Network.DiscoverNodes((int)timeoutNumericUpDown.Value * mTimeResolution))
                {
                    node.Nodes.Add(Utility.CreateDeviceTreeNode(plc, (String)node.Tag, this.mDevelopperMode));
                    // Expanding and calling DoEvents for each device shows every device as soon as
                    // it is added.
                    node.Expand();

                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.GetType());
            }
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors, including a selection that is not a network node, are shown in a message
                // box.
                NetworkTreeNode node = (NetworkTreeNode)networkTreeView.SelectedNode;
                node.Refresh(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.GetType());
            }
        }

        private void netTypeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Shared by all type buttons and raised both for the button being unchecked and for
            // the one being checked. Only the checked one changes mNetType, while the picture and
            // timeout are recomputed from mNetType every time.
            RadioButton button = (RadioButton)sender;
            if (button.Checked)
            {
                mNetType = (string)button.Tag;
                mNetTypeDisplayName = button.Text;
            }
            this.systemPictureBox.Image = Utility.GetImage(mNetType);

            // GWタイムアウト対応
            switch (mNetType)
            {
                // Gateways get cTimeoutGWDefault (10 s unless overridden), and all other types get
                // cTimeoutDefault (2 s). Setting Value outside the box's 1 to 3600 range throws
                // ArgumentOutOfRangeException.
                case "Gateway.EIP":
                    this.timeoutNumericUpDown.Value = cTimeoutGWDefault;
                    break;
                default:
                    this.timeoutNumericUpDown.Value = cTimeoutDefault;
                    break;
            }
        }

        private void networkTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Makes a right-click select the node too, so the context menu acts on the node under
            // the mouse.
            networkTreeView.SelectedNode = e.Node;
        }

        private void networkTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The info pane shows the node's tooltip, which for gateway nodes holds the USB and
            // gateway details from GetUsbNode.
            this.infoTextBox.Text = e.Node.ToolTipText;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Set before aborting so that callbacks raised during the abort return early;
                // errors are ignored and closing goes on.
                this.mAppClosing = true;
                if (mAsyncResult != null)
                {
                    foreach (IDiscoveryAsyncResult result in mAsyncResult)
                    {
                        result.Abort();
                    }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// GWがHMI対応か判定
        /// </summary>
        private bool IsHMIGateway(TreeNode parent)
        {
            // Besides returning the result, it adds a not-supported child and expands the parent
            // whenever the tooltip contains "HMI", so each call adds another child.
            bool result = false;

            if (parent.ToolTipText.Contains("HMI"))
            {
                TreeNode nosupport = parent.Nodes.Add(Resources.NotSupported);
                nosupport.SelectedImageKey = "None";
                nosupport.ImageKey = "None";
                parent.ExpandAll();
                result = true;
            }
            return result;
        }


    }
}
