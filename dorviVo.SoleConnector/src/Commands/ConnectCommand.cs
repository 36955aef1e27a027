/*
 * Pairs a port name and a target device with a task the caller awaits. Whoever handles the command
 * settles that task once, by completing, failing or rejecting it.
 */
using System;
using System.Threading.Tasks;
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector.Commands
{
    internal class ConnectCommand : BaseCommand
    {
        public string PortName { get; }
        public ISoleDevice Device { get; }

        public Task CompletionTask { get { return mCompletionSource.Task; } }

        private TaskCompletionSource<object> mCompletionSource = new TaskCompletionSource<object>();

        public ConnectCommand(string portName, ISoleDevice device)
        {
            PortName = portName;
            Device = device;
        }

        /// <summary>
        /// After rejection, an awaiting caller gets a TaskCanceledException. Because Try methods
        /// are used, any settle call after the first outcome is ignored.
        /// </summary>
        public override void SetRejected()
        {
            base.SetRejected();
            mCompletionSource.TrySetCanceled();
        }

        /// <summary>
        /// The exception passed in here is rethrown to whoever awaits CompletionTask.
        /// </summary>
        public void SetException(Exception ex)
        {
            mCompletionSource.TrySetException(ex);
        }

        public void SetCompleted()
        {
            mCompletionSource.TrySetResult(null);
        }
    }
}
