using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// One run of an analyzer task: waits for the runs of the tasks it depends on, then for the configured delay
    /// and a free worker of the pool, and executes the task.
    /// </summary>
    public class AnalyzerTaskExecution : IDisposable
    {
        private readonly AnalyzerTaskBase _task;
        private readonly AnalyzerTaskExecutionOptions _options;
        private readonly Semaphore _workerPool;
        private readonly int _delayMs;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <param name="workerPool">Limits how many tasks run at once; null runs without a limit.</param>
        public AnalyzerTaskExecution(AnalyzerTaskBase task, AnalyzerTaskExecutionOptions options, Semaphore workerPool, int delayMs)
        {
            if (task == null) throw new ArgumentNullException("task");

            _task = task;
            _options = options;
            _workerPool = workerPool;
            _delayMs = delayMs;
            TaskExecution = new Task(Run);
        }

        public string Id { get { return _task.Id; } }

        /// <summary>
        /// The run; it completes when the task has executed, failed or been cancelled.
        /// </summary>
        public Task TaskExecution { get; private set; }

        public void StartTaskEx()
        {
            TaskExecution.Start();
        }

        public void TryCancelTaskExecution()
        {
            _cancellation.Cancel();
        }

        public void Dispose()
        {
            _cancellation.Dispose();
        }

        private void Run()
        {
            var logger = _options.Logger;
            try
            {
                var dependencies = _task.Dependencies.Select(d => AnalyzerTaskScheduler.Instance.GetTaskExecution(d).TaskExecution).ToArray();
                Task.WaitAll(dependencies);

                if (_delayMs > 0 && _cancellation.Token.WaitHandle.WaitOne(_delayMs))
                {
                    logger.Log(SvcLogger.LogLevel.Info, "Task cancelled: " + Id);
                    return;
                }

                if (_workerPool != null)
                {
                    _workerPool.WaitOne();
                }
                try
                {
                    if (_cancellation.IsCancellationRequested)
                    {
                        logger.Log(SvcLogger.LogLevel.Info, "Task cancelled: " + Id);
                        return;
                    }

                    logger.Log(SvcLogger.LogLevel.Info, "Task started: " + Id);
                    _task.Logger = logger;
                    _task.Execute(_options);
                    logger.Log(SvcLogger.LogLevel.Info, "Task completed: " + Id);
                }
                finally
                {
                    if (_workerPool != null)
                    {
                        _workerPool.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "Task failed: " + Id + ". Details: " + ex);
            }
        }
    }
}
