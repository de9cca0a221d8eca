/*
 * Finds modem-class devices with this manager's device name and wraps each one as a UsbDirectLine,
 * which reads its COM port on construction. Vid and Pid are not used here; PppDeviceManager.ToName
 * combines them into the key fragment it searches for.
 */
using System.Collections;

namespace Omron.Alranor.Modules.Device
{    
    internal class UsbDirectLineManager : IUsbDeviceManager
    {
        public UsbDirectLineManager() {}

        #region IUsbDeviceManager メンバ
        public string Class
        {
            get { return "MODEM"; }
        }
        public string Name
        {
            get { return "OMRON USB DirectLine"; }
        }
        public string Vid
        {
            get { return "Vid_0590"; }
        }
        public string[] Pid
        {
            // Returns a new array on each read, so callers cannot alter the stored IDs.
            get { return new[] { "Pid_0088", "Pid_00BA" }; }
        }
        public IUsbDevice[] GetDevices(Scope scope)
        {
            IDevice[] devs = DeviceManager.GetDevices(this.Class, this.Name, scope);
            if (devs != null)
            {
                ArrayList arrayList = new ArrayList();
                foreach (IDevice dev in devs)
                {
                    arrayList.Add(new UsbDirectLine(dev));
                }
                // Reached when the lookup returns an empty array; empty is reported as null, as in
                // PppDeviceManager.GetDevices.
                if (arrayList.Count == 0)
                {
                    return null;
                }
                else
                {
                    return (IUsbDevice[])arrayList.ToArray(typeof(IUsbDevice));
                }
            }
            return null;
        }
        #endregion
    }
}
