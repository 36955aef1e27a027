namespace dorviVo.Base.SoleConnector
{
    public enum CheckRecordStateResult
    {
        Incomplete,
        Mismatch,
        Match,

    }
}
