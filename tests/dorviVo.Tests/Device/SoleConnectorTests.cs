using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using dorviVo.Base.SoleConnector;
using dorviVo.App.Utils;
using dorviVo.SoleConnector.Controller;
using dorviVo.SoleConnector.Utils;
using Xunit;

namespace dorviVo.Tests.Device
{
    /// <summary>
    /// The sole connector's jobs against the dongle stand-in. The connect path stops short of
    /// Analyzer.LoadHeatmapParamMatrices (WPF), see <see cref="DeviceRig.WithoutHeatmapImages"/>.
    /// </summary>
    public class SoleConnectorTests
    {
        /// <summary> Pressure only, as the app's record configuration hands it to the connector. </summary>
        private static RecordConfiguration PressureConfig()
        {
            // Only the first flag is on; the four 10s are passed unchanged to every test that uses
            // this configuration.
            return new RecordConfiguration(true, false, false, false, 10, 10, 10, 10);
        }

        /// <summary>
        /// Every device the scan reports is queued, and the test then checks that exactly one
        /// arrived: the left sole's advertisement is passed over.
        /// </summary>
        [Fact]
        public async Task ScanFindsTheRightSoleOnTheSetPortWithAnIdTheAppParses()
        {
            await using var rig = new DeviceRig();
            var found = new ConcurrentQueue<ISoleDevice>();
            var first = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The first callback completes first, so the wait below ends as soon as one sole has
            // been reported.
            Assert.True(await rig.Connector.StartScanningAsync(d => { found.Enqueue(d); first.TrySetResult(true); }, null));
            // the left sole advertises first, so it has been handled (and passed over) when the right one is found
            await Task.WhenAny(first.Task, Task.Delay(5000));

            // If nothing was found within five seconds, Assert.Single fails here instead of the
            // wait.
            var sole = Assert.Single(found);
            // The rig records the port given to ConnectionController.AdapterFactory, and the rig
            // sets the connector's PortName to COM7 in its constructor.
            Assert.Equal("COM7", rig.OpenedPort);
            Assert.Equal("S1RAABBCC", sole.Name);
            Assert.Equal(DongleStandIn.DongleStandIn.RightMac.Reverse(), sole.Address);
            // as SoleModel.OnSoleDiscovered checks a found sole
            Assert.Equal(sole.Name.Remove(0, 3), string.Concat(sole.Id.Split('-')[1].Split(':').Skip(3)).ToUpperInvariant());
        }

        [Fact]
        public async Task ConnectRunsTheBgapiStepsAndTheStatusGivesBatteryAndCharging()
        {
            await using var rig = new DeviceRig();
            rig.Dongle.BatteryRight = 81;
            rig.Dongle.BatteryLeft = 62;
            rig.Dongle.ChargingLeft = true;
            var connection = await rig.ConnectAsync();

            // Starts at the first 6/3 command, drops repeats and keeps six, so earlier scan
            // traffic and retried commands do not change the order being checked.
            var steps = rig.Dongle.Commands.SkipWhile(c => c != "6/3").Distinct().Take(6);
            Assert.Equal(new[] { "6/3", "4/1", "4/3", "4/4", "5/0", "4/5" }, steps);
            Assert.Equal(new[] { 2, 1, 1, 4, 7 }, connection.Device.FirmwareVersionRight);
            Assert.Equal(DongleStandIn.DongleStandIn.LeftMac, connection.Device.SecondaryAddress);
            // the library's log messages are text, not format strings
            rig.LibraryLog(DrariDex.LogSeverityLevel.LOG_WARNING, "unknown message type {0x1F}");

            // Runs after the log call above, so a failing log handler would stop the test before
            // the status check.
            var status = await connection.RequestStatusAsync();
            Assert.Equal(81, status.BatteryRight);
            Assert.Equal(62, status.BatteryLeft);
            Assert.False(status.IsChargingRight);
            Assert.True(status.IsChargingLeft);
            Assert.Equal(LeftSoleStatusEnum.SecondaryConnected, status.LeftSoleStatus);
        }

        /// <summary>
        /// Each case appends an optional sole_status field to the secondary's data: three codes map
        /// to SecondaryConnected, and leaving the field out gives Unknown.
        /// </summary>
        [Theory]
        [InlineData(",\"sole_status\":5", LeftSoleStatusEnum.SecondaryConnected)]
        [InlineData(",\"sole_status\":20", LeftSoleStatusEnum.SecondaryConnected)]
        [InlineData(",\"sole_status\":3", LeftSoleStatusEnum.SecondaryConnected)]
        [InlineData("", LeftSoleStatusEnum.Unknown)]
        public void StatusMapsTheSecondarySolesStatusCode(string soleStatus, LeftSoleStatusEnum expected)
        {
            var json = "{\"status_dataset\":{\"interaction_state\":1,\"status_data_primary\":{\"battery\":50,\"is_charging\":false},"
                + "\"status_data_secondary\":{\"battery\":40,\"is_charging\":false" + soleStatus + "}}}";
            // The first Read moves onto the opening brace and the second onto the status_dataset
            // property name, where AnalyzeStatusDataset starts reading.
            var reader = new JsonTextReader(new StringReader(json));
            reader.Read();
            reader.Read();

            Assert.Equal(expected, AnalyzeDataHelper.AnalyzeStatusDataset(reader, true).LeftSoleStatus);
        }

