/*
 * Keeps the media library as two lists loaded from one JSON file. _materials holds one entry per
 * ID, and _imported holds the latest model per source file. Every change happens under
 * _libraryLock and rewrites the whole file. The last category, search text and listing sent to the
 * panel are remembered, so Sort can reorder what is shown and Search can stay within the selected
 * category. Results go out through Raise after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Bll
{
    /// <summary>
    /// The media library: the project's imported files, and every model imported before, kept in
    /// one JSON file.
    /// </summary>
    public partial class MaterialService
    {
        /// <summary>
        /// No material's Category is this value, so the filters treat it as "every category".
        /// </summary>
        public const string AllCategory = "My Album";

        private readonly string _libraryFile;
        private readonly object _libraryLock = new object();
        private List<MaterialModel> _materials;
        private List<MaterialModel> _imported;
        private string _lastCategory = AllCategory;
        /// <summary>
        /// The list the panel was last sent. Sort reorders it and DeleteMaterial removes from it,
        /// so both work on what is shown.
        /// </summary>
        private List<MaterialModel> _lastListing = new List<MaterialModel>();
        private string _lastSearch;

        private class LibraryData
        {
            public List<MaterialModel> Materials { get; set; } = new List<MaterialModel>();

            public List<MaterialModel> Imported { get; set; } = new List<MaterialModel>();
        }

        private void LoadLibrary()
        {
            // A missing file gives an empty library. A list absent from the JSON keeps its
            // initializer, so it is empty rather than null.
            var data = File.Exists(_libraryFile) ? JsonSerializer.Deserialize<LibraryData>(File.ReadAllText(_libraryFile)) : new LibraryData();
            _materials = data.Materials;
            _imported = data.Imported;
        }

        private void WriteLibrary()
        {
            // GetFullPath makes a bare file name resolve to the working directory, not an empty
            // directory name.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_libraryFile)));
            File.WriteAllText(_libraryFile, JsonSerializer.Serialize(new LibraryData { Materials = _materials, Imported = _imported }));
        }

        /// <summary>
        /// Adds the model; false when a material with its ID is there already.
        /// </summary>
        public bool ImportMaterial(MaterialModel material)
        {
            lock (_libraryLock)
            {
                // Duplicate IDs are rejected before anything changes, so the file is not written.
                if (_materials.Any(m => m.ID == material.ID))
                {
                    return false;
                }
                _materials.Add(material);
                // Only one imported model is kept per source path. Importing a second model for
                // the same file replaces the first one here.
                _imported.RemoveAll(m => m.SourceFileAddress == material.SourceFileAddress);
                _imported.Add(material);
                WriteLibrary();
                return true;
            }
        }

        public void DeleteMaterial(List<MaterialModel> materials)
        {
            lock (_libraryLock)
            {
                var ids = materials.Select(m => m.ID).ToList();
                // _imported is left as it is, so FilterImportMaterial still returns the earlier
                // model when the same file is imported again.
                _materials.RemoveAll(m => ids.Contains(m.ID));
                _lastListing.RemoveAll(m => ids.Contains(m.ID));
                WriteLibrary();
            }
        }

        /// <summary>
        /// Writes the given materials into the library (replacing those with the same ID).
        /// </summary>
        public void SaveMaterial(List<MaterialModel> materials, ILog logger)
        {
            lock (_libraryLock)
            {
                try
                {
                    foreach (var material in materials)
                    {
                        // A known ID is replaced at its place in the list, and a new one is
                        // appended. If writing fails, the in-memory changes stay and only the log
                        // records the failure.
                        int index = _materials.FindIndex(m => m.ID == material.ID);
                        if (index >= 0)
                        {
                            _materials[index] = material;
                        }
                        else
                        {
                            _materials.Add(material);
                        }
                    }
                    WriteLibrary();
                }
                catch (Exception ex)
                {
                    logger?.Log(LogType.Error, "Save material library failed", ex);
                }
            }
        }

        /// <summary>
        /// The library's entries for the files, and the models imported earlier for them.
        /// </summary>
        public FilterImportMaterialEntity FilterImportMaterial(List<string> files)
        {
            lock (_libraryLock)
            {
                // Paths are compared as exact, case-sensitive strings. IsNotFound is set on the
                // library's own model objects.
                var project = _materials.Where(m => files.Contains(m.SourceFileAddress)).ToList();
                project.ForEach(m => m.IsNotFound = !File.Exists(m.SourceFileAddress));
                return new FilterImportMaterialEntity(project, _imported.Where(m => files.Contains(m.SourceFileAddress)).ToList());
            }
        }

        public void Sort(MaterialCategoryType type, string sortProperty, string sortDirection)
        {
            List<MaterialModel> listing;
            List<ICategory> categories;
            lock (_libraryLock)
            {
                // Reorders the current listing without filtering it again. The category counts
                // still reflect an active search.
                listing = SortMaterials(_lastListing, sortProperty, sortDirection);
                _lastListing = listing;
                categories = GetMediaCategories(_materials.Where(m => string.IsNullOrEmpty(_lastSearch) || Matches(m, _lastSearch)).ToList());
            }
            // The handler is called outside the lock, so it can call back into the service without
            // blocking on it.
            Raise(MaterialEventType.RefreshCategoryItems, type, categories, _lastCategory, listing);
        }

        private void LoadMediaItems(string categoryName, string sortProperty, string sortDirection)
        {
            List<MaterialModel> listing;
            List<ICategory> categories;
            lock (_libraryLock)
            {
                _lastCategory = categoryName;
                // Choosing a category clears the search.
                _lastSearch = null;
                listing = SortMaterials(_materials.Where(m => categoryName == AllCategory || m.Category == categoryName), sortProperty, sortDirection);
                _lastListing = listing;
                categories = GetMediaCategories(_materials);
            }
            Raise(MaterialEventType.RefreshCategoryItems, MaterialCategoryType.Media, categories, categoryName, listing);
        }

        private void SearchMedia(string searchContent, string sortProperty, string sortDirection)
        {
            if (string.IsNullOrEmpty(searchContent))
            {
                // An empty search reloads the remembered category, which also clears _lastSearch.
                LoadMediaItems(_lastCategory, sortProperty, sortDirection);
                return;
            }

            List<MaterialModel> matches;
            List<ICategory> categories;
            lock (_libraryLock)
            {
                var all = _materials.Where(m => Matches(m, searchContent)).ToList();
                // Matches are counted across all categories, but only those in the current
                // category are listed. For example, with 3 matching videos and 2 matching pictures
                // while Videos is selected, 3 items are listed, My Album shows 5 and Pictures
                // shows 2.
                matches = SortMaterials(all.Where(m => _lastCategory == AllCategory || m.Category == _lastCategory), sortProperty, sortDirection);
                _lastSearch = searchContent;
                _lastListing = matches;
                categories = GetMediaCategories(all);
            }
            Raise(MaterialEventType.RefreshCategoryItems, MaterialCategoryType.Media, categories, _lastCategory, matches);
        }

        /// <summary>
        /// Sorted by Name, Type or Time (the file's time), Ascending or Descending; no sort keeps
        /// the stored order. IsNotFound is refreshed on the way.
        /// </summary>
        private static List<MaterialModel> SortMaterials(IEnumerable<MaterialModel> materials, string sortProperty, string sortDirection)
        {
            var list = materials.ToList();
            // This checks the disk once per listed file on every listing.
            list.ForEach(m => m.IsNotFound = !File.Exists(m.SourceFileAddress));
            Func<MaterialModel, object> key = null;
            switch (sortProperty)
            {
                case "Name":
                    // A null DisplayName gives a null key, and the default comparer puts null keys
                    // first.
                    key = m => m.DisplayName?.ToLowerInvariant();
                    break;
                case "Type":
                    key = m => m.Category;
                    break;
                case "Time":
                    // File.GetLastWriteTime returns a 1601 date for a missing file, so missing
                    // files sort as the oldest.
                    key = m => File.GetLastWriteTime(m.SourceFileAddress);
                    break;
            }
            if (key == null)
            {
                // An unknown or null property keeps the stored order and ignores the direction.
                return list;
            }
            // Any direction other than "Descending" sorts ascending. OrderBy is stable, so equal
            // keys keep their stored order.
            return (sortDirection == "Descending" ? list.OrderByDescending(key) : list.OrderBy(key)).ToList();
        }

        private static List<ICategory> GetMediaCategories(List<MaterialModel> materials)
        {
            // My Album counts every material passed, comes first (order 1) and is the only entry
            // flagged true.
            var categories = new List<ICategory>
            {
                new MaterialModelCategory(AllCategory, true, 1, "", materials.Count, false) { TranslationKey = "MaterialModule_Category_My_Album" },
            };
            int order = 2;
            // Videos, Music and Pictures get orders 2, 3 and 4. A material in any other category
            // is counted only in My Album.
            foreach (var name in new[] { MediaType.Videos, MediaType.Music, MediaType.Pictures })
            {
                categories.Add(new MaterialModelCategory(name, false, order++, "", materials.Count(m => m.Category == name), false) { TranslationKey = "MaterialModule_Category_" + name });
            }
            return categories;
        }
    }
}
