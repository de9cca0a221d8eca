namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Sub-codes of the device change notifier's errors: LOG for its own failures, INFO for a
    /// device access failure (whose detail is the DeviceException's code).
    /// </summary>
    public enum ModuleErrorLevelType : uint
    {
        ERRLEV_LOG = SubCode.Service,
        ERRLEV_INFO = SubCode.Device,
    }

    /// <summary>
    /// Detail codes of the device change notifier's errors.
    /// </summary>
    public enum SerialErrorCode : uint
    {
        SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_INITIALIZE = ServiceError.DeviceChangeNotifierInitialize,
        SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_START = ServiceError.DeviceChangeNotifierStart,
        SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_STOP = ServiceError.DeviceChangeNotifierStop,
        SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_RUNTIME_ERROR = ServiceError.DeviceChangeNotifierRunnig,
    }
}