        [Fact]
        public async Task RecordingStartsAndStopsOnBothSoles()
        {
            await using var rig = new DeviceRig();
            var connection = await rig.ConnectAsync();
            var config = PressureConfig();

            // A started recording gives a non-null result.
            Assert.NotNull(await connection.StartRecordingAsync(config, null));
            var status = await connection.RequestRecordStatusAsync();
            // While recording, the recording check passes and the stopped check reports Recording.
            Assert.Equal(CheckRecordStateResult.OK, status.CheckRecordStateRecording(config));
            Assert.Equal(CheckRecordStateResult.Recording, status.CheckRecordStateStopped());

            await connection.StopRecordingAsync(config);
            status = await connection.RequestRecordStatusAsync();
            // After stopping, the stopped check reports DataAvailable.
            Assert.Equal(CheckRecordStateResult.DataAvailable, status.CheckRecordStateStopped());
        }

        [Fact]
        public async Task SyncHandsOverTheRecordingAsPressurePacketsOfBothSolesInTimeOrder()
        {
            await using var rig = new DeviceRig();
            var connection = await rig.ConnectAsync();
            var config = PressureConfig();
            await connection.StartRecordingAsync(config, null);
            await Task.Delay(300);
            await connection.StopRecordingAsync(config);

            await connection.StartDataCollectingAsync(config);
            // Holds the task of StopDataCollectingAsync rather than its result, so the callback
            // can return without awaiting the data.
            var collecting = new TaskCompletionSource<Task<IRecordData>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The finished callback asks for the data at once, as the app's FinishSyncState does, and returns only
            // when the connector asks the sole library for the files: they then arrive after the callback.
            await connection.StartSyncAsync(Guid.NewGuid(), null, () =>
            {
                // The collecting task is handed over before the callback blocks, so the test can
                // await it.
                collecting.TrySetResult(connection.StopDataCollectingAsync(config));
                // Blocks the finished callback until the proxy sees the file request, up to five
                // seconds; the result of Wait is not checked.
                rig.FilesAskedFor.Wait(5000);
            }, () => collecting.TrySetCanceled());
            // Fails if neither the finished nor the error callback ran within five seconds.
            Assert.Same(collecting.Task, await Task.WhenAny(collecting.Task, Task.Delay(5000)));
            // The outer await gives StopDataCollectingAsync's task, and the inner await gives the
            // collected record data.
            var data = await await collecting.Task;

            Assert.True(data.PressureData.Length >= 20 * 21);
            // The pressure data has to be whole 21-byte packets.
            Assert.Equal(0, data.PressureData.Length % 21);
            var packets = data.PressureData.Chunk(21).ToList();
            // Exactly half of the packets have both top bits of the first byte set, so the two
            // kinds of packet come in equal numbers.
            Assert.Equal(packets.Count / 2, packets.Count(p => (p[0] & 0xC0) == 0xC0));
            Assert.All(packets, p => Assert.Equal(0x80, p[0] & 0x80));
            // The time is the low six bits of byte 0 above bytes 1 to 4: for first bytes 0x81, 0,
            // 0, 0, 5 it is 1 << 32 plus 5, or 4294967301.
            var times = packets.Select(p => ((ulong)(p[0] & 0x3F) << 32) | (ulong)p[1] << 24 | (ulong)p[2] << 16 | (ulong)p[3] << 8 | p[4]).ToList();
            // Equal times are allowed, because OrderBy keeps equal elements in their order; a
            // packet earlier than its predecessor fails.
            Assert.Equal(times.OrderBy(t => t), times);
            Assert.Null(data.PressureCsvData);
        }

        [Fact]
        public async Task DiscardWaitsUntilTheLeftSoleHasErasedToo()
        {
            await using var rig = new DeviceRig();
            var connection = await rig.ConnectAsync();
            // Set after connecting, so only the discard's left-side erase is slowed to 300 ms.
            rig.Dongle.LeftEraseMs = 300;

            // The erased flag is checked right after this returns, so the discard must wait for
            // the slowed left erase.
            await connection.DiscardDataAsync();

            Assert.True(rig.Dongle.LeftErased);
        }

