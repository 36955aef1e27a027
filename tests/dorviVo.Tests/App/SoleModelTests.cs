/*
 * Runs SoleModel's state machine against a fake connection and connector registered in the
 * container, and follows its idle state through a semaphore. One test instead drives a dongle rig
 * through the program's own connector. The tests cover recording, synced data written to the
 * temporary pressure file, cancelled and timed-out syncs that leave no file, reconnection from the
 * saved sole setting, and commands refused outside their state. Each test waits for idle before
 * its next command, because commands are checked against the current state. Each test shuts the
 * model down in finally so its thread ends.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.Base.SoleConnector;
using dorviVo.Tests.Device;
using GalaSoft.MvvmLight.Ioc;
using Xunit;
using static dorviVo.Tests.TestSupport;

namespace dorviVo.Tests.App
{
    /// <summary>
    /// SoleModel's state machine on its own thread, against a connection that answers as two soles
    /// would (the connector itself is driven by the device tests).
    /// </summary>
    [Collection("App")]
    public class SoleModelTests : AppTestBase
    {
        /// <summary>
        /// Upper bound for every wait on the state machine, so a hang fails the test instead of
        /// blocking the run.
        /// </summary>
        private const int WAIT_MS = 10000;

        private readonly FakeSoleConnection mConnection = new FakeSoleConnection();
        private readonly FakeSoleConnector mConnector;
        /// <summary>
        /// Counts idle entries: the model's IdleStateEntered handler releases it, and each
        /// WaitIdleAsync takes one release.
        /// </summary>
        private readonly SemaphoreSlim mIdleEntered = new SemaphoreSlim(0);

        public SoleModelTests()
        {
            mConnector = new FakeSoleConnector(mConnection);
            // Registers the fake connector in the container so a new SoleModel uses it instead of
            // real hardware.
            Replace<ISoleConnector>(() => mConnector);
        }

        private async Task<SoleModel> ConnectedIdleSoleModelAsync()
        {
            var soleModel = new SoleModel();
            soleModel.Initialize();
            // Subscribed before ConnectAsync, so the idle entry that follows connecting is
            // counted.
            soleModel.IdleStateEntered += () => mIdleEntered.Release();
            await soleModel.ConnectAsync(new FakeSoleDevice());
            await WaitIdleAsync();
            return soleModel;
        }

        private async Task WaitIdleAsync()
        {
            // Returns false after WAIT_MS if no idle entry arrived, and the assertion turns that
            // into a failure with a message.
            Assert.True(await mIdleEntered.WaitAsync(WAIT_MS), "the FSM did not become idle");
        }

        private string TempPressurePath => FileOperator.GetTempPressureDataPath();

        [Fact]
        public async Task RecordsThenSyncsTheRecordingIntoTheTempFolder()
        {
            SoleModel soleModel = await ConnectedIdleSoleModelAsync();
            try
            {
                IRecordingStartResult result = await soleModel.StartRecordingAsync(CancellationToken.None);
                // The start timestamp must be exactly the fixed value asserted here.
                Assert.Equal(1700000000000, result.StartRecordingTimestamp);
                await soleModel.StopRecordingAsync(CancellationToken.None);
                await WaitIdleAsync();

                // The finish callback completes this task; WhenAny with a delay below is how the
                // test waits with a timeout.
                var finished = new TaskCompletionSource<object>();
                await soleModel.StartSyncAsync(Guid.Empty, () => finished.TrySetResult(null));
                // Makes the fake report the end of the sync, which should run the finish callback.
                mConnection.SyncFinished();
                Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(WAIT_MS)));

                // The temporary pressure file must hold exactly the bytes the fake collected.
                Assert.Equal(mConnection.CollectedData.PressureData, File.ReadAllBytes(TempPressurePath));
                // Sequence comparison, so the connector calls must arrive in this exact order with
                // none extra.
                Assert.Equal(new[] { "StartRecordingAsync", "StopRecordingAsync", "StartDataCollectingAsync", "StartSyncAsync", "StopDataCollectingAsync" }, mConnection.Calls);
            }
            finally
            {
                await soleModel.ShutDownAsync();
            }
        }

        [Fact]
        public async Task AnAbortedSyncKeepsNoPartialData()
        {
            SoleModel soleModel = await ConnectedIdleSoleModelAsync();
            try
            {
                bool isFinishedCalled = false;
                await soleModel.StartSyncAsync(Guid.Empty, () => isFinishedCalled = true);
                // Cancelling must stop the data collection and must not write a file or call the
                // finish callback.
                await soleModel.CancelSyncAsync();
                await WaitIdleAsync();

                Assert.Contains("CancelSyncAsync", mConnection.Calls);
                Assert.Contains("StopDataCollectingAsync", mConnection.Calls);
                Assert.False(File.Exists(TempPressurePath));
                Assert.False(isFinishedCalled);
            }
            finally
            {
                await soleModel.ShutDownAsync();
            }
        }

        [Fact]
        public async Task ASoleStillSyncingWhenConnectedLeavesTheModelIdle()
        {
            // Set before connecting, so the model meets a sole already syncing; the helper's idle
            // wait is the whole check.
            mConnection.IsSyncing = true;
            SoleModel soleModel = await ConnectedIdleSoleModelAsync();
            await soleModel.ShutDownAsync();
        }

        [Fact]
        public async Task ASyncTimeoutEndsTheSyncWithoutItsData()
        {
            SoleModel soleModel = await ConnectedIdleSoleModelAsync();
            try
            {
                await soleModel.StartSyncAsync(Guid.Empty, () => { });
                // Makes the fake report a sync timeout, which must lead to a CancelSync and no
                // data file.
                mConnection.SyncTimeout();
                await WaitIdleAsync();

                Assert.Contains("CancelSyncAsync", mConnection.Calls);
                Assert.False(File.Exists(TempPressurePath));
            }
            finally
            {
                await soleModel.ShutDownAsync();
            }
        }

        /// <summary>
        /// Against the dongle stand-in through the program's connector (see DeviceRig); each rig is one run of the app.
        /// The SoleModel shuts the connector down, as in the app, so the rig only ends its data threads.
        /// </summary>
        [Fact]
        public async Task TheLastConnectedSolesAreConnectedAgainOnceFromTheSettingAlone()
        {
            // Starts with no remembered soles, so the first run must store the device it connects
            // to.
            Settings.Default.SoleDevice = null;
            try
            {
                var firstRun = new DeviceRig();
                ISoleDevice found = await firstRun.ScanAsync();
                // Scanning is stopped before the model takes over the connector.
                await firstRun.Connector.StopScanningAsync();
                Replace<ISoleConnector>(() => firstRun.Connector);
                var soleModel = new SoleModel();
                soleModel.Initialize();
                await soleModel.ConnectAsync(found);
                await soleModel.ShutDownAsync();
                // Only the rig's BLE side is disposed, because the model's shutdown has already
                // ended the connector.
                firstRun.Ble.Dispose();
                // Connecting is what saved the device into the setting.
                Assert.NotNull(Settings.Default.SoleDevice);

                var secondRun = new DeviceRig();
                Replace<ISoleConnector>(() => secondRun.Connector);
                var restarted = new SoleModel();
                restarted.Initialize();
                try
                {
                    // A fresh model and rig with only the saved setting must connect to the same
                    // address.
                    await restarted.HandleAutoConnectAsync();
                    Assert.Equal(SoleConnectionState.Connected, restarted.InternalConnectionState);
                    Assert.Equal(found.Address, restarted.SoleDevice.Address);

                    // A second auto-connect while connected must not send the command again:
                    // Assert.Single needs exactly one "6/3" entry.
                    await restarted.HandleAutoConnectAsync();
                    // The dongle's command list is locked because its data threads may add to it
                    // while the test reads.
                    lock (secondRun.Dongle.Commands)
                    {
                        Assert.Single(secondRun.Dongle.Commands, "6/3");
                    }
                }
                finally
                {
                    await restarted.ShutDownAsync();
                    secondRun.Ble.Dispose();
                }

                // With no saved device, auto-connect must leave the model disconnected and without
                // a device.
                Settings.Default.SoleDevice = null;
                Replace<ISoleConnector>(() => mConnector);
                var withoutSoles = new SoleModel();
                withoutSoles.Initialize();
                await withoutSoles.HandleAutoConnectAsync();
                Assert.Null(withoutSoles.SoleDevice);
                Assert.Equal(SoleConnectionState.Disconnected, withoutSoles.InternalConnectionState);
                await withoutSoles.ShutDownAsync();
            }
            finally
            {
                // Saved so the cleared setting persists and later runs do not start with a
                // remembered device.
                Settings.Default.SoleDevice = null;
                Settings.Default.Save();
            }
        }

        [Fact]
        public async Task CommandsOutsideTheirStateAreRejectedAndShutdownEndsTheConnector()
        {
            SoleModel soleModel = await ConnectedIdleSoleModelAsync();
            // Cancelling a sync while idle ends in an OperationCanceledException or a subclass.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => soleModel.CancelSyncAsync());
            // ThrowsAsync requires exactly Exception, not a subclass, for stopping a recording
            // that never started.
            await Assert.ThrowsAsync<Exception>(() => soleModel.StopRecordingAsync(CancellationToken.None));

            await soleModel.ShutDownAsync();
            // Shutdown reaches the connector on the model's own thread, so it is polled for up to
            // 5000 ms.
            await UntilAsync(() => mConnector.IsShutDown, 5000);
            Assert.True(mConnector.IsShutDown);
            // After shutdown, disconnecting must be cancelled; WaitAsync turns a hang into a
            // TimeoutException, which fails this assertion.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => soleModel.DisconnectAsync(false, false).WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}
