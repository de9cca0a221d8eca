/*
 * Wraps a detected modem-class device as an IUsbDevice, fixing its COM port name at construction
 * and reading status live through inherited helpers. Competitors finds other modem devices whose
 * registry driver entry says they are attached to the same COM port. IsEquals counts two instances
 * as equal only when the base comparison, their product and their COM port all agree.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.Device
{   
    internal class UsbDirectLine : Device, IUsbDevice, IDevice
    {
        public UsbDirectLine(IDevice dev) : base(dev)
        {
            // ComPort is read once here and has a private setter, so it stays fixed for the
            // object's lifetime even if the port later changes.
            ComPort = GetComPort();
        }

        #region IUsbDevice メンバ
        public virtual DeviceState DeviceStatus
        {
            // Not cached: each read and each write goes through the inherited status helpers.
            get { return GetDeviceStatus(); }
            set { SetDeviceStatus(value); }
        }
        public virtual string ComPort
        {
            get;
            private set;
        }
        public virtual IDevice[] Competitors
        {
            get
            {
                //接続状態の確認
                if (DeviceManager.GetDevice(this.Class, this.HardwareKey, Scope.AllHardware) == null)
                {
                    throw new UninstallDeviceAccessException();
                }

                IDevice[] all = DeviceManager.GetAllDevices("MODEM", Scope.AllHardware);
                if (all == null)
                {
                    return null;
                }
                else
                {
                    ArrayList result = new ArrayList();
                    foreach (IDevice dev in all)
                    {
                        // Each modem's driver key is opened under HKEY_LOCAL_MACHINE; a missing
                        // key skips that device.
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(dev.DriverKey);
                        if (key != null)
                        {
                            try
                            {
                                // Keeps modems whose AttachedTo value names this device's COM
                                // port, excluding this device itself by comparing driver keys;
                                // read errors are swallowed and the key is still closed.
                                if (this.ComPort == (string)key.GetValue("AttachedTo"))
                                {
                                    if (DriverKey != dev.DriverKey)
                                    {
                                        result.Add(dev);
                                    }
                                }
                            }
                            catch (Exception) {}
                            key.Close();
                        }
                    }

                    if (result.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return (IDevice[])result.ToArray(typeof(IDevice));
                    }
                }
            }
        }

        /// <summary>
        /// 製品情報を取得する
        /// </summary>
        /// <returns></returns>
        public virtual IProduct GetProduct()
        {
            // A new Product is built on each call from the hardware key and a fixed model string.
            return new Product(this.HardwareKey, "NJ501-1500");
        }

        /// <summary>
        /// 自身の製品は対象デバイスと等しいかを判別する
        /// </summary>
        /// <returns>等しい場合はtrue</returns>
        public override bool IsEquals(IDevice obj)
        {
            if (base.IsEquals(obj) == true)
            {
                UsbDirectLine devobj = (UsbDirectLine)obj;

                IProduct myProduct = GetProduct();
                IProduct tgtProduct = devobj.GetProduct();

                return myProduct.IsEquals(tgtProduct) && ComPort == devobj.ComPort;
            }
            return false;
        }

        /// <summary>
        /// UserInitKeyをクリアする
        /// </summary>
        public void ClearUserInit()
        {
            ClearUserInitKey();
        }
        #endregion  
    }
}
