using System.Threading;
using System.Threading.Tasks;

namespace CalroMex.Scripting
{
    public class ParallelBlock : ScriptBlock
    {
        public ScriptBlock Task1 { get; set; }
        public ScriptBlock Task2 { get; set; }

        /// <summary>
        /// 1: Complete when either task completes.  2: Complete when both task complete
        /// </summary>
        public byte TasksToWaitFor { get; set; }

        public ParallelBlock()
        {
            TasksToWaitFor = 1;
        }

        public override async Task Execute(System.Guid? deviceId, CancellationToken cancellationToken)
        {
            // The children get their own token so the first one to finish can stop the other
            // without cancelling the caller's token.
            var parallelCancelSource = new CancellationTokenSource();
            var parallelCancelToken = parallelCancelSource.Token;
            var task1 = Task1.Execute(deviceId, parallelCancelToken);
            var task2 = Task2.Execute(deviceId, parallelCancelToken);

            // Caller cancellation is passed on to both children until this method returns and the
            // registration is disposed.
            using var registration = cancellationToken.Register(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                    parallelCancelSource.Cancel();
            });

            // Any value other than 1 waits for both tasks.
            if (this.TasksToWaitFor == 1)
            {
                var first = await Task.WhenAny(task1, task2);
                // In "either" mode the unfinished task is cancelled; awaiting the first task
                // rethrows its exception if it faulted.
                parallelCancelSource.Cancel();
                await first;
            }
            else
            {
                await Task.WhenAll(task1, task2);
            }
        }
    }
}
