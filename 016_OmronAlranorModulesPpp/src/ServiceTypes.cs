using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Event numbers the agent manager registers its handlers under: the numbers of
    /// <see cref="UsbEventType"/>, which the device messages carry.
    /// </summary>
    public enum Event
    {
        UNINSTALLED = UsbEventType.DeviceUninstalled,
        INSTALLED = UsbEventType.DeviceInstalled,
        REINSTALLED = UsbEventType.DeviceReinstalled,
        DISCONNECTED = UsbEventType.DeviceDisconnected,
        CONNECTED = UsbEventType.DeviceConnected,
        SUSPEND = UsbEventType.SuspendPowerEvent,
        RESUME = UsbEventType.ResumePowerEvent,
    }

    /// <summary>
    /// Sub codes of the service's errors: critical ones are the service's own, warnings come from
    /// the device layer.
    /// </summary>
    internal static class ErrorCode
    {
        public const uint Critical = (uint)SubCode.Service;
        public const uint Warning = (uint)SubCode.Device;
    }

    /// <summary>
    /// Codes of an unexpected exception in the service's start or stop.
    /// </summary>
    internal enum PppErrorCodes : uint
    {
        ServiceFrameworks = SubCode.Service,
    }

    internal enum PppErrorSubCodes : uint
    {
        PPPService = ServiceError.Service,
    }
}