        [Fact]
        public async Task ConnectSucceedsWhenTheSecondaryInfoStaysUnanswered()
        {
            await using var rig = new DeviceRig();
            rig.Dongle.AnswersSecondaryInfo = false;

            var connection = await rig.ConnectAsync();

            // With no answer the secondary address stays six zero bytes, and status requests keep
            // working.
            Assert.Equal(new byte[6], connection.Device.SecondaryAddress);
            Assert.Equal(80, (await connection.RequestStatusAsync()).BatteryRight);
        }

        [Fact]
        public async Task LivePressureAndHeatmapReachTheirDelegatesForBothSoles()
        {
            await using var rig = new DeviceRig();
            var connection = await rig.ConnectAsync();
            var samples = new ConcurrentQueue<(bool right, int[] values)>();
            var heatmaps = new ConcurrentQueue<ISoleLiveHeatmapData>();
            var config = PressureConfig();
            // Stores a copy of the values, so the queue keeps each sample as it was delivered.
            config.pressureDelegate = (right, time, values) => samples.Enqueue((right, values.ToArray()));

            await connection.StartLiveHeatmapAsync(heatmaps.Enqueue, config);
            // Polls up to 50 times every 50 ms, about 2.5 seconds, and stops early once samples
            // and heatmaps from both sides have arrived.
            for (int i = 0; i < 50 && (samples.Select(s => s.right).Distinct().Count() < 2 || heatmaps.Select(h => h.IsPrimarySole).Distinct().Count() < 2); i++)
            {
                await Task.Delay(50);
            }
            await connection.StopLiveHeatmapAsync(config);

            Assert.Contains(samples, s => s.right);
            Assert.Contains(samples, s => !s.right);
            Assert.All(samples, s => Assert.Equal(12, s.values.Length));
            // Matches the 8 x 16 parameter matrices and the 8 * 16 * 4 byte buffers that
            // DeviceRig.WithoutHeatmapImages gives the library.
            Assert.Contains(heatmaps, h => h.IsPrimarySole && h.Width == 8 && h.Height == 16 && h.ImageBytes.Length == 8 * 16 * 4);
            Assert.Contains(heatmaps, h => !h.IsPrimarySole);
        }

        [Fact]
        public void ALiveReadingStillReachesTheDelegateAfterItThrewOnce()
        {
            // Built without the rig, so readings go straight into DelegatedDataReceived.
            var controller = new PressureDataController(new DeviceRig.NullLogger());
            var readings = new ConcurrentQueue<bool>();
            controller.SetDataCallback((right, time, values) =>
            {
                readings.Enqueue(right);
                // Throws only on the first reading, when the queue holds one entry.
                if (readings.Count == 1) throw new InvalidOperationException();
            });
            // A reading with sole_id 2, which the assertion below expects to reach the callback as
            // not right.
            string leftReading = "{\"sensor_dataset\":{\"sensor_data\":[1,2,3,4,5,6,7,8,9,10,11,12],\"sole_id\":2,\"timestamp\":40}}";

            // The callback's exception comes out of DelegatedDataReceived.
            Assert.Throws<InvalidOperationException>(() => controller.DelegatedDataReceived(leftReading));
            // The same controller still delivers the next reading after the exception.
            controller.DelegatedDataReceived(leftReading);

            Assert.Equal(new[] { false, false }, readings);
        }

        [Fact]
        public async Task DisconnectLeavesTheConnectorIdleWithoutReportingALoss()
        {
            await using var rig = new DeviceRig();
            bool lost = false;
            var connection = await rig.ConnectAsync(() => lost = true);

            await connection.DisconnectAsync();

            // Disconnecting ends with the 3/0 command.
            Assert.Equal("3/0", rig.Dongle.Commands.Last());
            Assert.False(lost);
            // A new scan finds the sole again, so the connector went back to idle.
            Assert.NotNull(await rig.ScanAsync());
        }

        [Fact]
        public async Task ALostConnectionIsReportedAndReestablished()
        {
            await using var rig = new DeviceRig();
            var lost = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var back = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var connection = await rig.ConnectAsync(() => lost.TrySetResult(true), () => back.TrySetResult(true));

            rig.Dongle.LoseConnection();

            // The loss must be reported within three seconds and the connection reestablished
            // within a further ten.
            Assert.Same(lost.Task, await Task.WhenAny(lost.Task, Task.Delay(3000)));
            Assert.Same(back.Task, await Task.WhenAny(back.Task, Task.Delay(10000)));
            // After reconnecting, the secondary sole shows as connected again.
            Assert.Equal(LeftSoleStatusEnum.SecondaryConnected, (await connection.RequestStatusAsync()).LeftSoleStatus);
        }
    }
}
