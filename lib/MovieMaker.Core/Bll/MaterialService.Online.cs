/*
 * Serves the online resource tabs from a server whose catalogs are fetched per type and cached
 * until LoadCategory reloads them. Listing flattens each root's children and their items into
 * models whose ID is a hash of the absolute item URL. Whether an item is downloaded depends only
 * on whether its file exists at a path built from the URL under the resource folder. Downloads run
 * on the thread pool, one per URL at a time, and report progress to the handlers registered for
 * their ResourceTypes. Every HTTP call blocks the calling thread until it finishes or the
 * 30-second client timeout ends it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Bll
{
    /// <summary>
    /// The online resources: each type's catalog of root and child categories comes from the
    /// resource server; thumbnails are fetched into the thumbnail folder and downloads go to the
    /// resource folder.
    /// </summary>
    public partial class MaterialService
    {
        /// <summary>
        /// The server's name of each online type, and its tab.
        /// </summary>
        private static readonly Dictionary<MaterialCategoryType, (string Name, MaterialType Tab)> OnlineTypes = new Dictionary<MaterialCategoryType, (string, MaterialType)>
        {
            // GetCatalog looks types up here inside its try, so a type missing from this table
            // yields an empty catalog, not an exception to the caller.
            [MaterialCategoryType.Audio] = ("Audio", MaterialType.AudioMaterial),
            [MaterialCategoryType.Text] = ("Text", MaterialType.TextMaterial),
            [MaterialCategoryType.Transition] = ("Transitions", MaterialType.TransitionMaterial),
            [MaterialCategoryType.VisualEffect] = ("Effects", MaterialType.EffectMaterial),
            [MaterialCategoryType.Filter] = ("Filters", MaterialType.FilterMaterial),
            [MaterialCategoryType.Elements] = ("Elements", MaterialType.ElementsMaterial),
            [MaterialCategoryType.Motion] = ("Motion", MaterialType.MotionMaterial),
        };

        /// <summary>
        /// The client is static, so all instances share it and its timeout.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Uri _serverUri;
        private readonly string _thumbFolder;
        private readonly string _resourceFolder;
        /// <summary>
        /// _catalogs, _lastRoots and _downloading are each locked on themselves, because listings
        /// and downloads run on different threads.
        /// </summary>
        private readonly Dictionary<MaterialCategoryType, List<CatalogNode>> _catalogs = new Dictionary<MaterialCategoryType, List<CatalogNode>>();
        private readonly Dictionary<MaterialCategoryType, string> _lastRoots = new Dictionary<MaterialCategoryType, string>();
        private readonly HashSet<string> _downloading = new HashSet<string>();

        private class CatalogNode
        {
            public string Name { get; set; }

            public List<CatalogNode> Children { get; set; } = new List<CatalogNode>();

            public List<CatalogItem> Items { get; set; } = new List<CatalogItem>();
        }

        private class CatalogItem
        {
            public string Name { get; set; }

            public string Url { get; set; }

            public string Thumb { get; set; }
        }

        private class OnlineTypeInfo
        {
            public string Type { get; set; }

            public string Version { get; set; }

            public bool IsNew { get; set; }
        }

        /// <summary>
        /// The server's version and new flag per tab; null when the server can't be reached.
        /// </summary>
        public List<OnlineMaterialType> LoadOnlineMaterialType()
        {
            try
            {
                // The constructor's trailing slash makes "types" append to the server path; a base
                // path ending in api/ resolves to api/types, whereas without the slash "api" would
                // be replaced.
                var infos = JsonSerializer.Deserialize<List<OnlineTypeInfo>>(Http.GetStringAsync(new Uri(_serverUri, "types")).GetAwaiter().GetResult());
                // Entries whose Type matches no name in OnlineTypes are dropped; the rest are
                // mapped by name to their tab.
                return infos.Where(i => OnlineTypes.Values.Any(t => t.Name == i.Type))
                    .Select(i => new OnlineMaterialType { MaterialType = OnlineTypes.Values.First(t => t.Name == i.Type).Tab, Version = i.Version, IsNew = i.IsNew })
                    .ToList();
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.Error, "Load online material types failed", ex);
                // Returning null rather than an empty list lets callers tell an unreachable server
                // from one that lists no types.
                return null;
            }
        }

        /// <summary>
        /// Fetches each item's file into the resource folder in the background, reporting to the
        /// progress handler of the resource type. An item whose download is running is skipped.
        /// </summary>
        public void Download(ResourceTypes resourceType, List<MaterialModel> materials)
        {
            foreach (var material in materials)
            {
                string url = material.MaterialDownLoadUrl;
                lock (_downloading)
                {
                    // Add returns false when the URL is already present, so the same URL twice, in
                    // one call or across calls, starts one download.
                    if (!_downloading.Add(url))
                    {
                        continue;
                    }
                }
                // Download returns at once. The progress handlers are then called on thread-pool
                // threads.
                Task.Run(() =>
                {
                    try
                    {
                        DownloadOne(resourceType, material);
                    }
                    finally
                    {
                        // The URL is released even after a failure, so a later Download can retry
                        // it.
                        lock (_downloading)
                        {
                            _downloading.Remove(url);
                        }
                    }
                });
            }
        }

        private void DownloadOne(ResourceTypes resourceType, MaterialModel material)
        {
            Report(resourceType, material, 0, true);
            try
            {
                string local = GetLocalPath(material.MaterialDownLoadUrl);
                using (var response = Http.GetAsync(material.MaterialDownLoadUrl, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                    // Without a Content-Length header, total is -1 and the percentage stays 0
                    // until the final report of 100.
                    long total = response.Content.Headers.ContentLength ?? -1;
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    // The body goes to a .part file and is moved into place only when complete, so
                    // a broken download leaves no file at the path that listings treat as
                    // downloaded.
                    string part = local + ".part";
                    using (var input = response.Content.ReadAsStream())
                    using (var output = File.Create(part))
                    {
                        var buffer = new byte[81920];
                        long read = 0;
                        int count, reported = 0;
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, count);
                            read += count;
                            // For example, 81,920 of 1,000,000 bytes gives 8; the percentage is
                            // truncated, not rounded.
                            int percent = total > 0 ? (int)(read * 100 / total) : 0;
                            // A report is sent only when the whole percentage rises, so at most
                            // about 100 reports come from the loop.
                            if (percent > reported)
                            {
                                reported = percent;
                                Report(resourceType, material, percent, true);
                            }
                        }
                    }
                    // Overwrite is true, so an existing copy at the local path is replaced.
                    File.Move(part, local, true);
                }
                // The caller's model is updated in place before the last report carries it.
                material.SourceFileAddress = local;
                material.IsDownload = true;
                Report(resourceType, material, 100, false);
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.Error, "Download " + material.MaterialDownLoadUrl + " failed", ex);
                material.IsDownload = false;
                // A failure ends with progress 0 and IsDownloading false, the same shape as
                // success except for the value and IsDownload.
                Report(resourceType, material, 0, false);
            }
        }

        private void Report(ResourceTypes resourceType, MaterialModel material, double progress, bool isDownloading)
        {
            Action<DownloadEventHandleModel> handlers;
            lock (_progressHandlers)
            {
                // The combined delegate is read under the lock and invoked outside it. Handlers
                // added by SetDownloadProgress during a download take effect at the next report.
                _progressHandlers.TryGetValue(resourceType, out handlers);
            }
            handlers?.Invoke(new DownloadEventHandleModel { ResourceType = resourceType, MaterialModel = material, ProgressValue = progress, IsDownloading = isDownloading });
        }

        private string GetLocalPath(string url)
        {
            // Only the URL's path is used, unescaped, so a path /res/a%20b.mp3 becomes res/a b.mp3
            // under the resource folder. The host and query string play no part.
            return Path.Combine(_resourceFolder, Uri.UnescapeDataString(new Uri(url).AbsolutePath.TrimStart('/')));
        }

        /// <summary>
        /// The roots with their children and item counts; empty when the server can't be reached.
        /// </summary>
        private List<ICategory> GetOnlineCategories(MaterialCategoryType type, bool reload)
        {
            var categories = new List<ICategory>();
            int order = 0;
            foreach (var root in GetCatalog(type, reload))
            {
                // order runs across roots and children together, and only the first root, with
                // order 0, is flagged true. A root's count is the sum of its children's items; its
                // own Items are not counted. For example, root A with children of 2 and 3 items,
                // then root B, gives A order 0 count 5, the children 1 and 2, and B 3.
                var rootCategory = new MaterialModelCategory(root.Name, order == 0, order++, "", root.Children.Sum(c => c.Items.Count), false);
                foreach (var child in root.Children)
                {
                    ((ICategory)rootCategory).Children.Add(new MaterialModelCategory(child.Name, false, order++, "", child.Items.Count, false) { ParentCategoryName = root.Name });
                }
                categories.Add(rootCategory);
            }
            return categories;
        }

        private List<CatalogNode> GetCatalog(MaterialCategoryType type, bool reload)
        {
            lock (_catalogs)
            {
                // Only LoadCategory passes reload=true; listing and search reuse the cached
                // catalog.
                if (!reload && _catalogs.TryGetValue(type, out var cached))
                {
                    return cached;
                }
            }
            try
            {
                // The lock is not held during the request, so two threads may fetch the same
                // catalog, and the last one stored wins.
                string json = Http.GetStringAsync(new Uri(_serverUri, "catalog/" + OnlineTypes[type].Name)).GetAwaiter().GetResult();
                var catalog = JsonSerializer.Deserialize<List<CatalogNode>>(json);
                lock (_catalogs)
                {
                    // Only a successful fetch is cached, so a failed one is retried on the next
                    // call.
                    _catalogs[type] = catalog;
                }
                return catalog;
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.Error, "Load catalog of " + type + " failed", ex);
                return new List<CatalogNode>();
            }
        }

        private void LoadOnlineItems(MaterialCategoryType type, string rootPath)
        {
            lock (_lastRoots)
            {
                // The remembered root is what SearchOnline lists again when the search text is
                // cleared.
                _lastRoots[type] = rootPath;
            }
            // Only the root whose name equals rootPath is listed, with all of its children. A null
            // rootPath matches no named root.
            var materials = GetOnlineMaterials(type, root => root.Name == rootPath, m => true);
            Raise(MaterialEventType.RefreshCategoryItems, type, GetOnlineCategories(type, false), rootPath, materials);
        }

        private void SearchOnline(MaterialCategoryType type, string searchContent)
        {
            string rootPath;
            lock (_lastRoots)
            {
                // rootPath stays null when no category of this type has been loaded yet.
                _lastRoots.TryGetValue(type, out rootPath);
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                LoadOnlineItems(type, rootPath);
                return;
            }
            // A search spans every root, while the remembered root is still sent as the category
            // name.
            var materials = GetOnlineMaterials(type, root => true, m => Matches(m, searchContent));
            Raise(MaterialEventType.RefreshCategoryItems, type, GetOnlineCategories(type, false), rootPath, materials);
        }

        private List<MaterialModel> GetOnlineMaterials(MaterialCategoryType type, Func<CatalogNode, bool> rootFilter, Func<MaterialModel, bool> filter)
        {
            var materials = new List<MaterialModel>();
            foreach (var root in GetCatalog(type, false).Where(rootFilter))
            {
                foreach (var child in root.Children)
                {
                    foreach (var item in child.Items)
                    {
                        // Relative item URLs are resolved against the server; an absolute one is
                        // kept as it is.
                        string url = new Uri(_serverUri, item.Url).ToString();
                        // The ID is a hash of the absolute URL, so the same item gets the same ID
                        // in every listing.
                        var material = new MaterialModel
                        {
                            ID = MD5Utl.GetMD5String(url),
                            DisplayName = Path.GetFileNameWithoutExtension(item.Name),
                            Category = child.Name,
                            CategoryPathName = root.Name + "." + child.Name,
                            MaterialDownLoadUrl = url,
                        };
                        // The filter runs before any disk or network work, so items that don't
                        // match cost no file check or thumbnail fetch.
                        if (!filter(material))
                        {
                            continue;
                        }
                        string local = GetLocalPath(url);
                        material.IsDownload = File.Exists(local);
                        material.SourceFileAddress = material.IsDownload ? local : null;
                        // Each missing thumbnail is fetched synchronously, so the listing is not
                        // raised until every one has finished or failed.
                        material.ThumImagePath = FetchThumb(item.Thumb);
                        materials.Add(material);
                    }
                }
            }
            return materials;
        }

        /// <summary>
        /// The local copy of a thumbnail, fetched once into the thumbnail folder.
        /// </summary>
        private string FetchThumb(string thumbUrl)
        {
            // An item without a thumbnail URL gets a null ThumImagePath.
            if (string.IsNullOrEmpty(thumbUrl))
            {
                return null;
            }
            var uri = new Uri(_serverUri, thumbUrl);
            // The file name is a hash of the absolute thumbnail URL plus the extension of its
            // path, so one URL always maps to one cached file.
            string local = Path.Combine(_thumbFolder, MD5Utl.GetMD5String(uri.ToString()) + Path.GetExtension(uri.AbsolutePath));
            try
            {
                // A cached file is reused without contacting the server. A failed fetch returns
                // null and caches nothing, so it is tried again on the next listing.
                if (!File.Exists(local))
                {
                    Directory.CreateDirectory(_thumbFolder);
                    File.WriteAllBytes(local, Http.GetByteArrayAsync(uri).GetAwaiter().GetResult());
                }
                return local;
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.Error, "Thumbnail " + uri + " failed", ex);
                return null;
            }
        }
    }
}
