using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.MVVM;
using System;
using System.Windows.Input;

namespace MovieMaker.MaterialModule
{
    public partial class MaterialMainView : View
    {
        public static ICommand ImportFromPCCommand { get; set; }

        protected override Type VMType => typeof(MaterialVM);

        public MaterialMainView()
        {
            InitializeComponent();
        }
    }
}
