/*
 * Runs queued jobs one at a time in the order they were added, on a single background thread
 * started by the constructor. AddTask can be called from any thread and does not wait, because the
 * queue is unbounded. The worker blocks while the queue is empty. A job that throws is logged by
 * name and the worker moves on to the next.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using MovieMaker.AutoTaskService.Interfaces;
using MovieMaker.AutoTaskService.Tasks;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.AutoTaskService
{
    /// <summary>
    /// Runs queued tasks one after another, in the order queued, on one background thread. A task
    /// that throws is logged and the next one runs.
    /// </summary>
    public class AutoTaskJobService : IAutoTaskJobService
    {
        /// <summary>
        /// With no collection given, BlockingCollection uses a ConcurrentQueue, which gives
        /// first-in, first-out order.
        /// </summary>
        private readonly BlockingCollection<IQueueTask> _tasks = new BlockingCollection<IQueueTask>();
        private readonly ILog _logger;

        public AutoTaskJobService(ILog logger)
        {
            _logger = logger;
            // As a background thread it does not keep the process alive, and jobs still queued at
            // exit are not run. One thread is started per instance.
            new Thread(Run) { IsBackground = true, Name = "AutoTaskJobService" }.Start();
        }

        public void AddTask(IQueueTask task)
        {
            _tasks.Add(task);
        }

        private void Run()
        {
            // GetConsumingEnumerable removes each job as it is taken and blocks while the queue is
            // empty. Nothing completes the collection, so this loop runs for the life of the
            // process.
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                try
                {
                    task.Execute();
                }
                catch (Exception ex)
                {
                    _logger?.Log(LogType.Error, "Queued task failed: " + task.Name, ex);
                }
            }
        }
    }
}

namespace MovieMaker.AutoTaskService.Interfaces
{
    public interface IAutoTaskJobService
    {
        void AddTask(IQueueTask task);
    }
}

namespace MovieMaker.AutoTaskService.Tasks
{
    public interface IQueueTask
    {
        string Name { get; }

        void Execute();
    }

    /// <summary>
    /// A job that runs action(parameter), then the callback.
    /// </summary>
    public class QueueTask<T> : IQueueTask
    {
        private readonly Action<T> _action;
        private readonly T _parameter;
        private readonly Action _callback;

        public QueueTask(Action<T> action, T parameter, string name, Action callback)
        {
            _action = action;
            _parameter = parameter;
            Name = name;
            _callback = callback;
        }

        public string Name { get; }

        public void Execute()
        {
            // The callback runs only after the action returns; if the action throws, the callback
            // is skipped and the exception goes to the worker's catch.
            _action(_parameter);
            _callback?.Invoke();
        }
    }
}
