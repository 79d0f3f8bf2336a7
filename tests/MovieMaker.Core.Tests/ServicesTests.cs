/*
 * Unit tests for string translation, translation-bound view models, JSON-backed user settings, a
 * serial task queue and a delayed event queue. ListLog captures log lines in a concurrent queue
 * because the task service may log from its own thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Threading;
using MovieMaker.AutoTaskService;
using MovieMaker.AutoTaskService.Tasks;
using MovieMaker.Common.Base;
using MovieMaker.Config;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model;
using MovieMaker.Translation;
using Xunit;

namespace MovieMaker.Core.Tests
{
    public class ServicesTests
    {
        private class ListLog : ILog
        {
            public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

            public void Log(LogType type, string message, Exception ex = null)
            {
                Lines.Enqueue($"{type} {message} {ex?.Message}");
            }
        }

        [Fact]
        public void Translation_FormatsArgumentsAndReturnsUnknownKeys()
        {
            // Registers the string table embedded in this test assembly. "Test_Import_Error" maps
            // to "Not imported:{0}{1}", so the arguments "\n" and "a.mp4" give "Not
            // imported:\na.mp4".
            LanguageExtend.Register(new ResourceManager("MovieMaker.Core.Tests.Strings", typeof(ServicesTests).Assembly));

            Assert.Equal("Not imported:\na.mp4", LanguageExtend._T("Test_Import_Error", "\n", "a.mp4"));
            // A key with no entry comes back unchanged rather than as null or an error.
            Assert.Equal("No_Such_Key", "No_Such_Key"._T());
        }

        private class TranslatedViewModel : TranslationViewModel
        {
            [Translation("Test_Import_Error")]
            public string Message { get; private set; }
        }

        [Fact]
        public void TranslationViewModel_FillsKeyedPropertiesAndRaisesThemOnLanguageChange()
        {
            LanguageExtend.Register(new ResourceManager("MovieMaker.Core.Tests.Strings", typeof(ServicesTests).Assembly));
            var viewModel = new TranslatedViewModel();
            var raised = new List<string>();
            viewModel.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Changing the language refills the property with the raw template (no arguments) and
            // raises PropertyChanged with its name.
            LanguageExtend.SetLanguage(System.Globalization.CultureInfo.InvariantCulture);

            Assert.Equal("Not imported:{0}{1}", viewModel.Message);
            Assert.Contains("Message", raised);
        }

        [Fact]
        public void UserConfig_KeepsValuesAcrossInstances()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // One instance writes the value and a second instance reads it, so the value must have
            // been persisted to the file.
            new UserConfig(file).Set("MaterialSortConfig", new MaterialSortConfig { SortField = "Time", SortWay = "Descending" });

            var reloaded = new UserConfig(file);
            Assert.Equal("Descending", reloaded.Get<MaterialSortConfig>("MaterialSortConfig").SortWay);
            // A missing key yields the type's default: null for a class and false for bool.
            Assert.Null(reloaded.Get<MaterialSortConfig>("Unknown"));
            Assert.False(reloaded.Get<bool>("Unknown"));
            File.Delete(file);
        }

        [Fact]
        public void TaskQueue_RunsInOrderAndGoesOnAfterAFailure()
        {
            var log = new ListLog();
            var service = new AutoTaskJobService(log);
            var done = new List<int>();
            var finished = new ManualResetEventSlim();

            // Tasks run in the order added. The last argument is a callback run after the task, so
            // finished fires once the third task is done.
            service.AddTask(new QueueTask<int>(done.Add, 1, "first", null));
            // The thrown exception must be logged with the task name and message, and the queue
            // must still run the third task.
            service.AddTask(new QueueTask<int>(i => throw new InvalidOperationException("broken"), 2, "second", null));
            service.AddTask(new QueueTask<int>(done.Add, 3, "third", finished.Set));

            Assert.True(finished.Wait(5000));
            Assert.Equal(new[] { 1, 3 }, done);
            Assert.Contains(log.Lines, l => l.Contains("second") && l.Contains("broken"));
        }

        [Fact]
        public void EventQueue_RunsOnceAfterTheLastCallAndNotAfterClear()
        {
            var calls = new ConcurrentQueue<object>();
            var fired = new SemaphoreSlim(0);
            // Calls are delayed by 100 ms, and only the last argument within that delay is
            // delivered: "first" and "second" produce one call with "second".
            var queue = new EventQueue((sender, arg) => { calls.Enqueue(arg); fired.Release(); }, 100);

            queue.OnHandler(this, "first");
            queue.OnHandler(this, "second");
            Assert.True(fired.Wait(5000));
            queue.OnHandler(this, "cleared");
            // Clear drops the pending "cleared" call, so no second call occurs within the next
            // second.
            queue.Clear();

            Assert.False(fired.Wait(1000));
            Assert.Equal(new object[] { "second" }, calls);
        }
    }
}
