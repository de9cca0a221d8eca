namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Porting speed.
    /// </summary>
    public enum BaudRate
    {
        /// <summary>Porting speed 9600bps</summary>
        BaudRate_9600 = 9600,

        /// <summary>Port speed 19200bps</summary>
        BaudRate_19200 = 19200,

        /// <summary>Porting speed 38400bps</summary>
        BaudRate_38400 = 38400,

        /// <summary>Porting speed 57600bps</summary>
        BaudRate_57600 = 57600,

        /// <summary>Porting speed 115200bps</summary>
        BaudRate_115200 = 115200,
    }
}
