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

        SecondaryConnected = Connected,
        SecondaryDisconnected = Disconnected,
        NoAddress = NoMacAddressStored,

        /// <summary>
        /// Activity codes the secondary sole reports in its status; a sole that reports one is connected
        /// </summary>
        Idle = Connected,
        BeingWorn = Connected,
        ChargingCradle = Connected,
    }
}
