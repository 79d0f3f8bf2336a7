/*
 * Exercises MaterialService on a media library kept in a fresh temporary folder. Each test imports
 * small files whose content is their own name and whose write time is set by a day argument, then
 * calls the service and checks the last event it raised. The service reports results only through
 * MaterialEventHandler, which appends to _events, so Last, Names and Count all read the most
 * recent event's materials and category counts. Dispose deletes the folder together with the
 * library file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MovieMaker.Bll;
using MovieMaker.Models;
using MovieMaker.Models.OperationFlow;
using Xunit;

namespace MovieMaker.Core.Tests
{
    public class MediaLibraryTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder is made per instance. xUnit creates a new instance for each test, so
        /// no two tests share a library.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly List<MaterialEventEntity> _events = new List<MaterialEventEntity>();
        private readonly MaterialService _service;

        public MediaLibraryTests()
        {
            Directory.CreateDirectory(_folder);
            _service = NewService();
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private string LibraryFile => Path.Combine(_folder, "library.json");

        private MaterialService NewService()
        {
            // A second service built over the same LibraryFile reads what an earlier one saved,
            // which ImportDeleteAndSave_AreKeptInTheLibraryFile relies on.
            var service = new MaterialService(null, LibraryFile, _folder, _folder, "http://127.0.0.1:1/");
            // Every event is appended, and the assertions read only the last one.
            service.MaterialEventHandler = _events.Add;
            return service;
        }

        /// <summary>
        /// Imports a file of the folder, written with the given time.
        /// </summary>
        private MaterialModel Import(string name, string category, int day)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, name);
            // The day sets the order used by the Time sort. In ImportThree, c.mp3 (day 1), a.png
            // (day 2) and b.mp4 (day 3) sort ascending as c, a, b.
            File.SetLastWriteTime(path, new DateTime(2026, 1, day));
            var material = new MaterialModel { ID = name, DisplayName = name, Category = category, SourceFileAddress = path };
            // ImportMaterial answers true for an ID not yet in the library.
            Assert.True(_service.ImportMaterial(material));
            return material;
        }

        private void ImportThree()
        {
            // The import order b, c, a differs from both name order and time order, so each sort's
            // result can be told apart from the unsorted list.
            Import("b.mp4", "Videos", 3);
            Import("c.mp3", "Music", 1);
            Import("a.png", "Pictures", 2);
        }

        private MaterialEventEntity Last => _events.Last();

        private string Names => string.Join(",", Last.Materials.Select(m => m.DisplayName));

        /// <summary>
        /// Single throws when the category is missing or appears twice in the last event.
        /// </summary>
        private int Count(string category) => Last.Categories.Single(c => c.CategoryName == category).Count;

        [Fact]
        public void LoadCategory_AnswersTheFourCategoriesWithCounts()
        {
            ImportThree();
            Import("d.mov", "Videos", 4);

            _service.LoadCategory(MaterialCategoryType.Media);

            Assert.Equal(MaterialEventType.RefreshCategory, Last.Status);
            // "My Album" comes first and counts every item: 4 = 2 videos + 1 song + 1 picture.
            Assert.Equal(new[] { "My Album", "Videos", "Music", "Pictures" }, Last.Categories.Select(c => c.CategoryName));
            Assert.True(Last.Categories[0].Default);
            Assert.Equal(new[] { 4, 2, 1, 1 }, Last.Categories.Select(c => c.Count));
        }

        [Fact]
        public void LoadCategoryItems_ListsACategorySortedEachWay()
        {
            ImportThree();

            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", null, null);
            // With null sort arguments the items keep their import order.
            Assert.Equal("b.mp4,c.mp3,a.png", Names);
            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", "Name", "Ascending");
            Assert.Equal("a.png,b.mp4,c.mp3", Names);
            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", "Name", "Descending");
            Assert.Equal("c.mp3,b.mp4,a.png", Names);
            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", "Type", "Ascending");
            // Type order puts the song before the picture before the video. That is not the
            // alphabetical order of the extensions (mp3, mp4, png).
            Assert.Equal("c.mp3,a.png,b.mp4", Names);
            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", "Time", "Ascending");
            Assert.Equal("c.mp3,a.png,b.mp4", Names);
            // Sort takes no category, so it re-sorts "My Album", the category loaded last.
            _service.Sort(MaterialCategoryType.Media, "Time", "Descending");
            Assert.Equal("b.mp4,a.png,c.mp3", Names);

            _service.LoadCategoryItems(MaterialCategoryType.Media, "Music", "Name", "Ascending");
            Assert.Equal("c.mp3", Names);
            Assert.Equal("Music", Last.CategoryName);
        }

        [Fact]
        public void Search_MatchesNamesAcrossTheLibraryWithCounts()
        {
            Import("Holiday.mp4", "Videos", 1);
            Import("holiday song.mp3", "Music", 1);
            Import("Holiday.png", "Pictures", 1);
            Import("Beach.png", "Pictures", 1);
            _service.LoadCategoryItems(MaterialCategoryType.Media, "Pictures", "Name", "Ascending");

            // The match ignores case. Only Holiday.png is listed because Pictures is the current
            // category, yet the counts cover the whole library: three matches in My Album and one
            // in each other category.
            _service.Search(MaterialCategoryType.Media, "HOLIDAY", "Name", "Ascending");
            Assert.Equal("Holiday.png", Names);
            Assert.Equal(new[] { 3, 1, 1, 1 }, Last.Categories.Select(c => c.Count));

            _service.Search(MaterialCategoryType.Media, "nothing", "Name", "Ascending");
            Assert.Empty(Last.Materials);
            Assert.Equal(0, Count("My Album"));

            // An empty search text brings back the whole Pictures list.
            _service.Search(MaterialCategoryType.Media, "", "Name", "Ascending");
            Assert.Equal("Beach.png,Holiday.png", Names);

            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", "Name", "Ascending");
            _service.Search(MaterialCategoryType.Media, "holiday", "Name", "Ascending");
            // Here "holiday song.mp3" comes before "Holiday.mp4", which ordinal order would
            // reverse. The result sorts as if case were ignored: at the eighth character, the
            // space comes before the dot.
            Assert.Equal("holiday song.mp3,Holiday.mp4,Holiday.png", Names);
        }

        [Fact]
        public void DeleteThenSort_KeepsTheDeletedOutAndCountsAgain()
        {
            ImportThree();
            Import("d.mov", "Videos", 4);
            _service.LoadCategoryItems(MaterialCategoryType.Media, "My Album", "Name", "Ascending");

            _service.DeleteMaterial(Last.Materials.Where(m => m.ID == "b.mp4").ToList());
            _service.Sort(MaterialCategoryType.Media, "Name", "Descending");
            // After b.mp4 is deleted, d.mov is the only video left, which gives the counts 3, 1,
            // 1, 1.
            Assert.Equal("d.mov,c.mp3,a.png", Names);
            Assert.Equal(new[] { 3, 1, 1, 1 }, Last.Categories.Select(c => c.Count));

            // With b.mp4 gone, ".mp" matches only c.mp3.
            _service.Search(MaterialCategoryType.Media, ".mp", "Name", "Ascending");
            _service.DeleteMaterial(Last.Materials.ToList());
            _service.Sort(MaterialCategoryType.Media, "Name", "Ascending");
            Assert.Empty(Last.Materials);
            // Sort keeps the last search text in force. With the only ".mp" match deleted, the
            // list and every count are zero, though d.mov and a.png remain in the library.
            Assert.Equal(new[] { 0, 0, 0, 0 }, Last.Categories.Select(c => c.Count));
        }

        [Fact]
        public void ImportDeleteAndSave_AreKeptInTheLibraryFile()
        {
            var video = Import("a.mp4", "Videos", 1);
            var song = Import("b.mp3", "Music", 1);
            // An ID already in the library is refused.
            Assert.False(_service.ImportMaterial(new MaterialModel { ID = "a.mp4", Category = "Videos" }));

            _service.DeleteMaterial(new List<MaterialModel> { song });
            video.DisplayName = "renamed";
            _service.SaveMaterial(new List<MaterialModel> { video }, null);

            // A fresh service reads the library file, so the new display name and the deletion
            // both survive.
            NewService().LoadCategoryItems(MaterialCategoryType.Media, "My Album", null, null);
            Assert.Equal("renamed", Names);
            Assert.Equal(0, Count("Music"));
        }

        [Fact]
        public void MissingFile_IsListedAsNotFound()
        {
            var video = Import("a.mp4", "Videos", 1);
            // The library entry stays after its file is removed from disk.
            File.Delete(video.SourceFileAddress);

            _service.LoadCategoryItems(MaterialCategoryType.Media, "Videos", null, null);

            Assert.True(Last.Materials.Single().IsNotFound);
        }

        [Fact]
        public void FilterImportMaterial_FindsProjectEntriesAndEarlierImports()
        {
            var video = Import("a.mp4", "Videos", 1);
            var song = Import("b.mp3", "Music", 1);
            _service.DeleteMaterial(new List<MaterialModel> { song });

            // The three paths are one still in the library, one deleted from it and one never
            // imported.
            var result = _service.FilterImportMaterial(new List<string> { video.SourceFileAddress, song.SourceFileAddress, "other.png" });

            Assert.Equal("a.mp4", result.ProjectMaterials.Single().ID);
            // ImportMaterials also holds the deleted song, while ProjectMaterials holds only the
            // entry still in the library. other.png appears in neither, and the IDs are ordered
            // before comparing because the test does not fix the result's order.
            Assert.Equal(new[] { "a.mp4", "b.mp3" }, result.ImportMaterials.Select(m => m.ID).OrderBy(id => id));
        }
    }
}
