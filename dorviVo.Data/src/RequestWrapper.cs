/*
 * Adapts the callback-style RequestCommand to the Task model by completing a TaskCompletionSource
 * from inside the command's delegate.
 */
using System;
using System.Threading.Tasks;
using Communicator.Command;
using Communicator.Response;

namespace dorviVo.Data
{
    public static class RequestWrapper
    {
        /// <summary>
        /// Runs the command asynchronous.
        /// </summary>
        /// <returns>The command asynchronous.</returns>
        /// <param name="request">Request.</param>
        public static Task<IResponse> RunCommandAsync(Communicator.Request.IRequestDecorator request)
        {
            // The completion source carries the callback's outcome to the returned task, which is
            // what the caller awaits.
            var completion = new TaskCompletionSource<IResponse>();
            var command = new RequestCommand(RequestCommand.RunType.Delegate, request, (response) =>
            {
                // Every completion type other than success cancels the task, so awaiting it throws
                // TaskCanceledException instead of returning a response.
                if (response.State.Completion == ResponseState.CompletionType.success)
                    completion.SetResult(response);
                else
                    completion.SetCanceled();
                if (response.State.Code != 0 && response.State.Completion != ResponseState.CompletionType.success)
                    completion.TrySetCanceled();
            });
            command.Execute();
            // The task is returned right after Execute and finishes whenever the delegate runs.
            return completion.Task;
        }
    }
}
