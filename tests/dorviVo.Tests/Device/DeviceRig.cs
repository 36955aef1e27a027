using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using dorviVo.SoleConnector.Controller;
using DrariDex;
using Xunit;
using Connector = dorviVo.SoleConnector.SoleConnector;

namespace dorviVo.Tests.Device
{
    /// <summary>
    /// The program's device chain as the app builds it (SoleConnector → BLEController → ConnectionController →
    /// BGLib), with the dongle stand-in handed in through ConnectionController.AdapterFactory.
    /// </summary>
    internal sealed class DeviceRig : IAsyncDisposable
    {
        public readonly DongleStandIn.DongleStandIn Dongle = new DongleStandIn.DongleStandIn();
        public readonly BLEController Ble;
        public readonly Connector Connector;
        public string OpenedPort;
        /// <summary> Set when the connector asks the sole library for the collected files. </summary>
        public readonly ManualResetEventSlim FilesAskedFor = new ManualResetEventSlim();
        private readonly IGarrovanInterfaceController mLibrary;
        /// <summary> The log callback that the connector handed to the sole library. </summary>
        public LogMessageDelegate LibraryLog => ((WithoutHeatmapImages)(object)mLibrary).LogMessage;

        public DeviceRig()
        {
            if (!SimpleIoc.Default.IsRegistered<ILogger>())
            {
                SimpleIoc.Default.Register<ILogger>(() => new NullLogger());
            }
            if (!SimpleIoc.Default.IsRegistered<IAppVariant>())
            {
                SimpleIoc.Default.Register<IAppVariant>(() => new dorviVo.App.Utils.AppVariant());
            }
            var log = new NullLogger();
            var connection = new ConnectionController(log) { AdapterFactory = port => { OpenedPort = port; return Dongle; } };
            mLibrary = WithoutHeatmapImages.Wrap(new GarrovanInterfaceController(log), FilesAskedFor);
            Ble = new BLEController(log, new AcceleratorDataController(log), new PressureDataController(log), new GyroDataController(log),
                new MagnDataController(log), mLibrary, connection);
            Connector = new Connector(Ble);
            Connector.PortName = "COM7";
        }

        public async Task<ISoleDevice> ScanAsync()
        {
            var found = new TaskCompletionSource<ISoleDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
            Assert.True(await Connector.StartScanningAsync(d => found.TrySetResult(d), null));
            Assert.Same(found.Task, await Task.WhenAny(found.Task, Task.Delay(5000)));
            return found.Task.Result;
        }

        public async Task<ISoleConnection> ConnectAsync(Action lost = null, Action established = null)
        {
            var device = await ScanAsync();
            await Connector.StopScanningAsync();
            return await Task.Run(() => Connector.Connect(device, lost, established, null));
        }

        /// <summary>
        /// Awaited, not waited on: a test continues inside the completion of the connector's last command, so
        /// blocking there would hold up the connector's command thread.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await Connector.ShutdownAsync();
            Ble.Dispose();
        }

        internal sealed class NullLogger : ILogger
        {
            public void Log(string message, LogTag tag) { }
            public void Log(string message, LogTag tag, LogLevel level) { }
            public void Dispose() { }
        }

        /// <summary>
        /// Forwards to the program's GarrovanInterfaceController, except that Initialize sets up the interface without
        /// loading the heatmap parameter images (Analyzer.LoadHeatmapParamMatrices needs WPF and System.Drawing):
        /// the heatmap gets flat 8 x 16 parameter matrices instead. It sets filesAskedFor when the files are asked for.
        /// </summary>
        public class WithoutHeatmapImages : DispatchProxy
        {
            private GarrovanInterfaceController mTarget;
            private ManualResetEventSlim mFilesAskedFor;
            public LogMessageDelegate LogMessage;

            public static IGarrovanInterfaceController Wrap(GarrovanInterfaceController target, ManualResetEventSlim filesAskedFor)
            {
                var proxy = Create<IGarrovanInterfaceController, WithoutHeatmapImages>();
                ((WithoutHeatmapImages)(object)proxy).mTarget = target;
                ((WithoutHeatmapImages)(object)proxy).mFilesAskedFor = filesAskedFor;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IGarrovanInterfaceController.StopCollectingAndUnsetFileDelegates))
                {
                    mFilesAskedFor.Set();
                }
                if (method.Name != nameof(IGarrovanInterfaceController.Initialize))
                {
                    try
                    {
                        return method.Invoke(mTarget, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
                var library = new GarrovanInterface();
                library.setSendDataDelegate((SendDataDelegate)args[0]);
                library.setDataReceivedDelegate((DataReceivedDelegate)args[1]);
                library.setSyncDataReceivedDelegate((SyncDataReceivedDelegate)args[2]);
                LogMessage = (LogMessageDelegate)args[3];
                library.setLogMessageDelegate(LogMessage);
                for (byte id = 0; id < 12; id++)
                {
                    library.setHeatmapParam(id, Enumerable.Repeat(0x80, 8 * 16).ToArray(), 8, 16, 0);
                }
                library.setHeatmapBuffer(1, new byte[8 * 16 * 4]);
                library.setHeatmapBuffer(2, new byte[8 * 16 * 4]);
                typeof(GarrovanInterfaceController).GetField("mGarrovanInterface", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mTarget, library);
                return null;
            }
        }
    }
}
