namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Sub-code of the protocol plug-in's errors.
    /// </summary>
    public enum SerialErrorSource : uint
    {
        ProtocolSource = SubCode.Service,
    }

    /// <summary>
    /// Detail codes of the protocol plug-in's errors.
    /// </summary>
    public enum SerialErrorType : uint
    {
        ConfigurationNotFound = ServiceError.SettingFileNotFound,
        ConfigurationCantRead = ServiceError.SettingFileFormat,
    }
}
