/*
 * Forwards every call to the current MaterialService instance. Loading, searching and sorting are
 * started on the thread pool and return at once without a result. Saving, deleting, importing,
 * filtering and reading the online type list run on the caller's thread. Event and progress
 * callbacks are wrapped so they always reach the UI thread through UIThread.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MovieMaker.Bll;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Bridge
{
    /// <summary>
    /// The bridge to the material library: requests run off the UI thread, and every event and
    /// progress report is handed to the UI thread.
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// This is read on every call, so a replaced MaterialService.Current is picked up without
        /// recreating the client.
        /// </summary>
        private static MaterialService Service => MaterialService.Current;

        public static List<OnlineMaterialType> LoadOnlineMaterialType()
        {
            return Service.LoadOnlineMaterialType();
        }

        public static void SetMaterialEvent(Action<MaterialEventEntity> handler)
        {
            // The handler is wrapped rather than passed on, so it runs on the UI thread whichever
            // thread the service raises the event from.
            Service.MaterialEventHandler = e => UIThread.Run(() => handler(e));
        }

        public void SetDownLoadProgressUp(ResourceTypes resourceType, Action<DownloadEventHandleModel> progress)
        {
            Service.SetDownloadProgress(resourceType, m => UIThread.Run(() => progress(m)));
        }

        public void Download(ResourceTypes resourceType, List<MaterialModelProxy> items)
        {
            // The service receives the RealData of each proxy, in the same order.
            Service.Download(resourceType, items.Select(i => i.RealData).ToList());
        }

        public void SaveMaterial(List<MaterialModel> materials, ILog logger)
        {
            Service.SaveMaterial(materials, logger);
        }

        public void DeleteMaterial(List<MaterialModel> materials)
        {
            Service.DeleteMaterial(materials);
        }

        public bool ImportMaterial(MaterialModel material)
        {
            return Service.ImportMaterial(material);
        }

        public FilterImportMaterialEntity FilterImportMaterial(List<string> files)
        {
            return Service.FilterImportMaterial(files);
        }

        public void LoadCategory(MaterialCategoryType type)
        {
            // Fire-and-forget: the task is not awaited, so the caller never sees an exception
            // thrown inside it.
            Task.Run(() => Service.LoadCategory(type));
        }

        public void LoadCategoryItems(MaterialCategoryType type, string categoryName, string sortProperty, string sortDirection)
        {
            Task.Run(() => Service.LoadCategoryItems(type, categoryName, sortProperty, sortDirection));
        }

        public void Search(MaterialCategoryType type, string searchContent, string sortProperty, string sortDirection)
        {
            Task.Run(() => Service.Search(type, searchContent, sortProperty, sortDirection));
        }

        public void Sort(MaterialCategoryType type, string sortProperty, string sortDirection)
        {
            Task.Run(() => Service.Sort(type, sortProperty, sortDirection));
        }
    }

    /// <summary>
    /// The UI thread of the application.
    /// </summary>
    internal static class UIThread
    {
        /// <summary>
        /// Runs the action on the UI thread: at once when called there, else queued to it.
        /// </summary>
        public static void Run(Action action)
        {
            // With no running Application or dispatcher, the action runs at once on the calling
            // thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // BeginInvoke queues the action without waiting, so Run returns before the action
                // has run when it is called off the UI thread.
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
