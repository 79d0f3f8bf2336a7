/*
 * Tests MaterialService against a local ResourceServer that serves the "data" folder copied beside
 * the test binaries. ServerFixture starts one server for the whole class, and each test instance
 * gets its own temporary library, thumbnail and resource folders. Every event the service raises
 * is appended to a list, and Last and Names read the newest one. Downloads finish asynchronously,
 * so the download tests register a progress callback and wait on it before asserting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MovieMaker.Bll;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;
using MovieMaker.Stubs;
using Xunit;

namespace MovieMaker.Core.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        private readonly ResourceServer _server;

        public ServerFixture()
        {
            // Binding to port 0 makes the OS pick a free port. The probe is stopped before the
            // server starts so the server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            // Files are served from the "data" folder under the test output directory, so the
            // expected names, counts and contents below come from that folder.
            _server = new ResourceServer(Path.Combine(AppContext.BaseDirectory, "data"), port);
            _server.Start();
        }

        public string Url { get; }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    public class OnlineResourceTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh GUID folder, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly List<MaterialEventEntity> _events = new List<MaterialEventEntity>();
        private readonly MaterialService _service;
        private readonly string _serverUrl;

        public OnlineResourceTests(ServerFixture server)
        {
            _serverUrl = server.Url;
            // Every local path lives under the per-test folder, so no downloaded file or library
            // entry leaks into another test.
            _service = new MaterialService(null, Path.Combine(_folder, "library.json"), Path.Combine(_folder, "thumbs"), Path.Combine(_folder, "resources"), server.Url);
            // Each MaterialEventEntity the service raises is recorded, and the assertions read the
            // newest one through Last.
            _service.MaterialEventHandler = _events.Add;
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private MaterialEventEntity Last => _events.Last();

        /// <summary>
        /// Formats each material as "CategoryPathName/DisplayName" joined by commas, for example
        /// "Music.Pop/Sunny Day,Music.Trending/Sunny Day".
        /// </summary>
        private string Names => string.Join(",", Last.Materials.Select(m => m.CategoryPathName + "/" + m.DisplayName));

        [Fact]
        public void LoadCategory_AnswersRootsWithChildrenAndCounts()
        {
            // Expects two roots: Music with 3 children and Sound Effects with 1. A child's
            // PathName joins parent and child with a dot, as in "Music.Trending".
            _service.LoadCategory(MaterialCategoryType.Audio);

            Assert.Equal(MaterialEventType.RefreshCategory, Last.Status);
            Assert.Equal(new[] { "Music", "Sound Effects" }, Last.Categories.Select(c => c.ToString()));
            Assert.Equal(new[] { 3, 1 }, Last.Categories.Select(c => c.Count));
            var children = Last.Categories[0].Children;
            Assert.Equal(new[] { "Pop", "Rock & Roll", "Trending" }, children.Select(c => c.CategoryName));
            Assert.All(children, c => Assert.Equal("Music", c.ParentCategoryName));
            Assert.Equal("Music.Trending", ((MovieMaker.Models.CustomerListBoxModel.MaterialModelCategory)children[2]).PathName);
        }

        [Fact]
        public void LoadCategoryItems_ListsEveryItemOfTheRootWithLocalThumbnails()
        {
            // The request uses the title type, but the event is expected to report Text. It lists
            // items from every child of "Titles": Category holds only the child name ("Simple"),
            // while CategoryPathName holds "Titles.Simple".
            _service.LoadCategoryItems(MaterialCategoryType.title, "Titles", "", "");

            Assert.Equal(MaterialCategoryType.Text, Last.Type);
            Assert.Equal("Titles.Simple/Plain Title,Titles.Trending/Bold Title", Names);
            Assert.Equal("Simple", Last.Materials[0].Category);
            Assert.All(Last.Materials, m => Assert.True(File.Exists(m.ThumImagePath)));
            Assert.All(Last.Materials, m => Assert.False(m.IsDownload));
        }

        [Fact]
        public void Search_MatchesAcrossRootsTrendingIncluded()
        {
            // Loading "Sound Effects" first shows that a non-empty search ignores the loaded root.
            // "SUNNY" matches case-insensitively in two Music children, while an empty query falls
            // back to the last loaded root's items.
            _service.LoadCategoryItems(MaterialCategoryType.Audio, "Sound Effects", "", "");

            _service.Search(MaterialCategoryType.Audio, "SUNNY", "", "");
            Assert.Equal("Music.Pop/Sunny Day,Music.Trending/Sunny Day", Names);

            _service.Search(MaterialCategoryType.Audio, "", "", "");
            Assert.Equal("Sound Effects.Nature/Rain", Names);
        }

        [Fact]
        public void Download_ReportsProgressAndKeepsTheFile()
        {
            var reports = new ConcurrentQueue<DownloadEventHandleModel>();
            var done = new ManualResetEventSlim();
            // The handler is registered under Filter, yet the download below uses LUTFilter, so
            // the test expects LUTFilter progress to reach the Filter handler.
            _service.SetDownloadProgress(ResourceTypes.Filter, r =>
            {
                // Copies the three fields at report time, so the queue keeps each report's values
                // as they were when it was raised.
                reports.Enqueue(new DownloadEventHandleModel { ProgressValue = r.ProgressValue, IsDownloading = r.IsDownloading, MaterialModel = r.MaterialModel });
                if (!r.IsDownloading) done.Set();
            });
            _service.LoadCategoryItems(MaterialCategoryType.Filter, "Color", "", "");
            var mono = Last.Materials.Single(m => m.DisplayName == "Mono");

            _service.Download(ResourceTypes.LUTFilter, new List<MaterialModel> { mono });

            // Wait returns false after 10 seconds without a finishing report, which fails the test
            // instead of hanging it.
            Assert.True(done.Wait(10000));
            Assert.Equal(0, reports.First().ProgressValue);
            Assert.True(reports.First().IsDownloading);
            Assert.Equal(100, reports.Last().ProgressValue);
            Assert.True(mono.IsDownload);
            Assert.Equal("placeholder Mono.cube\n", File.ReadAllText(mono.SourceFileAddress));

            // A fresh load must report the item as already downloaded, pointing at the same file,
            // so the downloaded state survives beyond the model object.
            _service.LoadCategoryItems(MaterialCategoryType.Filter, "Color", "", "");
            var again = Last.Materials.Single(m => m.DisplayName == "Mono");
            Assert.True(again.IsDownload);
            Assert.Equal(mono.SourceFileAddress, again.SourceFileAddress);
        }

        [Fact]
        public void Download_OfAnItemAskedTwiceWhileRunningRunsOnce()
        {
            var reports = new ConcurrentQueue<DownloadEventHandleModel>();
            var release = new ManualResetEventSlim();
            _service.SetDownloadProgress(ResourceTypes.Filter, r =>
            {
                reports.Enqueue(new DownloadEventHandleModel { ProgressValue = r.ProgressValue, IsDownloading = r.IsDownloading });
                // Blocks the download thread until release is set, so the first download is still
                // running when the second request arrives.
                release.Wait(10000);
            });
            _service.LoadCategoryItems(MaterialCategoryType.Filter, "Color", "", "");
            var first = Last.Materials.Single(m => m.DisplayName == "Mono");
            // A second load yields a separate MaterialModel instance for the same item, so
            // de-duplication cannot rely on object identity.
            _service.LoadCategoryItems(MaterialCategoryType.Filter, "Color", "", "");
            var second = Last.Materials.Single(m => m.DisplayName == "Mono");

            _service.Download(ResourceTypes.LUTFilter, new List<MaterialModel> { first });
            _service.Download(ResourceTypes.LUTFilter, new List<MaterialModel> { second });
            release.Set();

            // Waits up to 10 seconds for one finishing report, then allows 1 more second to prove
            // no second one appears, and that only one start report at progress 0 was made.
            Assert.True(SpinWait.SpinUntil(() => reports.Any(r => !r.IsDownloading), 10000));
            Assert.False(SpinWait.SpinUntil(() => reports.Count(r => !r.IsDownloading) > 1, 1000));
            Assert.Single(reports, r => r.IsDownloading && r.ProgressValue == 0);
            Assert.True(first.IsDownload);
            Assert.True(File.Exists(first.SourceFileAddress));
        }

        [Fact]
        public void Download_OfAMissingFileIsReportedAsFailed()
        {
            DownloadEventHandleModel last = null;
            var done = new ManualResetEventSlim();
            _service.SetDownloadProgress(ResourceTypes.Audio, r =>
            {
                if (!r.IsDownloading) { last = r; done.Set(); }
            });
            // Built by hand with a URL that the served folder does not contain, so the server
            // answers with an error.
            var gone = new MaterialModel { ID = "gone", MaterialDownLoadUrl = _serverUrl + "files/Audio/none.mp3" };

            _service.Download(ResourceTypes.Music, new List<MaterialModel> { gone });

            Assert.True(done.Wait(10000));
            // The failure report carries the model, which must stay marked as not downloaded.
            Assert.False(last.MaterialModel.IsDownload);
        }

        [Fact]
        public void LoadOnlineMaterialType_AnswersVersionsOrNullWithoutAServer()
        {
            // Seven types are expected; the audio type has version "2" and is flagged new, while
            // the text type is not.
            var types = _service.LoadOnlineMaterialType();
            var audio = types.Single(t => t.MaterialType == MaterialType.AudioMaterial);
            Assert.Equal("2", audio.Version);
            Assert.True(audio.IsNew);
            Assert.False(types.Single(t => t.MaterialType == MaterialType.TextMaterial).IsNew);
            Assert.Equal(7, types.Count);

            // Port 1 on loopback is expected to have no listener. The service must return null for
            // the types and raise exactly one event with no categories rather than throw.
            var offline = new MaterialService(null, Path.Combine(_folder, "library.json"), _folder, _folder, "http://127.0.0.1:1/");
            var events = new List<MaterialEventEntity>();
            offline.MaterialEventHandler = events.Add;
            Assert.Null(offline.LoadOnlineMaterialType());
            offline.LoadCategory(MaterialCategoryType.Audio);
            Assert.Empty(events.Single().Categories);
        }
    }
}
