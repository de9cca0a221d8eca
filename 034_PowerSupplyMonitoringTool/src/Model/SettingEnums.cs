namespace Power_Supply_Monitoring_Tool.Model
{
    /// <summary>
    /// 機器コード: the product code a unit reports in the first word of its product-code read.
    /// The values are this tool's choice (no file gives them); the power-supply stand-in
    /// (stubs/PowerSupply) reports the same ones. See Communication/CreateCommand.cs.
    /// </summary>
    public enum DeviceCode
    {
        CODE_S8VK_X72A_EIP = 0x0101,
        CODE_S8VK_X124A_EIP = 0x0102,
        CODE_S8VK_X244A_EIP = 0x0103,
        CODE_S8VK_X484A_EIP = 0x0104,
        CODE_S8VK_X035_EIP = 0x0105,
        CODE_S8VK_X0612_EIP = 0x0106,
        CODE_S8VK_X0624_EIP = 0x0107,
        CODE_S8VK_X092_EIP = 0x0108,
        CODE_S8VK_X122_EIP = 0x0109,
        CODE_S8VK_X242_EIP = 0x010A,
        CODE_S8VK_X482_EIP = 0x010B,
    }

    /// <summary>
    /// 閾値種別: the five threshold slots of a unit, in the order of the edit page
    /// (output-voltage lower limit, current upper limit, peak current upper limit,
    /// replacement lower limit, operating-time upper limit).
    /// </summary>
    public enum ThresholdType
    {
        THRESHOLD_CURRENT_AT_MAX_DEATING_TEMPERATURE,
        THRESHOLD_CURRENT_AT_DEATING_OUTPUT_START_TEMPERATURE,
        THRESHOLD_CURRENT_FOR_ALARMMODE,
        THRESHOLD_CURRENT_INPULSE,
        THRESHOLD_REMAINING_LIFE_TIME,
    }

    /// <summary>
    /// 閾値範囲: index into a {min, max} pair.
    /// </summary>
    public enum ThresholdRange
    {
        THRESHOLD_RANGE_MIN = 0,
        THRESHOLD_RANGE_MAX = 1,
    }

    /// <summary>
    /// ログ取得周期
    /// </summary>
    public enum SYSTEM_LOGGING_CYCLE
    {
        LOGGING_CYCLE_SELECT_1SEC = 0,
        LOGGING_CYCLE_SELECT_10SEC,
        LOGGING_CYCLE_SELECT_1MIN,
        LOGGING_CYCLE_SELECT_1HOUR,
        LOGGING_CYCLE_SELECT_END,
    }

    /// <summary>
    /// ログファイル保存周期 (1 to 24 hours)
    /// </summary>
    public enum SYSTEM_LOGGING_FILE_SAVE_CYCLE
    {
        SYSTEM_LOGGING_FILE_SAVE_CYCLE_END = 24,
    }

    /// <summary>
    /// 入力電圧 (AC100V, AC115V, AC200V, AC230V)
    /// </summary>
    public enum SYSTEM_INPUT_VOLTAGE
    {
        SELECT_END = 4,
    }
}
