/*
 * Drives the media material panel: it keeps material proxies in ItemsInfo and per-category counts
 * in Categories, imports files picked through the file service or sent by other modules, and sends
 * selected materials out through messenger tokens. Loading is split in two: LoadData,
 * LoadCategoryItems, MaterialSearch and MaterialSort only call ApiClient, while RefreshCategory
 * and RefreshCategoryItems rebuild the lists from the data passed to them. A dictionary keyed by
 * ID and not-found flag holds how often each material has been placed, and it is copied back onto
 * the fresh proxies after every rebuild. Import runs in a BackgroundWorker behind a progress
 * dialog and gathers failing files into one error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using MovieMaker.Bll.Services;
using MovieMaker.Common.Utls;
using MovieMaker.Config.ITF;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models;
using MovieMaker.Models.Base;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;
using MovieMaker.Translation;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using MovieMaker.GuideService.Interfaces;
using GalaSoft.MvvmLight.Messaging;

namespace MovieMaker.MaterialModule.ViewModels
{
    public class MediaMaterialVM : MaterialModulesBase
    {
        /// <summary>
        /// Placement counts keyed by material ID, a '|' and the IsNotFound flag as text, so a found
        /// material with ID abc gives the key abc|False; the entries outlive list rebuilds and
        /// RestoreSelectCounter reapplies them.
        /// </summary>
        private Dictionary<string, int> _dicSelectCounter;
        private readonly IFileOpration m_fileOpration;
        private readonly IUserConfig _userConfig;
        public ICommand CmdDelete { get; private set; }
        public ICommand CmdDnldAll { get; private set; }
        /// <summary>
        /// Optional callback that gets the clicked item after a plain left click, with neither
        /// Shift nor Ctrl held, has gone through the base handler.
        /// </summary>
        public Action<object> ListBoxItemSelected { get; set; }

        private IGuideService _guideService;
        /// <summary>
        /// Set when the user picked at least one file during the guide; RefreshCategoryItems reads
        /// it to advance or close the guide and then clears it.
        /// </summary>
        private bool _isUserImport;

        /// <summary>
        /// Wires commands and messenger handlers first, then adds the four default categories and
        /// loads the saved sort order, so the handlers already exist while ItemsInfo is still
        /// empty.
        /// </summary>
        public MediaMaterialVM(
            ILog in_logger,
            IUserOperateData in_userOperateData,
            IDialogService in_dialogService,
            IFileOpration in_fileOpration,
            IUserConfig userConfig,
            IGAService gAService,
            IGuideService guideService)
            : base(ResourceTypes.Media, in_logger, in_userOperateData, in_dialogService, gAService)
        {
            SearchToolTipKey = "MaterialModule_Search_Media";
            ImportButtonTextKey = "MaterialModule_Import_Media_Files";
            ImportButtonText = ImportButtonTextTitle;
            m_fileOpration = in_fileOpration;
            this._dicSelectCounter = new Dictionary<string, int>();
            this._userConfig = userConfig;
            _guideService = guideService;
            // Routes the main view's import-from-PC command to DoImport on this instance.
            MaterialMainView.ImportFromPCCommand = new CommandBase(DoImport);
            CmdDelete = new CommandBase(DoDelete, delegate (object args)
            {
                // Delete is enabled only while a selected item is neither a system entry nor the
                // import tile, the same filter DoDelete uses.
                return ItemsInfo.Any((IListBoxItemData t) => t.IsSelected && !t.IsSystem && !t.IsImport);
            });
            CmdDnldAll = new CommandBase(DoDnldAll, delegate (object args)
            {
                // Download-all stays enabled while any item is neither downloaded nor downloading.
                return ItemsInfo.Any((IListBoxItemData it) => !it.IsDownload && !it.IsDownloading);
            });

            // Sends every user material (not system, not the import tile) to
            // ApiClient.SaveMaterial and skips the call when there are none. DoDelete and the
            // import loop send this token themselves after they change the list. The cast expects
            // each such item to be a MaterialModelProxy.
            Messenger.Default.Register<string>(this, MessageTokenType.SaveMaterialData_Token, (obj) =>
            {
                Console.WriteLine("MediaModule 收到 SaveMediaData_Token");

                List<MaterialModel> data = new List<MaterialModel>();
                ItemsInfo.Where(a => a.IsSystem == false && a.IsImport == false).ToList().ForEach((t) =>
                {
                    data.Add((t as MaterialModelProxy).RealData);
                });

                if (data.Count == 0)
                    return;

                ApiClient.SaveMaterial(data, m_logger);


            });

            Messenger.Default.Register<string>(this, MessageTokenType.ImportMediaMaterial_Token, msg =>
            {
                this.DoImport(null);
            });


            // Files sent by other modules are imported with the sender's completion callback, and
            // the message is ignored while the guide is showing. The category is reloaded whenever
            // a list was passed, even an empty one.
            Messenger.Default.Register<Tuple<List<string>, Action<List<MaterialModel>>>>(this, MessageTokenType.AddFileToMediaModule_Token, tup =>
            {
                if (_guideService.IsShowGuide())
                {
                    return;
                }
                var files = tup.Item1;
                var act = tup.Item2;

                ImportMaterial(files, act);
                if (files != null)
                {
                    LoadCategoryItems();
                }
            });
            Messenger.Default.Register<List<string>>(this, MessageTokenType.MediaMaterial__AddSuccessId_Receive, this.DoMediaSuccess);
            Messenger.Default.Register<List<string>>(this, MessageTokenType.MediaMaterial__RemoveId_Receive, this.DoMediaDelete);
            // The close-menu message is registered with an empty handler, so receiving it changes
            // nothing here.
            Messenger.Default.Register<string>(this, MessageTokenType.MediaMaterial__CloseSelectedMenuOption_Receive, args => { });

            this.SupportDelete = true;
            InitDefaultData();
            this.CanSort = true;
        }

        /// <summary>
        /// Starts from Name and Ascending and replaces both with the saved MaterialSortConfig when
        /// one exists; without a user config service the defaults stay.
        /// </summary>
        private void LoadSortConfig()
        {
            var config = _userConfig?.Get<MaterialSortConfig>("MaterialSortConfig");
            this.SortProperty = "Name";
            this.SortDirection = "Ascending";
            if (config != null)
            {
                this.SortProperty = config.SortField;
                this.SortDirection = config.SortWay;
            }
        }
        /// <summary>
        /// Persists the current sort field and direction under the same key LoadSortConfig reads.
        /// </summary>
        private void SaveSortConfig()
        {
            var config = new MaterialSortConfig()
            {
                SortField = this.SortProperty,
                SortWay = this.SortDirection
            };
            _userConfig.Set<MaterialSortConfig>("MaterialSortConfig", config);
        }
        private void InitDefaultData()
        {
            this.LoadSortConfig();
            // These four entries last until RefreshCategory replaces them; the name My Album is
            // compared literally elsewhere as the view that holds all user materials.
            Categories.Add(new MaterialModelCategory("My Album", true, 1, "", 0, false) { TranslationKey = "MaterialModule_Category_My_Album" });
            Categories.Add(new MaterialModelCategory("Videos", false, 2, "", 0, false) { TranslationKey = "MaterialModule_Category_Videos" });
            Categories.Add(new MaterialModelCategory("Music", false, 3, "", 0, false) { TranslationKey = "MaterialModule_Category_Music" });
            Categories.Add(new MaterialModelCategory("Pictures", false, 4, "", 0, false) { TranslationKey = "MaterialModule_Category_Pictures" });
        }
        #region 景窗变更，增加、删除，项目变化，
        private void DoMediaSuccess(List<string> ids)
        {
            // Null or empty ID lists are ignored.
            if (ids == null || ids.Count <= 0)
                return;
            // Items whose IDs were reported as added get IsAdded set and lose their selection.
            ItemsInfo.Where(t => ids.Contains(t.ID)).ToList().ForEach(t =>
            {
                t.IsAdded = true;
                t.IsSelected = false;
            });

        }
        private void DoMediaDelete(List<string> ids)
        {
            if (ids == null || ids.Count <= 0)
                return;
            ItemsInfo.Where(t => ids.Contains(t.ID)).ToList().ForEach(t =>
            {
                // Only IsAdded is cleared; unlike DoMediaSuccess the selection is left as it is.
                t.IsAdded = false;
            });
        }
        #endregion

        /// <summary>
        /// Increments the count for this ID and not-found state; a missing key reads as 0, so the
        /// first call stores 1. The matching proxy, when it is in the list, shows the new count and
        /// is deselected.
        /// </summary>
        public void AddMaterialCounter(MaterialModel materialModel)
        {
            string key = materialModel.ID + "|" + materialModel.IsNotFound.ToString();
            int number = 0;
            _dicSelectCounter.TryGetValue(key, out number);
            number++;
            _dicSelectCounter[key] = number;

            // Only the first proxy with the same ID and IsNotFound value is updated.
            MaterialModelProxy materialModelProxy = ItemsInfo.Where(t => (t.ID == materialModel.ID && t.IsNotFound == materialModel.IsNotFound)).FirstOrDefault<IListBoxItemData>() as MaterialModelProxy;

            if (materialModelProxy != null)
            {
                materialModelProxy.SelectCounter = number;
                materialModelProxy.IsSelected = false;
            }
        }

        /// <summary>
        /// Decrements the same count but clamps it at 0, so a missing key or a stored 0 stays 0
        /// rather than becoming -1.
        /// </summary>
        public void ReduceMaterialCounter(MaterialModel materialModel)
        {
            string key = materialModel.ID + "|" + materialModel.IsNotFound.ToString();
            int number = 0;
            _dicSelectCounter.TryGetValue(key, out number);
            number--;
            if (number < 0)
                number = 0;
            _dicSelectCounter[key] = number;

            MaterialModelProxy materialModelProxy = ItemsInfo.Where(t => (t.ID == materialModel.ID && t.IsNotFound == materialModel.IsNotFound)).FirstOrDefault<IListBoxItemData>() as MaterialModelProxy;

            if (materialModelProxy != null)
            {
                materialModelProxy.SelectCounter = number;
                materialModelProxy.IsSelected = false;
            }
        }
        /// <summary>
        /// Clears all counts and the search text; proxies are set to 0 directly because
        /// RestoreSelectCounter would find nothing left to reapply.
        /// </summary>
        public void ClearMaterialSelectCounter()
        {
            _dicSelectCounter.Clear();
            SearchContent = null;

            foreach (IListBoxItemData item in ItemsInfo)
            {
                MaterialModelProxy materialModelProxy = item as MaterialModelProxy;
                if (materialModelProxy != null)
                {
                    materialModelProxy.SelectCounter = 0;
                }
            }
        }

        /// <summary>
        /// Reapplies stored counts after ItemsInfo has been rebuilt. Each key is split on '|':
        /// abc|True gives id abc and isNotFound true, and a key without '|' counts as found. Keys
        /// with no matching proxy are kept for a later rebuild.
        /// </summary>
        private void RestoreSelectCounter()
        {
            bool isNotFound = false;
            foreach (var item in _dicSelectCounter)
            {
                isNotFound = false;
                var arr = item.Key.Split('|');
                if (arr.Length > 1)
                {
                    isNotFound = Boolean.Parse(arr[1]);
                }
                string id = arr[0];
                MaterialModelProxy materialModelProxy = ItemsInfo.Where(t => (t.ID == id && t.IsNotFound == isNotFound)).FirstOrDefault<IListBoxItemData>() as MaterialModelProxy;

                if (materialModelProxy != null)
                {
                    materialModelProxy.SelectCounter = item.Value;
                }
            }
        }

        /// <summary>
        /// Makes sure the clicked item is selected, then sends every selected, found material,
        /// ordered by selection time through GetDTOData, to the main module; nothing is sent when
        /// none remain.
        /// </summary>
        public override void DoCmdAdd(object obj)
        {
            if (obj == null) return;
            IListBoxItemData item = (IListBoxItemData)obj;
            if (item.IsSelected == false)
            {
                item.IsSelected = true;
            }


            var data = GetDTOData();
            if (data == null)
                return;
            Messenger.Default.Send<List<MaterialModel>>(data, MessageTokenType.AddFileToMain_Token);
        }
        /// <summary>
        /// Removes the selected user materials from the list and the counts, deletes their models
        /// through ApiClient, then broadcasts a save so the stored list matches what is left.
        /// </summary>
        public override void DoDelete(object obj)
        {
            var items = ItemsInfo.Where(t => t.IsSelected && !t.IsSystem && !t.IsImport).ToList();
            // My Album counts every user material, so it drops by the whole batch while each
            // item's own category drops by one: deleting 3 items lowers My Album by 3.
            Categories.FirstOrDefault(a => a.CategoryName.Equals("My Album", StringComparison.OrdinalIgnoreCase)).Count -= items.Count;

            List<MaterialModel> materialModelItems = new List<MaterialModel>();
            foreach (MaterialModelProxy item in items)
            {
                materialModelItems.Add(item.RealData);
                this.ItemsInfo.Remove(item);
                Categories.FirstOrDefault<ICategory>(a => a.CategoryName.Equals(item.CategoryName, StringComparison.OrdinalIgnoreCase)).Count -= 1;
            }

            ApiClient.DeleteMaterial(materialModelItems);

            // The save handler registered in the constructor then writes the remaining user
            // materials.
            Messenger.Default.Send<string>(string.Empty, MessageTokenType.SaveMaterialData_Token);

            // Shows the import button again if the current category's count has reached 0.
            ShowImportButton();

            GC.Collect();
        }


        /// <summary>
        /// Removes the first proxy with the same source path, and deletes the model through
        /// ApiClient whether or not such a proxy was found.
        /// </summary>
        private void DeleteItem(MaterialModel materialModelItem)
        {
            var found = ItemsInfo.FirstOrDefault(item => (item as MaterialModelProxy).RealData.SourceFileAddress == materialModelItem.SourceFileAddress);
            if (found != null)
                this.ItemsInfo.Remove(found);
            ApiClient.DeleteMaterial(new List<MaterialModel>() { materialModelItem });
        }

        private void DoDnldAll(object obj)
        {
            DoDownloadAll(obj);
        }


        /// <summary>
        /// In My Album every user material is selected; in other categories, items whose
        /// CategoryName matches. LastTimeSelectionStatus is set on every item in scope, including
        /// those already selected.
        /// </summary>
        public override void DoSelectAll(object obj)
        {
            IEnumerable<IListBoxItemData> lists = null;
            if (CurrentSelected.CategoryName == "My Album")
            {
                lists = ItemsInfo.Where(t => !t.IsImport && !t.IsSystem);
            }
            else
            {
                lists = ItemsInfo.Where(t => t.CategoryName == CurrentSelected.CategoryName);
            }
            if (lists != null)
            {
                lists.ToList().ForEach(t =>
                {
                    if (!t.IsSelected)
                        t.IsSelected = true;
                    t.LastTimeSelectionStatus = true;
                });
            }
        }

        /// <summary>
        /// Moves with Ctrl or Shift held send nothing; otherwise the selected, found materials go
        /// out on the media mouse-move token.
        /// </summary>
        public override void DoMouseMove(object obj)
        {
            if (obj == null)
                return;

            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (ctrl || shift)
            {
                return;
            }

            var data = GetDTOData();
            if (data == null)
                return;
            Messenger.Default.Send<List<MaterialModel>>(data, MaterialModule.Models.MaterialTokenType.Media_Token_MouseMove);
        }

        /// <summary>
        /// Picks files through the file service and imports them. In guide mode the no-audio picker
        /// is used and _isUserImport records whether anything was picked. After a non-null pick, a
        /// category other than My Album is swapped for the first category before the reload.
        /// </summary>
        public override void DoImport(object obj)
        {
            if (CurrentSelected == null)
            {
                // Falls back to the first category so the CurrentSelected reads later in this
                // method and in InsertCurrentCategory have a value whenever categories exist.
                CurrentSelected = Categories.FirstOrDefault();
            }

            List<string> files = new List<string>();

            if (_guideService.IsShowGuide())
            {
                files = m_fileOpration.GetFilesWithoutAudio(false);
                _isUserImport = files?.Any() == true;
            }
            else
            {
                files = m_fileOpration.GetFiles(true);
            }

            ImportMaterial(files);
            if (files != null)
            {
                if (CurrentSelected.CategoryName != "My Album")
                    CurrentSelected = Categories.FirstOrDefault();
                LoadCategoryItems();
            }
        }

        /// <summary>
        /// Only a material that ApiClient.ImportMaterial accepts is counted and inserted into the
        /// view.
        /// </summary>
        private void ImportMaterial(MaterialModel material)
        {
            if (ApiClient.ImportMaterial(material))
            {
                InsertCurrentCategory(material);
            }
        }

        /// <summary>
        /// Refreshes IsNotFound on each selected proxy from its model and deselects those whose
        /// file is missing, then returns the remaining selected models sorted by SelectedTime, or
        /// null when there are none so callers can skip sending.
        /// </summary>
        protected override List<MaterialModel> GetDTOData()
        {
            foreach (IListBoxItemData item in ItemsInfo)
            {
                if (item.IsSelected)
                {
                    item.IsNotFound = (item as MaterialModelProxy).RealData.IsNotFound;
                    if (item.IsNotFound)
                        item.IsSelected = false;
                }
            }
            var lists = ItemsInfo.Where(t => !t.IsNotFound && t.IsSelected).OrderBy(t => t.SelectedTime).Select(t => (t as MaterialModelProxy).RealData);
            if (lists.Count() <= 0)
                return null;
            return lists.ToList();
        }

        /// <summary>
        /// Adds one to the material's own category and one to My Album. The proxy is inserted at
        /// index 1, behind index 0 where AppendImport puts the import tile, and only when the
        /// current view is My Album or the material's category.
        /// </summary>
        private void InsertCurrentCategory(MaterialModel material)
        {
            ICategory category = Categories.FirstOrDefault(t => t.CategoryName == material.Category);
            if (category != null)
            {
                category.Count += 1;
            }
            category = Categories.FirstOrDefault(t => t.CategoryName == "My Album");
            if (category != null)
            {
                category.Count += 1;
            }
            if (CurrentSelected.CategoryName == "My Album" || CurrentSelected.CategoryName == material.Category)
            {
                MaterialModelProxy materialModelProxy = new MaterialModelProxy(material);
                this.ItemsInfo.Insert(1, materialModelProxy);
            }
        }
        /// <summary>
        /// Imports a batch of paths. Files reported by GetErrorFormatFiles seed the error text,
        /// ApiClient.FilterImportMaterial returns ProjectMaterials and ImportMaterials lists that
        /// are searched by source path, and each path is handled on the BackgroundWorker that
        /// LoadRawData runs while its dialog is shown. The callback receives every material
        /// collected.
        /// </summary>
        private void ImportMaterial(List<string> files, Action<List<MaterialModel>> execFinish = null,
            System.Windows.Point mediaPanelPoint = default(System.Windows.Point))
        {
            StringBuilder errorFiles = new StringBuilder();
            List<string> errorFileList = m_fileOpration.GetErrorFormatFiles();
            errorFileList.ForEach(f =>
            {
                errorFiles.AppendLine(f);
            });
            m_logger.Log(LogType.Info, $"ImportMaterial1:files={files?.Count},errorFileList:{errorFileList?.Count}");
            // With no files only the earlier format errors are reported, and the callback is not
            // invoked.
            if (files == null || files.Count == 0)
            {
                if (errorFiles.Length > 0)
                {
                    ShowMessageDialog(errorFiles);
                }

                return;
            }

            // Reverse changes the caller's list in place, so the caller sees the paths in reversed
            // order afterwards.
            files.Reverse();
            FilterImportMaterialEntity importMaterial = ApiClient.FilterImportMaterial(files);
            List<MaterialModel> materials = new List<MaterialModel>();
            LoadRawData loadDlg = new LoadRawData("", true);

            try
            {
                // The progress maximum is the file count and ReportProgress sends i + 1, so the
                // third file reports 3.
                loadDlg.SetMaxnum(files.Count);
                loadDlg.DoWork(delegate (object sender, DoWorkEventArgs args)
                {
                    ThumbManager thumb = new ThumbManager(m_logger, PathUtils.ThumbCachePath);
                    {
                        BackgroundWorker worker = sender as BackgroundWorker;
                        //对文件进行遍历
                        for (int i = 0; i < files.Count; i++)
                        {
                            // Cancelling stops before the next file; materials handled so far stay
                            // imported.
                            if (worker.CancellationPending)
                            {
                                break;
                            }

                            // A path already in the project as a found material is only collected:
                            // no progress report, import, save or usage record follows for it.
                            MaterialModel modelItem = importMaterial.ProjectMaterials.Find(t => t.SourceFileAddress == files[i] && t.IsNotFound == false);
                            if (modelItem != null)
                            {
                                materials.Add(modelItem);
                            }
                            else
                            {
                                // Otherwise an earlier imported model is reused when present; only
                                // when none exists is the file probed through GetModelByFileImport
                                // and given an ID built by MD5Utl.GetMD5String from its source
                                // path.
                                modelItem = importMaterial.ImportMaterials.Find((t => t.SourceFileAddress == files[i]));

                                worker.ReportProgress(i + 1, files[i]);

                                m_logger.Log(LogType.Info, "import material file [" + files[i] + "]");

                                m_logger.Log(LogType.Info, $"modelItem == null [{modelItem == null}]");

                                if (modelItem == null)
                                {
                                    try
                                    {
                                        modelItem = m_fileOpration.GetModelByFileImport(files[i], thumb, 0);

                                        m_logger.Log(LogType.Info, $"ImportMaterial111142:modelItem=null{modelItem == null}");

                                        if (modelItem != null)
                                        {
                                            modelItem.ID = MD5Utl.GetMD5String(modelItem.SourceFileAddress);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A probe exception is logged and then handled like a null
                                        // result below.
                                        m_logger.Log(LogType.Info, "ImportMaterial1_error:ex:" + e.Message);
                                        m_logger.Log(LogType.Error, "GetModelByFileImport Fail." + files[i], e);
                                    }

                                    m_logger.Log(LogType.Info, $"ImportMaterial2:modelItem={modelItem == null}");

                                    // Files that could not be read are added to the error text and
                                    // skipped.
                                    if (modelItem == null)
                                    {
                                        errorFiles.AppendLine(files[i]);
                                        continue;
                                    }

                                    // The frame count is compared with half of Fps: with Fps 30
                                    // the limit is 15, so len 10 is rejected and listed as an
                                    // error while 15 passes.
                                    var len = FrameUtil.ConvertToFrame(modelItem.Duration, modelItem.Fps);
                                    m_logger.Log(LogType.Info, $"ImportMaterial3:len={len},modelItem.Duration:{modelItem?.Duration}");
                                    if (len < modelItem.Fps * 0.5)
                                    {
                                        errorFiles.AppendLine(files[i]);
                                        continue;
                                    }
                                }

                                // Each newly imported or reused model is collected, registered
                                // through ApiClient, counted into its category, and followed by a
                                // save broadcast, once per file.
                                materials.Add(modelItem);
                                ImportMaterial(modelItem);
                                // Timeline thumbnails are built only for videos; a failure is
                                // logged and the import goes on.
                                CreateTimeLineThumbImage(modelItem);
                                //将MAterial变更返回给Main模块         
                                Messenger.Default.Send<string>(string.Empty, MessageTokenType.SaveMaterialData_Token);

                                // Records the import in user-operation data with the extension,
                                // file size and size as width*height, for example 1920*1080.
                                var expandName = Path.GetExtension(files[i]);
                                m_userOperateData.SourceMateriaOperate(
                                    OperateCommand.Import,
                                    modelItem.DisplayName,
                                    expandName,
                                    modelItem.FileSize.ToString(),
                                    modelItem.Width + "*" + modelItem.Height,
                                    modelItem.FpsLength,
                                    "Import source material:",
                                    modelItem
                                    );
                            }


                        }
                    }
                    GC.Collect();
                });

                // The import button is hidden while the dialog is up, and ShowImportButton
                // recomputes it afterwards from the current category count.
                ImportButtonVisibility = Visibility.Collapsed;
                loadDlg.ShowDialog();

                ShowImportButton();

                m_logger.Log(LogType.Info, $"ImportMaterial0:files={files?.Count},errorFileList:{errorFiles?.ToString()}");
                if (errorFiles.Length > 0)
                {
                    ShowMessageDialog(errorFiles);
                }

                // The callback runs after the dialog returns and only if nothing threw before this
                // point.
                execFinish?.Invoke(materials);
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown; finally closes the dialog in both
                // cases.
                m_logger.Log(LogType.Error, "import file fail.", ex);
            }
            finally
            {
                loadDlg.Close();
            }
        }
        
        /// <summary>
        /// Splits the collected text on new lines, drops empty entries and rejoins them, so the
        /// message lists one file per line without blank lines; Dispatcher.Invoke shows the dialog
        /// on the application's UI thread whichever thread calls this.
        /// </summary>
        private void ShowMessageDialog(StringBuilder errorFiles)
        {
            string message = LanguageExtend._T("MediaMaterialVM_Import_File_Error_Message", Environment.NewLine, string.Join(Environment.NewLine, errorFiles.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)));
            Application.Current.Dispatcher.Invoke(() =>
            {
                m_dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.Ok,
                    DialogMessage = message,
                });
            });
        }

        private void CreateTimeLineThumbImage(MaterialModel material)
        {
            if (material._Type == MaterialType.Videos)
            {
                try
                {
                    ImageSourceUtil.GetTimeLineThumbImage(material.ThumImagePath);
                }
                catch (Exception e)
                {
                    m_logger.Log(LogType.Error, "get thumb(" + material.ThumImagePath + ") fail", e);
                }
            }
        }
        /// <summary>
        /// A click on the import tile starts an import instead of selecting. Shift selects the
        /// range between the latest anchor and the clicked item and deselects everything outside
        /// it, skipping the import tile; Ctrl toggles only the clicked item and makes it an anchor;
        /// a plain click goes to the base handler and then to ListBoxItemSelected.
        /// </summary>
        public override void DoCmdPreviewMouseLeftButtonDown(object obj)
        {
            IListBoxItemData item = obj as IListBoxItemData;
            if (item == null)
            {
                return;
            }

            if (item.IsImport)
            {
                item.IsSelected = false;
                item.LastTimeSelectionStatus = false;
                DoImport(item);
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // The anchor is the marked item with the latest LastClickTime, and with no anchor
                // the range starts at index 0. With the anchor at 5 and a click at 2, min is 2 and
                // max is 5, so items 2 to 5 end up selected.
                var lists = ItemsInfo.Where(t => t.IsLastClickItem).OrderBy(t => t.LastClickTime);
                int minIndex = 0;
                int maxIndex = 0;

                if (lists != null && lists.Count() > 0)
                {
                    var minItem = lists.LastOrDefault();
                    minIndex = ItemsInfo.IndexOf(minItem);
                }
                maxIndex = ItemsInfo.IndexOf(item);

                int min = minIndex;
                int max = maxIndex;
                if (minIndex > maxIndex)
                {
                    min = maxIndex;
                    max = minIndex;
                }

                for (int i = 0; i < ItemsInfo.Count; i++)
                {
                    var tempItem = ItemsInfo[i];
                    if (tempItem.IsImport)
                    {
                        continue;
                    }
                    if (i >= min && i <= max)
                    {
                        if (!tempItem.IsSelected)
                            tempItem.IsSelected = true;
                        tempItem.LastTimeSelectionStatus = true;
                    }
                    else
                    {
                        if (tempItem.IsSelected)
                            tempItem.IsSelected = false;
                        tempItem.LastTimeSelectionStatus = false;
                    }
                }
                // The clicked item is selected once more; the Shift branch does not set
                // IsLastClickItem, so the anchor stays where it was.
                item.IsSelected = true;
                return;
            }

            //ctrl 的多选，不会影响mouse的其他已选择项
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Other selected items are left alone; LastTimeSelectionStatus follows the new
                // state.
                item.IsSelected = !item.IsSelected;
                item.LastTimeSelectionStatus = item.IsSelected;
                item.IsLastClickItem = true;
                return;
            }

            base.DoCmdPreviewMouseLeftButtonDown(obj);
            if (ListBoxItemSelected != null)
            {
                ListBoxItemSelected(obj);
            }
        }

        #region 初始化数据后的查询调用接口

        /// <summary>
        /// Only asks ApiClient for the media categories; nothing here changes Categories.
        /// </summary>
        public override void LoadData()
        {
            ApiClient.LoadCategory(MaterialCategoryType.Media);
        }
        /// <summary>
        /// Replaces every category and selects the one flagged Default; CurrentSelected becomes
        /// null when none is flagged.
        /// </summary>
        public void RefreshCategory(List<ICategory> categories)
        {
            Categories.Clear();
            categories.ForEach(t =>
            {
                Categories.Add(t);
            });
            CurrentSelected = (Categories.FirstOrDefault(t => t.Default));
        }


        /// <summary>
        /// Rebuilds ItemsInfo from the given materials, copies counts onto categories with the same
        /// name (unknown names are ignored), updates search visibility, adds the import tile, then
        /// reapplies placement counts.
        /// </summary>
        public void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            ItemsInfo.Clear();
            materials.ForEach(t =>
            {
                MaterialModelProxy proxy = new MaterialModelProxy(t);
                proxy.IsNotFound = t.IsNotFound;
                ItemsInfo.Add(proxy);
            });

            foreach (var category in categories)
            {
                ICategory cate = Categories.Where(t => t.CategoryName == category.CategoryName).FirstOrDefault();
                if (cate != null)
                {
                    cate.Count = category.Count;
                }

            }

            this.SetSearchView();
            // The tile is left out only when a search text is set and the current category count
            // is 0, the same case in which SetSearchView shows the not-found text.
            if (string.IsNullOrEmpty(this.SearchContent) || this.CurrentSelected.Count != 0)
            {
                AppendImport();
            }

            RestoreSelectCounter();
            // After a guide import the first material's thumbnail path is cached for the guide and
            // the guide moves on; an empty result closes it. The flag is reset either way so later
            // rebuilds leave the guide alone.
            if (_guideService.IsShowGuide() && _isUserImport)
            {
                if (materials.Count > 0)
                {
                    var material = materials.FirstOrDefault();
                    _guideService.SetCache("ImportMaterial", material.ThumImagePath);
                    _guideService.Next();
                }
                else
                {
                    _guideService.Close();
                }

                _isUserImport = false;
            }
        }


        #endregion

        #region 重载隔离


        /// <summary>
        /// Hides the not-found text by default and shows it only for a non-empty search in a
        /// category whose count is 0, keeping the import button hidden in that case.
        /// </summary>
        protected override void SetSearchView()
        {
            base.SetSearchView();

            SearchNotFoundVisibility = Visibility.Collapsed;
            if (!string.IsNullOrEmpty(this.SearchContent) && this.CurrentSelected.Count == 0)
            {
                this.SetSearchNotFoundText(SearchContent);
                SearchNotFoundVisibility = Visibility.Visible;
                //保证不显示
                ImportButtonVisibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Empty override, so calls to it do nothing for media.
        /// </summary>
        protected override void SelectAllCategories()
        {
        }

        /// <summary>
        /// The button is visible only when a category is selected and its count is 0; in every
        /// other case it ends up collapsed.
        /// </summary>
        private void ShowImportButton()
        {
            if (ImportButtonVisibility != Visibility.Collapsed)
            {
                ImportButtonVisibility = Visibility.Collapsed;
            }

            if (CurrentSelected != null && CurrentSelected.Count == 0)
            {
                ImportButtonVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The import tile is a proxy around a placeholder model with category None and IsImport
        /// set, which the delete, save and Shift-range paths skip.
        /// </summary>
        private void AppendImport()
        {
            ShowImportButton();
            MaterialModelProxy materialModelProxy = new MaterialModelProxy(new MaterialModel() { Category = "None", ThumImagePath = Path.Combine(PathUtils.AppPath, "images/defult/lmport_big_nor.png") });
            materialModelProxy.IsImport = true;
            materialModelProxy.DisplayNameKey = "MaterialModule_Import_Media_Files";
            this.ItemsInfo.Insert(0, materialModelProxy);
        }

        /// <summary>
        /// Reloads the saved order, decides which sort kinds apply (type sort only in My Album,
        /// time sort also for pictures and videos), saves the order and requests the items.
        /// </summary>
        protected override void LoadCategoryItems()
        {
            if (CurrentSelected == null)
                return;
            LoadSortConfig();
            CanTypeSort = CurrentSelected.CategoryName == "My Album";
            CanTimeSort = (CurrentSelected.CategoryName == "My Album") || (CurrentSelected.CategoryName == MediaType.Pictures) || (CurrentSelected.CategoryName == MediaType.Videos);
            SaveSortConfig();
            CanSort = true;//默认就是true
            // Music turns sorting off and requests with a null field and direction; this comes
            // after SaveSortConfig, so the stored order is kept for the next category.
            if (CurrentSelected.CategoryName == MediaType.Music)
            {
                CanSort = false;
                SortProperty = null;
                SortDirection = null;
            }
            ApiClient.LoadCategoryItems(MaterialCategoryType.Media, CurrentSelected.CategoryName, this.SortProperty, this.SortDirection);
        }

        /// <summary>
        /// Sends the search text with the current sort field and direction.
        /// </summary>
        protected override void MaterialSearch()
        {
            ApiClient.Search(MaterialCategoryType.Media, this.SearchContent, this.SortProperty, this.SortDirection);
        }

        /// <summary>
        /// Saves the chosen order first so the next LoadCategoryItems reads it back.
        /// </summary>
        protected override void MaterialSort()
        {
            SaveSortConfig();
            ApiClient.Sort(MaterialCategoryType.Media, this.SortProperty, this.SortDirection);
        }
        #endregion
    }
}
