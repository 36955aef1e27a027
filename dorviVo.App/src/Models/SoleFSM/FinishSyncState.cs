/*
 * Ends a sync. It accepts an AbortSyncingCommand, a SyncFinishedCommand or null. It stops data
 * collection on the connection with the record configuration, writes the collected data to
 * temporary storage unless the sync was aborted, runs the sync-finished callback if one was given,
 * and returns to ConnectedState.
 */
using System;
using dorviVo.App.Models.SoleCommands;
using dorviVo.App.Utils;
using dorviVo.Base.FileOperator;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.App.Models.SoleFSM
{
    internal class FinishSyncState : BaseState
    {
        public FinishSyncState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            bool abortSync = false;
            Action onSyncFinished = null;

            if (currentCommand is AbortSyncingCommand)
            {
                (currentCommand as AbortSyncingCommand).SetCompleted();
                abortSync = true;
            }
            else if (currentCommand is SyncFinishedCommand)
            {
                // The callback is captured now but invoked only after the data is written, so it
                // runs once the temporary data exists.
                onSyncFinished = (currentCommand as SyncFinishedCommand).SyncFinishedCallback;

                (currentCommand as SyncFinishedCommand).SetCompleted();
            }
            else if (currentCommand != null)
            {
                // Any other non-null command throws before data collection is stopped.
                throw new Exception("Invalid command");
            }

            var task = mSoleFSM.SoleConnection.StopDataCollectingAsync(RecordHelper.GetRecordConfiguration());
            task.Wait();

            if (!abortSync)
            {
                // For an aborted sync the stop result is not stored.
                SimpleIoc.Default.GetInstance<IFileOperator>().WriteTempCollectedDataAsync(task.Result).Wait();
            }

            onSyncFinished?.Invoke();

            // Returning to ConnectedState restarts the record-status polling.
            mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
        }
    }
}
