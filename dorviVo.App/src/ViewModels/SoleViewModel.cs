/*
 * Presents one sole device as a bindable entry whose ConnectionState and Name follow the shared
 * SoleModel, with commands to connect to it or disconnect. OnResumeAsync subscribes this instance
 * to the model's device and connection-state events, and OnSuspendAsync removes both, so the two
 * calls must be paired. Every event leads to OnSoleOrConnectionChanged, which matches the model's
 * device to this one by formatted address. On a match it copies the model's displayed state;
 * otherwise it falls back to Disconnected. Both commands resolve their services from SimpleIoc and
 * run inside StateManager busy mode.
 */
using GalaSoft.MvvmLight.CommandWpf;
using dorviVo.App.Models;
using dorviVo.Base;
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace dorviVo.App.ViewModels
{
    using Utils.StateManager;
    using SimpleIoc = GalaSoft.MvvmLight.Ioc.SimpleIoc;
    using Resx = Properties.Resources;

    class SoleViewModel: BaseViewModel
    {
        /* Fields */
        private const int CONNECT_RETRY_COUNT = 3;
        private ILogger mLogger;
        private SoleConnectionState mConnectionState;
        private string mName;
        private ICommand mConnectCommand;
        private ICommand mDisconnectCommand;

        /* Properties */
        public ISoleDevice Device { get; }

        /* C'tors and Dtor */
        public SoleViewModel(ISoleDevice device): base()
        {
            Device = device;
            ConnectionState = SoleConnectionState.Disconnected;
            Name = device.Name;
            // Assigned after ConnectionState is first set, so that first set runs with mLogger
            // still null; the null-conditional call in the setter lets it pass without logging.
            mLogger = SimpleIoc.Default.GetInstance<ILogger>();
        }

        /* Methods */
        public override async Task OnResumeAsync()
        {
            var sole = SimpleIoc.Default.GetInstance<SoleModel>();

            // Both handlers ignore their argument and reread the whole SoleModel state, so either
            // event gives the same full refresh; this instance is the recipient key that
            // Unregister uses.
            sole.SoleDeviceEvent.Register(
                this,
                (d) => OnSoleOrConnectionChanged()
            );
            sole.ConnectionStateEvent.Register(
                this,
                (c) => OnSoleOrConnectionChanged()
            );
        }

        public override async Task OnSuspendAsync()
        {
            var sole = SimpleIoc.Default.GetInstance<SoleModel>();

            // Unregistering by recipient drops both handlers added in OnResumeAsync, so a
            // suspended entry stops updating.
            sole.SoleDeviceEvent.Unregister(this);
            sole.ConnectionStateEvent.Unregister(this);
        }

        private void OnSoleOrConnectionChanged()
        {
            var sole = SimpleIoc.Default.GetInstance<SoleModel>();

            // Because of the null-conditionals, a model with no device and an entry with a device
            // compare unequal and fall to Disconnected, while two nulls compare equal.
            if (sole.SoleDevice?.GetFormattedAddress() != Device?.GetFormattedAddress())
            {
                // This ViewModel instance is displaying an obsolete devices,
                // not the one just having connected.
                // Clear our state so that the SOLE view is created from scratch ...
                ConnectionState = SoleConnectionState.Disconnected;
            }
            else
            {
                // This ViewModel instance is displaying the device
                // that just connected. Update ConnectionState
                // (which may not have changed at all, so no need to check)
                ConnectionState = sole.DisplayedConnectionState;
            }

            // Update our Name to accompany connecting/reconnecting states
            if (ConnectionState == SoleConnectionState.Connecting)
            {
                // The suffix is always appended to Device.Name, never to the current Name, so
                // repeated events cannot stack suffixes; moving from Connecting to Connected
                // resets Name to the plain device name.
                Name = Device.Name + Resx.Settings_SoleConnect;
            }
            else if (ConnectionState == SoleConnectionState.Reconnecting)
            {
                Name = Device.Name + Resx.Settings_SoleReconnect;
            }
            else
            {
                Name = Device.Name;
            }
        }

        /* Properties */
        public SoleConnectionState ConnectionState
        {
            get => mConnectionState;
            set
            {
                // Returning early on equal values means a repeated state from the model produces
                // no log line and no PropertyChanged.
                if(mConnectionState == value)
                {
                    return;
                }
                string currentText = Enum.GetName(typeof(SoleConnectionState), mConnectionState);
                string nextText = Enum.GetName(typeof(SoleConnectionState), value);
                mLogger?.Log($"**** Connection changed from {currentText} to {nextText}", LogTag.Device);
                mConnectionState = value;
                RaisePropertyChanged(nameof(ConnectionState));
            }
        }

        public string Name
        {
            get => mName;
            set
            {
                if(mName == value)
                {
                    return;
                }
                mName = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public ICommand ConnectCommand
        {
            get => mConnectCommand = mConnectCommand ?? new RelayCommand(() =>
            {
                HandleExceptions(async () =>
                {
                    var sm = SimpleIoc.Default.GetInstance<StateManager>();
                    var som = SimpleIoc.Default.GetInstance<SoleModel>();
                    // Disposing the returned object ends busy mode when the block exits, which
                    // also happens when the last connect attempt rethrows.
                    using (await sm.EnterBusyModeAsync().ConfigureAwait(true))
                    {
                        // Disconnect may have failed on the Settings page,
                        // but it also might have thrown an exception before the main disconnect
                        // even started, leaving the Sole in its old connected state.
                        // Therefore it makes sense to switch state ...
                        await som.DisconnectAsync(false, true).ConfigureAwait(false);

                        // ...and try to reconnect as often as we are told.
                        for (int count = 0; ; count++)
                        {
                            try
                            {
                                await som.ConnectAsync(Device).ConfigureAwait(false);
                                break;
                            }
                            catch
                            {
                                // Every exception type is caught. Failures at counts 0 and 1 are
                                // swallowed and the loop tries again. The failure at count 2
                                // (CONNECT_RETRY_COUNT - 1) is rethrown out of the lambda given to
                                // HandleExceptions, and a success at any count breaks out.
                                if (count >= CONNECT_RETRY_COUNT - 1)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                });
            });
        }

        public ICommand DisconnectCommand
        {
            get => mDisconnectCommand = mDisconnectCommand ?? new RelayCommand(() =>
            {
                HandleExceptions(async () =>
                {
                    var soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
                    using (await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync().ConfigureAwait(true))
                    {
                        // Unlike ConnectCommand, which passes false as the first argument, this
                        // passes true, and it makes a single attempt with no retry.
                        await soleModel.DisconnectAsync(true, true).ConfigureAwait(false);
                    }
                });
            });
        }
    }
}
