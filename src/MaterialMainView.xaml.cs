using MovieMaker.DependencyInjection;
using MovieMaker.MaterialModule.GuideView;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.MVVM;
using MovieMaker.Translation;
using MovieMaker.UICommon;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MovieMaker.MaterialModule
{
    /// <summary>
    /// The material library panel: one tab per kind of material, over MaterialVM.
    /// </summary>
    public partial class MaterialMainView : View
    {
        /// <summary>
        /// The "import from PC" command, set by the media panel's view model.
        /// </summary>
        public static ICommand ImportFromPCCommand { get; set; }

        protected override Type VMType => typeof(MaterialVM);

        static MaterialMainView()
        {
            LanguageExtend.Register(MovieMaker.MaterialModule.Resources.Culture.Language.ResourceManager);
        }

        public MaterialMainView()
        {
            InitializeComponent();
            tabControl.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Once the tabs exist, the guide gets its pages: the Audio tab's, then the Filters tab's.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (tabControl.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }
            tabControl.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;

            var guideService = Application.Current.GetService<GuideViewService>();
            if (guideService == null)
            {
                return;
            }
            guideService.AddPage(new AudioGuideView(guideService) { TabItem = GetTab("MaterialModule_Audio_Header") });
            guideService.AddPage(new EffectGuideView(guideService) { TabItem = GetTab("MaterialModule_Filters_Header") });
        }

        private TabItem GetTab(string translationKey)
        {
            var item = (DataContext as MaterialVM).MaterialModelList.First(t => t.TranslationKey == translationKey);
            return tabControl.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
        }
    }
}
