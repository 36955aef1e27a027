namespace dorviVo.Base.Utils
{
    public enum AppVariantType
    {
        /// <summary>
        /// to distinguish between "not set" and actual values -> default(int) is 0
        /// </summary>
        Invalid,

        Research,
        Medical,
        Therapy,
        Trainer,
        Physio,

        /// <summary>
        /// Editions of other product lines, named by shared code; no edition of this program equals them
        /// </summary>
        PROF,
        Special,
        RawDataExport,
        Web,
        Mobile,
        Cymeno,
        Master,
        Basic,
        Demo,
        ElviNix,
        ZensaTo,
        Garrovan,
        DORVIVO_WISSENSCHAFT,
        DORVIVO_UNI,
        GARROVAN_CANADA,

        DataLogger = PROF,
    }
}
