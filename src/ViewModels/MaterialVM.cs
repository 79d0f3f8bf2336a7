/*
 * Drives the material panel. It builds eight header items, each pairing a translation key, a view
 * instance, a geometry name and a material type. Activating one through CurrentMaterialItem clears
 * every header's selection, loads the chosen item's data and records its version as seen.
 * Construction registers a callback with ApiClient whose material events are routed to the
 * matching view, subscribes to the ReShowGuide message, and starts a background fetch of online
 * material types. That fetch marks headers as new and makes them flicker until their version is
 * stored in the user config under FlickerKeyName, which SetNoFlicker writes whenever a header is
 * activated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.Bridge;
using MovieMaker.Config.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.Views;
using MovieMaker.Models;
using MovieMaker.Models.Model;
using MovieMaker.Models.OperationFlow;
using MovieMaker.Translation;
using MaterialType = MovieMaker.Models.MaterialType;
using MaterialModel = MovieMaker.MaterialModule.Models.MaterialModel;

namespace MovieMaker.MaterialModule.ViewModels
{
    public class MaterialVM : TranslationViewModel
    {
        /// <summary>
        /// User-config key holding a list of MaterialHeaderFlicker entries, one per material type,
        /// each with the version last opened for that type; read by SetMaterialHeaderNewTag and
        /// written by SetNoFlicker.
        /// </summary>
        private const string FlickerKeyName = "ProfessionalFlicker";

        /// <summary>
        /// Fixed set of eight header items filled in the constructor. Other methods find entries by
        /// TranslationKey, so the key strings used there must match the ones given here.
        /// </summary>
        private ObservableCollection<MaterialItemVM> _materialModelList;

        private MaterialModel _currentMaterialItem;
        /// <summary>
        /// One instance of each view lives as long as this view model, so ApiClient events can be
        /// routed to a view whether or not its header is selected.
        /// </summary>
        private MediaMaterialView _mediaMaterialView;
        private TransitionMaterialView _transitionMaterialView;
        private FilterMaterialView _filterMaterialView;
        private TextMaterialView _textMaterialView;
        private MotionMaterialView _motionMaterialView;
        private ElementsMaterialView _elementsMaterialView;
        private EffectMaterialView _visualEffectMaterialView;
        private AudioMaterialView _audioMaterialView;
        /// <summary>
        /// Resolved from the application's services and may be null; every use is null-conditional,
        /// so without it flicker state is neither read nor saved.
        /// </summary>
        private IUserConfig _userConfigService;

        [Translation("MaterialMainView_Click_Filters")]
        public string Click_Filters_Text { get; private set; }

        public ObservableCollection<MaterialItemVM> MaterialModelList
        {
            get { return _materialModelList; }
        }

        public MaterialModel CurrentMaterialItem
        {
            get => _currentMaterialItem;
            set
            {
                // ActivateSelected runs only when SetProperty reports a change, so assigning the
                // item that is already current does not reload its data or rewrite the flicker
                // config.
                if (SetProperty(ref _currentMaterialItem, value))
                {
                    ActivateSelected(value);
                }
            }
        }
        public MaterialVM()
        {
            // The ApiClient callback is registered before the views are assigned; the event
            // handlers call the views null-conditionally, so an event arriving in that gap does
            // nothing instead of throwing.
            SetMaterialEvent();
            _userConfigService = Application.Current.GetService<IUserConfig>();
            _mediaMaterialView = new MediaMaterialView();
            _audioMaterialView = new AudioMaterialView();
            _transitionMaterialView =new TransitionMaterialView();
            _filterMaterialView =new FilterMaterialView();
            _textMaterialView=new TextMaterialView();
            _motionMaterialView=new MotionMaterialView();
            _elementsMaterialView=new ElementsMaterialView();
            _visualEffectMaterialView = new EffectMaterialView();
            // Each item takes its header's translation key, its view, a geometry name and its
            // material type.
            _materialModelList = new ObservableCollection<MaterialItemVM>()
            {
                new MaterialItemVM("MaterialModule_Media_Header",
                                   _mediaMaterialView,
                                   "MediaGeometry",
                                    MaterialType.MeidaMaterial),
                new MaterialItemVM("MaterialModule_Audio_Header",
                                   _audioMaterialView,
                                   "NavAudioGeometry",
                                   MaterialType.AudioMaterial),
                new MaterialItemVM("MaterialModule_Text_Header",
                                   _textMaterialView,
                                   "TextGeometry",
                                   MaterialType.TextMaterial),
                new MaterialItemVM("MaterialModule_Transitions_Header",
                                   _transitionMaterialView,
                                   "TransitionGeometry",
                                   MaterialType.TransitionMaterial),
                new MaterialItemVM("MaterialModule_Effects_Header",
                                   _visualEffectMaterialView,
                                   "EffectGeometry",
                                    MaterialType.EffectMaterial),
                new MaterialItemVM("MaterialModule_Filters_Header",
                                   _filterMaterialView,
                                   "FilterGeometry",
                                   MaterialType.FilterMaterial),
                new MaterialItemVM("MaterialModule_Elements_Header",
                                   _elementsMaterialView,
                                   "ElementsGeometry",
                                   MaterialType.ElementsMaterial),
                new MaterialItemVM("MaterialModule_Motion_Header",
                                   _motionMaterialView,
                                   "MotionGeometry",
                                   MaterialType.MotionMaterial),
            };
            // Any object message sent through the default Messenger with the ReShowGuide token
            // calls DoReShowGuide.
            Messenger.Default.Register<object>(this, MovieMaker.Models.Model.EnumType.MessageTokenType.ReShowGuide, DoReShowGuide);
            // Not awaited, so construction finishes before the online types arrive and the headers
            // gain their new marks later.
            LoadOnlineMaterialType();
        }

        private async Task LoadOnlineMaterialType()
        {
            // The API call runs on a thread-pool thread; the await resumes on the caller's
            // synchronization context, so when the constructor runs on the UI thread the header
            // properties are updated there.
            var result = await Task.Factory.StartNew(() => { return ApiClient.LoadOnlineMaterialType(); });
            SetMaterialHeaderNewTag(result);
        }

        /// <summary>
        /// A null list leaves every header unchanged.
        /// </summary>
        private void SetMaterialHeaderNewTag(List<OnlineMaterialType> onlineMaterialTypes)
        {
            if (onlineMaterialTypes != null)
            {
                // Read once before the loop; it holds the version last opened for each type.
                List<MaterialHeaderFlicker> materialHeaderFlickers = _userConfigService?.Get<List<MaterialHeaderFlicker>>(FlickerKeyName);
                foreach (var onlineMaterialType in onlineMaterialTypes)
                {
                    if (onlineMaterialType.IsNew)
                    {
                        MaterialItemVM materialItemVM = null;
                        // Only six types are mapped here; a new media or motion type, or any other
                        // value, leaves materialItemVM null and is skipped.
                        switch (onlineMaterialType.MaterialType)
                        {
                            case MovieMaker.Models.MaterialType.AudioMaterial:
                                materialItemVM = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Audio_Header"; });
                                break;

                            case MovieMaker.Models.MaterialType.TextMaterial:
                                materialItemVM = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Text_Header"; });
                                break;

                            case MovieMaker.Models.MaterialType.TransitionMaterial:
                                materialItemVM = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Transitions_Header"; });
                                break;

                            case MovieMaker.Models.MaterialType.EffectMaterial:
                                materialItemVM = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Effects_Header"; });
                                break;

                            case MovieMaker.Models.MaterialType.FilterMaterial:
                                materialItemVM = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Filters_Header"; });
                                break;

                            case MovieMaker.Models.MaterialType.ElementsMaterial:
                                materialItemVM = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Elements_Header"; });
                                break;
                        }
                        if (materialItemVM != null)
                        {
                            materialItemVM.Version = onlineMaterialType.Version;
                            materialItemVM.IsNew = true;
                            // Flicker is raised only when no stored entry matches both type and
                            // version. Example: stored {AudioMaterial, 3}; an online AudioMaterial
                            // at version 3 sets IsNew but leaves Flicker as it was, while version
                            // 4 sets Flicker to true.
                            if (materialHeaderFlickers == null || !materialHeaderFlickers.Any(t => { return t.Type == onlineMaterialType.MaterialType && t.Version == onlineMaterialType.Version; }))
                            {
                                materialItemVM.Flicker = true;
                            }
                        }
                    }
                }
            }
        }

        private void DoReShowGuide(object obj)
        {
            // The pattern also fails when nothing is selected, so a null selection stays null and
            // only the guide is reshown.
            if (CurrentMaterialItem is MaterialItemVM vM && vM.TranslationKey != "MaterialModule_Media_Header")
            {
                // Assigning through the property runs ActivateSelected, which loads the media
                // header's data and stops its flicker.
                CurrentMaterialItem = _materialModelList.FirstOrDefault(t => { return t.TranslationKey == "MaterialModule_Media_Header"; });
            }
            _mediaMaterialView.DoReShowGuide();
        }

        private void ActivateSelected(MaterialModel selectedItem)
        {
            if (selectedItem != null)
            {
                // ToList gives a List so ForEach can be used; every header, including the one
                // being selected, is marked unselected.
                _materialModelList.ToList().ForEach(s => { s.SetSelected(false); });
                selectedItem.LoadData();
                // Called on every activation, so opening a header records its current version and
                // clears its flicker even when it was not marked new.
                SetNoFlicker(selectedItem);
            }
        }

        /// <summary>
        /// Upserts the entry for this item's type with the item's current Version and saves the
        /// whole list back. Example: with stored [{TextMaterial, 2}], selecting Text at version 5
        /// changes that entry to 5, and selecting Audio at version 1 appends {AudioMaterial, 1}.
        /// Without a config service the list is built fresh and then discarded.
        /// </summary>
        private void SetNoFlicker(MaterialModel selectedItem)
        {
            List<MaterialHeaderFlicker> materialHeaderFlickers = _userConfigService?.Get<List<MaterialHeaderFlicker>>(FlickerKeyName);
            if (materialHeaderFlickers == null)
            {
                materialHeaderFlickers = new List<MaterialHeaderFlicker>();
            }
            var headerFlicker = materialHeaderFlickers?.FirstOrDefault(t => t.Type == selectedItem.Type);
            if (headerFlicker == null)
            {
                headerFlicker = new MaterialHeaderFlicker()
                {
                    Type = selectedItem.Type,
                    Version = selectedItem.Version
                };
                materialHeaderFlickers.Add(headerFlicker);
            }
            // Also reached for an existing entry, overwriting the older version it held.
            headerFlicker.Version = selectedItem.Version;
            selectedItem.Flicker = false;
            _userConfigService?.Set(FlickerKeyName, materialHeaderFlickers);
        }

        private void SetMaterialEvent()
        {
            ApiClient.SetMaterialEvent(OnMaterialEvent);
        }

        /// <summary>
        /// Statuses not listed here are ignored.
        /// </summary>
        private void OnMaterialEvent(MaterialEventEntity eventEntity)
        {
            switch (eventEntity.Status)
            {
                case MaterialEventType.AddMaterial:
                    OnAddMaterialCounter(eventEntity);
                    break;

                case MaterialEventType.ReduceMaterial:
                    OnReduceMaterialCounter(eventEntity);
                    break;

                case MaterialEventType.ClearSelect:
                    OnClearMaterialSelectCounter();
                    break;

                case MaterialEventType.RefreshCategory:
                    OnRefreshCategory(eventEntity);
                    break;

                case MaterialEventType.RefreshCategoryItems:
                    OnRefreshCategoryItems(eventEntity);
                    break;
            }
        }

        /// <summary>
        /// Counter changes go only to the media and audio views; the other views are not told.
        /// </summary>
        private void OnAddMaterialCounter(MaterialEventEntity eventEntity)
        {
            MovieMaker.Models.MaterialModel material = eventEntity.Material;
            _mediaMaterialView?.AddMaterialCounter(material);
            _audioMaterialView?.AddMaterialCounter(material);
        }
        private void OnReduceMaterialCounter(MaterialEventEntity eventEntity)
        {
            MovieMaker.Models.MaterialModel material = eventEntity.Material;
            _mediaMaterialView?.ReduceMaterialCounter(material);
            _audioMaterialView?.ReduceMaterialCounter(material);
        }

        private void OnClearMaterialSelectCounter()
        {
            _mediaMaterialView?.ClearMaterialSelectCounter();
            _audioMaterialView?.ClearMaterialSelectCounter();
        }

        /// <summary>
        /// Sends the new categories to the single view whose category type matches; unmatched types
        /// are ignored.
        /// </summary>
        private void OnRefreshCategory(MaterialEventEntity eventEntity)
        {
            switch (eventEntity.Type)
            {
                case MaterialCategoryType.Media:
                    _mediaMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.Transition:
                    _transitionMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.Filter:
                    _filterMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.Text:
                    _textMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.Motion:
                    _motionMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.Elements:
                    _elementsMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.VisualEffect:
                    _visualEffectMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
                case MaterialCategoryType.Audio:
                    _audioMaterialView?.RefreshCategory(eventEntity.Categories);
                    break;
            }
        }

        /// <summary>
        /// Same routing as OnRefreshCategory, but the category name and its materials are passed
        /// along with the categories.
        /// </summary>
        private void OnRefreshCategoryItems(MaterialEventEntity eventEntity)
        {
            switch (eventEntity.Type)
            {
                case MaterialCategoryType.Media:
                    _mediaMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.Transition:
                    _transitionMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.Filter:
                    _filterMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.Text:
                    _textMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.Motion:
                    _motionMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.Elements:
                    _elementsMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.Audio:
                    _audioMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
                case MaterialCategoryType.VisualEffect:
                    _visualEffectMaterialView?.RefreshCategoryItems(eventEntity.Categories, eventEntity.CategoryName, eventEntity.Materials);
                    break;
            }
        }
        
    }
}
