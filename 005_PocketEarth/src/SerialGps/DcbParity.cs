namespace PocketEarth.SerialGps
{
    #region Enumerated Types.

    /// <summary>
    /// Valid parity types for a serial port DCB.
    /// </summary>
    public enum DcbParity
    {
        /// <summary>
        /// The numeric values are fixed explicitly, from 0 to 4.
        /// </summary>
        N = 0,
        O = 1,
        E = 2,
        M = 3,
        S = 4
    }
    #endregion
}
