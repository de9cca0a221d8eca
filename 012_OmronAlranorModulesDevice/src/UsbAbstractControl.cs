/*
 * Wraps a device from DeviceManager as a USB serial adapter that reports an NX product and the COM
 * port captured once at construction. DeviceStatus passes straight through to the base class's
 * status methods, and IsEquals extends the base comparison with product and port.
 */
using System;

namespace Omron.Alranor.Modules.Device
{
    internal class UsbAbstractControl : Device, IUsbDevice
    {
        // コンストラクタ
        public UsbAbstractControl(IDevice dev)
            : base(dev)
        {
            // Read once here, so a later port change is not seen by this object.
            ComPort = GetComPort();
        }

        /// <summary>
        /// <para>DEVICE MANAGERに保持されるデバイスの状態を取得または設定します。</para>
        /// </summary>
        public DeviceState DeviceStatus
        {
            get { return GetDeviceStatus(); }
            set { SetDeviceStatus(value); }
        }

        /// <summary>
        /// <para>コンポートを取得または設定します。</para>
        /// </summary>
        public string ComPort { get; private set; }

        /// <summary>
        /// <para>競合デバイスを取得します。</para>
        /// </summary>
        public IDevice[] Competitors { get; private set; }

        /// <summary>
        /// <para>プロダクトオブジェクトを取得します。</para>
        /// </summary>
        public IProduct GetProduct()
        {
            return new Product(HardwareKey, "NX");
        }

        /// <summary>
        /// <para>デバイスのユーザー設定情報をクリアします。未対応。</para>
        /// </summary>
        public void ClearUserInit()
        {
            throw new NotSupportedException();
        }

        public override bool IsEquals(IDevice obj)
        {
            if (base.IsEquals(obj))
            {
                UsbAbstractControl dev = (UsbAbstractControl)obj;

                var product = this.GetProduct();

                // Equal only if both products match and both wrappers captured the same COM port.
                return product.IsEquals(dev.GetProduct()) &&
                       ComPort == dev.ComPort;
            }

            return false;
        }
    }
}
