/*
 * Declares the callbacks an agent-manager state handles for power suspend and resume and for
 * device install, uninstall, connect and disconnect; the device callbacks take the hardware key.
 * Also gives numeric codes for those same six events.
 */
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Tracing.CustomTrace;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Serial.Properties;

namespace Omron.Alranor.Modules.Serial
{
    public interface IAgentManagerState : IAgentState
    {
        void OnResume();
        void OnSuspend();
        void OnInstalled(string hardwareKey);
        void OnUninstalled(string hardwareKey);
        void OnConnected(string hardwareKey);
        void OnDisconnected(string hardwareKey);
    }

    public enum UsbEventType : int
    {
        DeviceUninstalled = 0x0100, // 256
        DeviceInstalled = 0x0101, // 257
        DeviceDisconnected = 0x0102, // 258
        DeviceConnected = 0x0103, // 259
        SuspendPowerEvent = 0x0104, // 260
        ResumePowerEvent = 0x0105, // 261
    }
}
