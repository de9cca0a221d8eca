/*
 * Drives the dialog where the user picks how a device gets its network address and types a fixed
 * IP address, subnet mask and default gateway. The main window raises a static event that calls
 * Initialize. Initialize selects the fixed-address mode, fills the three boxes and reports back
 * through DownloadInfoWinChgStatEvent. While the user types, the three TextChanged handlers pass
 * each edit through ProjectDataService.CheckInputAddressData and store the result in
 * CommunicationService. They also move the caret past the dots. The radio-button setters write the
 * chosen ConnectType into CommunicationService, which the download window later reads.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_DownloadInfoWindow : ViewModelBase
    {
        /// <summary>
        /// Initialize raises this event with downloadInfoInitialEnd once every field is filled, so
        /// the main window knows the dialog is ready.
        /// </summary>
        public delegate void DownloadInfoWinChgStatEventHandler(VM_ConnectMainWindow.actionStatus action);
        public static event DownloadInfoWinChgStatEventHandler DownloadInfoWinChgStatEvent;

        //=====================================================================

        //Properties
        private bool _bootRadioButton_;
        public bool BootRadioButton
        {
            get
            {
                return _bootRadioButton_;
            }
            set
            {
                // Only the button that becomes true writes to CommunicationService. Turning a
                // button off leaves W_type and the address untouched.
                if (_bootRadioButton_ != value)
                {
                    _bootRadioButton_ = value;
                    RaisePropertyChanged("BootRadioButton");

                    if (_bootRadioButton_)
                    {
                        AddressTextEnable = false;
                        CommunicationService.W_type = ConnectType.Bootp;
                        // Clearing W_ipAddress makes the next Initialize fall back to the default
                        // address instead of reusing an earlier one.
                        CommunicationService.W_ipAddress = "";
                    }
                }
            }
        }
        private bool _bootAndFixRadioButton_;
        public bool BootAndFixRadioButton
        {
            get
            {
                return _bootAndFixRadioButton_;
            }
            set
            {
                if (_bootAndFixRadioButton_ != value)
                {
                    _bootAndFixRadioButton_ = value;
                    RaisePropertyChanged("BootAndFixRadioButton");

                    if (_bootAndFixRadioButton_)
                    {
                        AddressTextEnable = false;
                        CommunicationService.W_type = ConnectType.BootpAndFixed;
                        CommunicationService.W_ipAddress = "";
                    }
                }
            }
        }
        private bool _fixRadioButton_;
        public bool FixRadioButton
        {
            get
            {
                return _fixRadioButton_;
            }
            set
            {
                if (_fixRadioButton_ != value)
                {
                    _fixRadioButton_ = value;
                    RaisePropertyChanged("FixRadioButton");

                    if (_fixRadioButton_)
                    {
                        // Only the fixed mode enables the address boxes and leaves W_ipAddress as
                        // it is, so an address kept from before survives into the next Initialize.
                        AddressTextEnable = true;
                        CommunicationService.W_type = ConnectType.FixedIPAddress;
                    }
                }
            }
        }
        private string _iPAddressText_;
        public string IPAddressText
        {
            get { return _iPAddressText_; }
            set
            {
                // Unlike the radio-button setters, this setter raises PropertyChanged even when
                // the value has not changed.
                _iPAddressText_ = value;
                RaisePropertyChanged("IPAddressText");
            }
        }
        private string _subnetAddressText_;
        public string SubnetAddressText
        {
            get { return _subnetAddressText_; }
            set
            {
                _subnetAddressText_ = value;
                RaisePropertyChanged("SubnetAddressText");
            }
        }
        private string _defaultGWAddressText_;
        public string DefaultGWAddressText
        {
            get { return _defaultGWAddressText_; }
            set
            {
                _defaultGWAddressText_ = value;
                RaisePropertyChanged("DefaultGWAddressText");
            }
        }
        private bool _addressTextEnable_;
        public bool AddressTextEnable
        {
            get
            {
                return _addressTextEnable_;
            }
            private set
            {
                if (_addressTextEnable_ != value)
                {
                    _addressTextEnable_ = value;
                    RaisePropertyChanged("AddressTextEnable");
                }
            }
        }
        private string _originIPAddress_;
        public string OriginIPAddress
        {
            get { return _originIPAddress_; }
            private set
            {
                if (_originIPAddress_ != value)
                {
                    _originIPAddress_ = value;
                    RaisePropertyChanged("OriginIPAddress");
                }
            }
        }
        #region Constructor
        public VM_DownloadInfoWindow()
        {
            // Initialization comes from the main window's static event, not from the view. Each
            // instance built adds its own handler.
            VM_ConnectMainWindow.DownloadInfoWinInitEvent += (isIPOnly) =>
            {
                Initialize(isIPOnly);
            };
        }
        #endregion

        //=====================================================================
        #region Method
        /// <summary>
        ///  Initialize
        /// </summary>
        public void Initialize(bool isIPOnly)
        {
            BootRadioButton = false;
            BootAndFixRadioButton = false;
            FixRadioButton = true;
            // FixRadioButton's setter writes W_type only when the value changes. If the button was
            // already true, the setter does nothing, so W_type is set here unconditionally.
            CommunicationService.W_type = ConnectType.FixedIPAddress;

            // Addresses are fixed-width strings of 15 characters: each octet is padded to three
            // characters with underscores, and the dots sit at offsets 3, 7 and 11. The caret
            // handling in the change handlers depends on this layout.
            string defaultIPAddress = "192.168.250._20";
            string defaultSubnet = "255.255.255.__0";
            string defaultDefaultGW = "__0.__0.__0.__0";

            // A stored W_ipAddress wins over the default. It is empty after a Boot mode was chosen
            // or after a failed download.
            if (CommunicationService.W_ipAddress != "")
            {
                defaultIPAddress = CommunicationService.W_ipAddress;
            }
            // W_ipAddress2 holds the address while it is being edited. W_ipAddress receives it
            // only when VM_DownloadSupplyWindow.Download starts.
            CommunicationService.W_ipAddress2 = defaultIPAddress;
            IPAddressText = defaultIPAddress;
            CommunicationService.W_subnet = defaultSubnet;
            SubnetAddressText = defaultSubnet;
            CommunicationService.W_defaultGW = defaultDefaultGW;
            DefaultGWAddressText = defaultDefaultGW;

            // With the default address this shows "(192.168.250._20)".
            OriginIPAddress = "(" + IPAddressText + ")";

            DownloadInfoWinChgStatEvent(VM_ConnectMainWindow.actionStatus.downloadInfoInitialEnd);
        }

        /// <summary>
        /// IP Address data changed action
        /// </summary>
        public void ChangeText_IPAddress(object sender, TextChangedEventArgs args)
        {
            string txt = ((TextBox)sender).Text;   //later text
            if (txt != CommunicationService.W_ipAddress2)
            {
                TextChange chg = null;
                // When the event carries several changes, only the last one is used for checking
                // and for the caret position.
                foreach (var item in args.Changes)
                {
                    chg = item;
                }

                // The previous stored text, the change and the new text go to
                // CheckInputAddressData. Its result replaces both the stored value and the
                // displayed text.
                string edited = ProjectDataService.CheckInputAddressData(
                                            CommunicationService.W_ipAddress2, chg, txt);

                int addLen = chg.AddedLength;
                int offset = chg.Offset;

                //Move cursor to next area which is pressed period
                if (addLen != 0)
                {
                    offset++;   //Because value becomes 0 only by this method
                    // Example: typing one character at offset 2 gives offset 3, which is a dot, so
                    // the caret moves to 4, the first character of the next octet. A pure deletion
                    // has AddedLength 0 and keeps the caret where the change began.
                    if (offset == 3 || offset == 7 || offset == 11)
                    {
                        offset++;
                    }
                }
                //Last section
                if (offset == 15)
                {
                    offset = 14;
                }

                // Storing the value before setting the property matters. The binding update raises
                // TextChanged again, and the check at the top must already see the new value
                // there, or the edit would be processed a second time.
                CommunicationService.W_ipAddress2 = edited;
                IPAddressText = edited;

                //Move cursor
                ((TextBox)sender).CaretIndex = offset;
            }
        }

        /// <summary>
        /// Subnet data changed action
        /// </summary>
        public void ChangeText_SubnetAddress(object sender, TextChangedEventArgs args)
        {
            // Same steps as ChangeText_IPAddress, compared against and stored into W_subnet.
            string txt = ((TextBox)sender).Text;   //later text
            if (txt != CommunicationService.W_subnet)
            {
                TextChange chg = null;
                foreach (var item in args.Changes)
                {
                    chg = item;
                }

                string edited = ProjectDataService.CheckInputAddressData(
                                            CommunicationService.W_subnet, chg, txt);

                int addLen = chg.AddedLength;
                int offset = chg.Offset;

                //Move cursor to next area which is pressed period
                if (addLen != 0)
                {
                    offset++;   //Because value becomes 0 only by this method
                    if (offset == 3 || offset == 7 || offset == 11)
                    {
                        offset++;
                    }
                }
                //Last section
                if (offset == 15)
                {
                    offset = 14;
                }

                CommunicationService.W_subnet = edited;
                SubnetAddressText = edited;

                //Move cursor
                ((TextBox)sender).CaretIndex = offset;
            }
        }

        /// <summary>
        /// Defaul GW data changed action
        /// </summary>
        public void ChangeText_DefaultGWAddress(object sender, TextChangedEventArgs args)
        {
            // Same steps as ChangeText_IPAddress, compared against and stored into W_defaultGW.
            string txt = ((TextBox)sender).Text;   //later text
            if (txt != CommunicationService.W_defaultGW)
            {
                TextChange chg = null;
                foreach (var item in args.Changes)
                {
                    chg = item;
                }

                string edited = ProjectDataService.CheckInputAddressData(
                                        CommunicationService.W_defaultGW, chg, txt);

                int addLen = chg.AddedLength;
                int offset = chg.Offset;

                //Move cursor to next area which is pressed period
                if (addLen != 0)
                {
                    offset++;   //Because value becomes 0 only by this method
                    if (offset == 3 || offset == 7 || offset == 11)
                    {
                        offset++;
                    }
                }
                //Last section
                if (offset == 15)
                {
                    offset = 14;
                }

                CommunicationService.W_defaultGW = edited;
                DefaultGWAddressText = edited;

                //Move cursor
                ((TextBox)sender).CaretIndex = offset;
            }
        }
        #endregion
    }
}
