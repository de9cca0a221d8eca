/*
 * View model for the connection-settings window, which chooses between automatic connection and a
 * fixed IP address and keeps CommunicationService.W_ipAddress in step with that choice. Selecting
 * automatic clears the shared address and disables the address box. Selecting fixed enables the
 * box and copies its text into the shared address. Initialize runs when VM_ConnectMainWindow
 * raises its init event, picks the mode from the isIPOnly flag or from the saved device address,
 * and then reports completion through a static event. ChangeText_IPAddress passes each edit
 * through ProjectDataService formatting and repositions the caret.
 */
using System;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.ViewModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_ConnectInfoWindow : ViewModelBase
    {
        //-----Event----------------------------------------------------------------------------------
        public delegate void ConnectInfoWinChgStatEventHandler(VM_ConnectMainWindow.actionStatus action);
        /// <summary>
        /// Raised with connectInfoInitialEnd at the end of every Initialize call.
        /// </summary>
        public static event ConnectInfoWinChgStatEventHandler ConnectInfoWinChgStatEvent;


        //-----field----------------------------------------------------------------------------------
        private bool _autoConnectRadioButton_;
        private bool _fixConnectRadioButton_;
        private string _iPAddressText_;
        /// <summary>
        /// Starts false, so the address box is disabled until a mode is applied.
        /// </summary>
        private bool _iPAddressTextEnable_ = false;
        private Brush _autoIPColor_;


        //-----property-------------------------------------------------------------------------------
        public bool AutoConnectRadioButton
        {
            get { return _autoConnectRadioButton_; }
            set
            {
                if (_autoConnectRadioButton_ != value)
                {
                    _autoConnectRadioButton_ = value;
                    RaisePropertyChanged("AutoConnectRadioButton");

                    // Only a switch to true applies automatic mode; turning it off leaves the box
                    // state to the fixed-mode setter.
                    if (_autoConnectRadioButton_ == true)
                    {
                        IPAddressTextEnable = false;
                        AutoIPColor = new SolidColorBrush(Color.FromArgb(255, 165, 165, 165));
                        CommunicationService.W_ipAddress = "";
                    }
                }
            }
        }

        public bool FixConnectRadioButton
        {
            get { return _fixConnectRadioButton_; }
            set
            {
                if (_fixConnectRadioButton_ != value)
                {
                    _fixConnectRadioButton_ = value;
                    RaisePropertyChanged("FixConnectRadioButton");

                    if (_fixConnectRadioButton_ == true)
                    {
                        IPAddressTextEnable = true;
                        AutoIPColor = new SolidColorBrush(Colors.White);
                        // Copies the text already in the box, so in fixed mode the shared address
                        // matches what the user sees.
                        CommunicationService.W_ipAddress = IPAddressText;
                    }
                }
            }
        }

        public string IPAddressText
        {
            get { 
                return _iPAddressText_; 
            }
            set
            {
                _iPAddressText_ = value;
                RaisePropertyChanged("IPAddressText");
            }
        }

        public bool IPAddressTextEnable
        {
            get { return _iPAddressTextEnable_; }
            set
            {
                if (_iPAddressTextEnable_ != value)
                {
                    _iPAddressTextEnable_ = value;
                    RaisePropertyChanged("IPAddressTextEnable");
                }
            }
        }

        public Brush AutoIPColor
        {
            get { return _autoIPColor_; }
            set
            {
                if (_autoIPColor_ != value)
                {
                    _autoIPColor_ = value;
                    RaisePropertyChanged("AutoIPColor");
                }
            }
        }


        //-----initialization-------------------------------------------------------------------------
        public VM_ConnectInfoWindow()
        {
            // Each instance adds its own handler to the static event, so every instance that has
            // subscribed is re-initialized when the event fires.
            VM_ConnectMainWindow.ConnectInfoWinInitEvent += (isIPOnly) =>
            {
                this.Initialize(isIPOnly);
            };
        }


        //-----public method--------------------------------------------------------------------------
        public void Initialize(bool isIPOnly)
        {
            if (isIPOnly == true)
            {
                // The shared address briefly holds the default text and is then cleared below.
                // Only IPAddressText keeps that text, so switching to fixed mode later copies it
                // into the shared address.
                CommunicationService.W_ipAddress = "192.168.250._20";
                IPAddressText = "192.168.250._20";

                AutoConnectRadioButton = true;
                FixConnectRadioButton = false;
                // Set explicitly because the radio setters act only on a change: if
                // AutoConnectRadioButton was already true, its setter would not reset the box and
                // the colour.
                IPAddressTextEnable = false;

                AutoIPColor = new SolidColorBrush(Color.FromArgb(255, 165, 165, 165));
                CommunicationService.W_ipAddress = "";
            }
            else
            {
                // An empty saved address falls back to the same automatic defaults as the isIPOnly
                // case.
                string settingIPAddress = ProjectDataService.GetDeviceIPAddress();

                if (settingIPAddress == "")
                {
                    CommunicationService.W_ipAddress = "192.168.250._20";
                    IPAddressText = "192.168.250._20";

                    AutoConnectRadioButton = true;
                    FixConnectRadioButton = false;
                    IPAddressTextEnable = false;

                    AutoIPColor = new SolidColorBrush(Color.FromArgb(255, 165, 165, 165));
                    CommunicationService.W_ipAddress = "";
                }
                else
                {
                    // The saved address is passed through CheckInputAddressData before it is
                    // stored and shown. FixConnectRadioButton then copies that same text back into
                    // the shared address.
                    CommunicationService.W_ipAddress = ProjectDataService.CheckInputAddressData(settingIPAddress);
                    IPAddressText = CommunicationService.W_ipAddress;

                    AutoConnectRadioButton = false;
                    FixConnectRadioButton = true;
                    IPAddressTextEnable = true;

                    AutoIPColor = new SolidColorBrush(Colors.White);
                }
            }

            ConnectInfoWinChgStatEvent(VM_ConnectMainWindow.actionStatus.connectInfoInitialEnd);
        }


        //-----【コントロール】イベント使用メソッド------【コントロール】イベント使用メソッド------
        //-----テキストボックス----------------------------------------------------------------------
        public void ChangeText_IPAddress(Object sender, TextChangedEventArgs args)
        {
            string settingText = (sender as TextBox).Text;
            // Text equal to the shared address has nothing new to apply. This also covers the
            // TextChanged raised when the processed text is written back below.
            if (settingText != CommunicationService.W_ipAddress)
            {
                TextChange textChangeInfo = null;
                // Only the last change in the batch is kept; it feeds both the formatting call and
                // the caret position.
                foreach (TextChange tempTextChangeInfo in args.Changes)
                {
                    textChangeInfo = tempTextChangeInfo;
                }

                string afterSetting = ProjectDataService.CheckInputAddressData(CommunicationService.W_ipAddress, textChangeInfo, settingText);

                // After an insertion the caret moves one past the change offset, and one more when
                // that lands on 3, 7 or 11. For example, typing at offset 2 gives 3 and then 4,
                // while typing at offset 5 gives 6. Deletions keep the offset unchanged.
                int caretPosition = textChangeInfo.AddedLength;
                int tempOffset = textChangeInfo.Offset;
                if (caretPosition != 0)
                {
                    tempOffset = tempOffset + 1;
                    switch (tempOffset)
                    {
                        case 3:
                        case 7:
                        case 11:
                            tempOffset = tempOffset + 1;
                            break;
                    }
                }
                // The caret is capped at 14, so an insertion at offset 14, which yields 15, leaves
                // the caret at 14.
                if (tempOffset == 15) tempOffset = 14;

                // The shared address is updated before the property, so a TextChanged raised by
                // the bound text finds matching text and returns.
                CommunicationService.W_ipAddress = afterSetting;

                IPAddressText = afterSetting;
                (sender as TextBox).CaretIndex = tempOffset;
            }
        }
    }
}
