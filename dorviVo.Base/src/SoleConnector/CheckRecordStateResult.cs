/*
 * There are four distinct values, Incomplete 0 to Unexpected 3. Every other name aliases one of
 * them, so OK, DataAvailable and Match all equal 2 and cannot be told apart.
 */
namespace dorviVo.Base.SoleConnector
{
    public enum CheckRecordStateResult
    {
        Incomplete,
        Mismatch,
        Match,
        Unexpected,

        Unknown = Incomplete,
        NoResult = Incomplete,
        Undefined = Incomplete,
        NotOK = Mismatch,
        SoleRecording = Mismatch,
        Recording = Mismatch,
        OK = Match,
        DataAvailable = Match,
    }
}
