/*
 * Recording flags for each side, each nullable, plus checks that compare the state against a
 * configuration while recording or against a stopped state.
 */
namespace dorviVo.Base.SoleConnector
{
    public interface ISoleDeviceRecordStatus
    {
        bool? IsRecordingPressureLeft { get; }

        bool? IsRecordingPressureRight { get; }

        bool? IsRecordingAccelerationLeft { get; }

        bool? IsRecordingAccelerationRight { get; }

        CheckRecordStateResult CheckRecordStateRecording(IRecordConfiguration recordConfiguration);

        CheckRecordStateResult CheckRecordStateStopped();
    }
}
