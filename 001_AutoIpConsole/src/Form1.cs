/*
 * Lets the user choose which network adapter the address-assignment service should make active, or
 * switch the feature off, and then applies that choice. The constructor reads command-line
 * switches and configuration, loads the saved AutoIpSetting and fills the adapter list, preferring
 * an adapter the service already marks active. Selecting an adapter fills the read-only text box
 * with its description, IPv4 addresses, cable state and service state, and opening the list
 * rebuilds it while keeping the chosen adapter by Id. OK stops the service, clears the saved
 * interfaces, saves the enabled flag and the nominated adapter, restarts the service and exits the
 * application.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Configuration;
using System.Collections.Specialized;
using Omron.Alranor.Modules.AutoIP;

namespace AutoIpConsole
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Adapter shown in the details box, set only by nicComboBox_SelectedIndexChanged and read
        /// by okButton_Click to nominate it; null when the selection is empty.
        /// </summary>
        NetworkInterface targetNIC; 
        /// <summary>
        /// Loaded once at startup and written back on OK with the inverse of the checkbox.
        /// </summary>
        private AutoIpSetting mSetting;
        /// <summary>
        /// Path appended to the Program Files folder when the link is clicked; null or empty makes
        /// the click do nothing.
        /// </summary>
        private string mLink;
        /// <summary>
        /// Name fragment used only to preselect an adapter at start; stays null when the
        /// configuration section is absent.
        /// </summary>
        private string mDefaultNetworkName;

        #region Initialize

        public Form1()
        {
            // Must run first, because InitializeParameters sets properties on the controls created
            // here.
            InitializeComponent();

            // Runs before the list is filled, because the initial pick in RefreshNicComboBox reads
            // mDefaultNetworkName.
            InitializeParameters();

            RefreshNicComboBox(true);
        }

        /// <summary>
        /// Treat initial arguments
        /// </summary>
        private void InitializeParameters()
        {
            // Treat arguments
            string[] args = Environment.GetCommandLineArgs();
            // Each argument, including the executable path, is compared exactly and
            // case-sensitively; unknown arguments are ignored.
            foreach (string arg in args)
            {
                switch (arg)
                {
                    // Hides the checkbox but keeps its Checked value, so OK still saves the value
                    // loaded from the setting.
                    case "/noenabler":
                        // Hide enabled checkbox
                        enabledCheckBox.Visible = false;
                        whyDisabledLabel.Visible = false;
                        break;
                    case "/nolink":
                        // Hide link
                        launchBrowserLinkLabel.Visible = false;
                        break;
                }
            }

            // Get Link from config
            try
            {
                // A missing key yields null, which the link handler treats like empty.
                mLink = ConfigurationManager.AppSettings["link"];
            }
            catch
            {
                mLink = string.Empty;
            }

            try
            {
                // Get default network connection name
                NameValueCollection tmp = ConfigurationManager.GetSection("defaultNetworkName") as NameValueCollection;
                if (tmp != null)
                {
                    // The section is keyed by two-letter language code, for example "en"; a
                    // language with no entry falls back to the default name below.
                    mDefaultNetworkName = tmp[Application.CurrentCulture.TwoLetterISOLanguageName];
                    if (mDefaultNetworkName == null)
                    {
                        mDefaultNetworkName = "Local Area Connection"; // Default value.
                    }
                }
            }
            catch
            {
                //ignore to err
            }

            try
            {
                // Get directethernet setting.
                mSetting = new AutoIpSetting();
                mSetting.Load();
                // Checked means the feature is off, so the box shows the inverse of AutoIPEnabled;
                // setting it raises CheckedChanged, which greys out the adapter controls.
                enabledCheckBox.Checked = !mSetting.AutoIPEnabled;
            }
            catch
            {
                // On a load failure the default values are used and the checkbox keeps its
                // designer state.
                mSetting.LoadDefault();
            }
        }
        #endregion

        #region Refresh NIC ComboBox

        private void RefreshNicComboBox(bool init)
        {
            string selectedId = null;
            // The selection is remembered by Id, because the rebuilt list holds new
            // NetworkAdapterInfo objects.
            NetworkAdapterInfo selected = (NetworkAdapterInfo)nicComboBox.SelectedItem;
            if (selected != null) selectedId = selected.NetworkInterface.Id;

            // Update NIC list
            nicComboBox.Items.Clear();
            try
            {
                // Only adapters accepted by AutoIpUtil.ValidateAdapter are listed; an exception
                // mid-enumeration keeps the items already added.
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (AutoIpUtil.ValidateAdapter(nic))
                    {
                        NetworkAdapterInfo ni = new NetworkAdapterInfo(nic);
                        nicComboBox.Items.Add(ni);
                    }
                }
            }
            catch
            {
                // Just resigns since this method was static once.
            }

            // The selection stays empty, and the Items.Count check in okButton_Click stops any
            // earlier targetNIC from being nominated.
            if (nicComboBox.Items.Count == 0)
            {
                adapterTextBox.Text = AutoIpConsole.Properties.Resources.WarningNoNetworkAdapter;
                return;
            }

            // Fallback choice; this raises SelectedIndexChanged and fills the details box even if
            // a later loop picks another item.
            nicComboBox.SelectedIndex = 0;

            // An active adapter wins and ends the search; otherwise the last adapter whose name
            // contains the default name is kept, since that branch does not break. With A named
            // "Local Area Connection 2" then an active B, A is picked first and B replaces it.
            if (init)
            {
                // Pick up proper NIC when initializing
                foreach (NetworkAdapterInfo item in nicComboBox.Items)
                {
                    if (item.AutoIpInfo != null && item.AutoIpInfo.Active)
                    {
                        // Active NIC
                        nicComboBox.SelectedItem = item;
                        break;
                    }
                    else if (mDefaultNetworkName != null && item.NetworkInterface.Name.Contains(mDefaultNetworkName))
                    {
                        // Default Connection
                        nicComboBox.SelectedItem = item;
                    }
                }
            }
            else
            {
                // Choose a proper device if postsion of NetworkAdapterInfo is changed.
                foreach (NetworkAdapterInfo item in nicComboBox.Items)
                {
                    // If the earlier adapter is gone, the first item stays selected.
                    if (item.NetworkInterface.Id == selectedId)
                    {
                        nicComboBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private bool IsLinkLocal(IPAddress address)
        {
            byte[] addrs = address.GetAddressBytes();
            return (addrs[0] == 169 && addrs[1] == 254) ? true : false;
        }

        #endregion

        #region UI Utilities

        private string ToItemString(string item, string value)
        {
            return string.Format("{0}\t: {1}\r\n", item, value);
        }

        private string GetLinkStatusString(NetworkInterface nic)
        {
            // Only Up counts as cabled; every other OperationalStatus is reported as disconnected.
            if (nic.OperationalStatus == OperationalStatus.Up)
            {
                // Cabled
                return ToItemString(AutoIpConsole.Properties.Resources.ItemCable, AutoIpConsole.Properties.Resources.StatusCableConnected);
            }
            else
            {
                // Not cabled
                return ToItemString(AutoIpConsole.Properties.Resources.ItemCable, AutoIpConsole.Properties.Resources.StatusCableDisconnected);
            }
        }

        private string GetIPAddressString(NetworkInterface nic)
        {
            // Get IP addresses
            // Show all IP addresses
            string ipstr = string.Empty;
            IPInterfaceProperties adapterProperties = nic.GetIPProperties();
            foreach (UnicastIPAddressInformation uniInfo in adapterProperties.UnicastAddresses)
            {
                if (uniInfo.Address.AddressFamily == AddressFamily.InterNetwork
                    && IsLinkLocal(uniInfo.Address) == false)
                {
                    // IPv4
                    ipstr += uniInfo.Address.ToString() + " ";
                }
            }
            if (ipstr.Equals(string.Empty))
            {
                // Shown when the adapter has no routable IPv4 address.
                ipstr = "0.0.0.0";
            }
            return ToItemString(AutoIpConsole.Properties.Resources.ItemIPAddress, ipstr);
        }
        #endregion

        #region Event Handler
        private string GetStatusString(AutoIpInfo info)
        {
            string StatusString = string.Empty;

            // A null info or a state not listed below yields an empty string, so no status line is
            // added.
            if (info != null)
            {
                switch (info.State)
                {
                    case AutoIPState.Idle:
                        StatusString = ToItemString(AutoIpConsole.Properties.Resources.ItemStatus, AutoIpConsole.Properties.Resources.StatusDisabled);
                        break;
                    case AutoIPState.Discovering:
                        StatusString = ToItemString(AutoIpConsole.Properties.Resources.ItemStatus, AutoIpConsole.Properties.Resources.StatusConnecting);
                        break;
                    case AutoIPState.Connect:
                    // A recovered connection is shown the same as a normal one.
                    case AutoIPState.RecoveredConnect:
                        StatusString = ToItemString(AutoIpConsole.Properties.Resources.ItemStatus, AutoIpConsole.Properties.Resources.StatusConnected);
                        break;
                    case AutoIPState.Lost:
                        StatusString = ToItemString(AutoIpConsole.Properties.Resources.ItemStatus, AutoIpConsole.Properties.Resources.StatusUnplugged);
                        break;
                    case AutoIPState.Suspend:
                        StatusString = ToItemString(AutoIpConsole.Properties.Resources.ItemStatus, AutoIpConsole.Properties.Resources.StatusSuspended);
                        break;
                }
            }

            return StatusString;
        }

        private void nicComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guards against events raised while the list is empty, such as during Clear in
            // RefreshNicComboBox.
            if (nicComboBox.Items.Count == 0) return;

            adapterTextBox.Text = string.Empty;

            NetworkAdapterInfo selected = (NetworkAdapterInfo)nicComboBox.SelectedItem;
            // Failure safe.
            if (selected == null)
            {
                targetNIC = null;
                return;
            }

            targetNIC = selected.NetworkInterface;

            adapterTextBox.Text += ToItemString(AutoIpConsole.Properties.Resources.ItemAdapterName, targetNIC.Description);
            adapterTextBox.Text += GetIPAddressString(targetNIC);
            adapterTextBox.Text += GetLinkStatusString(targetNIC);
            // The state was captured when the item was built, so it is refreshed only when the
            // list is rebuilt.
            adapterTextBox.Text += GetStatusString(selected.AutoIpInfo); // Use interface restored on registry.
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            /* Without the id correspond to another NIC,
             * a new NIC will be actived when ip is regained
             * even though the user select "None".
             */

            ServiceController SvcCtrl = null;
            try
            {
                // If no such service exists, reading Status throws and control moves to the catch
                // block.
                SvcCtrl = new ServiceController("OMRON Ethernet Direct Connection Manager");
                // Waits until it reaches the requested status
                if (SvcCtrl.Status == ServiceControllerStatus.StartPending)
                {
                    // Pending transitions get up to one minute to finish, so the Stop and Start
                    // below do not hit a pending state; a timeout throws into the catch block.
                    SvcCtrl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 0));
                }
                else if (SvcCtrl.Status == ServiceControllerStatus.StopPending)
                {
                    SvcCtrl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                }
                // Lasts no matter what.
                // to guarantee it does not double assign or double request of IP
                // (Repeat Restart act causes hanging up).
                SvcCtrl.Refresh();
                // Status is cached by ServiceController, hence the Refresh above; the service is
                // stopped before any setting files change.
                if (SvcCtrl.Status == ServiceControllerStatus.Running)
                {
                    SvcCtrl.Stop();
                    SvcCtrl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                }

                // Delete the saved adapter settings (ipsetting.ini, localsetting.ini).
                AutoIpSetting.ClearInterfaces();

                // Write local directethernet setting.
                mSetting.AutoIPEnabled = !enabledCheckBox.Checked;
                // The enabled flag is saved before any adapter is nominated.
                mSetting.Save();

                // Nomination works only when nothing checked.
                if (nicComboBox.Items.Count != 0 && targetNIC != null && !enabledCheckBox.Checked)
                {
                    // Active selected item with local scope.
                    AutoIpInterface nominated = new AutoIpInterface(targetNIC.Id);
                    // After directethernet.ini is removed, the nominated network is up and running.
                    nominated.Active = true;
                    nominated.Save();
                }

                // Resume
                SvcCtrl.Start();
            }
            catch (Exception ex)
            {
                string status;
                try
                {
                    SvcCtrl.Refresh();
                    status = SvcCtrl.Status.ToString();
                }
                catch
                {
                    status = string.Empty;
                }
                MessageBox.Show(this, ex.Message + Environment.NewLine + "Status:" + status,
                    "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // The application exits after OK whether or not the steps above succeeded.
            Application.Exit();
        }

        private void enabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Update form
            bool enabled = !enabledCheckBox.Checked;
            // Adapter controls are greyed out while the checkbox says the feature is off.
            nicComboBox.Enabled = enabled;
            adapterTextBox.Enabled = enabled;
            selectLabel.Enabled = enabled;
        }

        /// <summary>
        /// The list is rebuilt on every drop-down so newly attached adapters appear; passing false
        /// keeps the current adapter selected.
        /// </summary>
        private void nicComboBox_DropDown(object sender, EventArgs e)
        {
            // Update NIC ComboBox
            RefreshNicComboBox(false);
        }

        private void launchBrowserLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (mLink == null || mLink == string.Empty) return;

            string filename;
            // Plain concatenation, so mLink needs a leading separator, for example
            // "\Docs\help.htm".
            filename = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + mLink;
            try
            {
                // Opens the file with its associated program; any failure is shown with the path
                // that was tried.
                System.Diagnostics.Process.Start(filename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message + Environment.NewLine + filename,
                    "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        #endregion
    }
}
