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
    }
}
