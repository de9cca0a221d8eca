namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Data bit length.
    /// </summary>
    public enum DataBits
    {
        /// <summary>Data bit length 4 bits</summary>
        DataBits_4 = 4,

        /// <summary>Data bit length 5 bits</summary>
        DataBits_5 = 5,

        /// <summary>Data bit length 6 bits</summary>
        DataBits_6 = 6,

        /// <summary>Data bit length 7 bits</summary>
        DataBits_7 = 7,

        /// <summary>Data bit length 8 bits</summary>
        DataBits_8 = 8
    }
}
