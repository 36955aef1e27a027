using System;
using Communicator.Request;
using Communicator.Response;

namespace Communicator.Command
{
    /// <summary>
    /// Runs a request on the default action's worker and hands its response to the callback, exactly once.
    /// </summary>
    public class RequestCommand
    {
        public enum RunType
        {
            Delegate
        }

        private readonly IRequestDecorator mRequest;
        private readonly Action<IResponse> mCallback;

        public RequestCommand(RunType runType, IRequestDecorator request, Action<IResponse> callback)
        {
            mRequest = request;
            mCallback = callback;
        }

        public void Execute()
        {
            Action.ActionManager.Instance.GetAction("default").Enqueue(() =>
            {
                IResponse response = null;
                try
                {
                    response = mRequest.ProcessRequest();
                }
                catch (Exception)
                {
                }
                // A request that threw or gave nothing ends as not run (code 1, unknown error).
                response = response ?? new BaseResponse(new ResponseState(ResponseState.CompletionType.failure, 1));
                System.Threading.ThreadPool.QueueUserWorkItem(_ => mCallback(response));
            });
        }
    }
}
