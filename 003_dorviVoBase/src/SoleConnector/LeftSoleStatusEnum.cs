namespace dorviVo.Base.SoleConnector
{
    public enum LeftSoleStatusEnum
    {
        /// <summary>
        /// Status is unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// Left sole is connected
        /// </summary>
        Connected,

        /// <summary>
        /// Left sole is disconnected
        /// </summary>
        Disconnected,

        /// <summary>
        /// Left sole value not set on device (hasn't connected since app reset / installation)
        /// </summary>
        NoMacAddressStored,
    }
}
