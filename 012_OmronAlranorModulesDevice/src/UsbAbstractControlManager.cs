/*
 * Finds the OMRON USB abstract-control serial devices in the Ports class through DeviceManager and
 * wraps each as a UsbAbstractControl; its Vid and Pid values are what SerialDeviceManager.ToName
 * matches hardware keys against.
 */
using System.Collections;

namespace Omron.Alranor.Modules.Device
{
    internal class UsbAbstractControlManager : IUsbDeviceManager
    {
        public string Class
        {
            get { return "Ports"; }
        }
        public string Name
        {
            get { return "OMRON USB AbstractControl"; }
        }
        public string Vid
        {
            get { return "Vid_0590"; }
        }
        public string[] Pid
        {
            get { return new[] { "Pid_00AA", "Pid_00BB" }; }
        }
        public IUsbDevice[] GetDevices(Scope scope)
        {
            IDevice[] devs = DeviceManager.GetDevices(Class, Name, scope);
            if (devs != null)
            {
                ArrayList deviceList = new ArrayList();
                foreach (IDevice dev in devs)
                {
                    deviceList.Add(new UsbAbstractControl(dev));
                }
                // As in SerialDeviceManager, an empty result is reported as null instead of an
                // empty array.
                return deviceList.Count == 0 ?
                    null :
                    (IUsbDevice[])deviceList.ToArray(typeof(IUsbDevice));
            }

            return null;
        }
    }
}
