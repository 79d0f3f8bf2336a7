using System.Windows.Controls;

namespace MovieMaker.MaterialModule.CustomControls
{
    public partial class TreeListBox : UserControl
    {
        public TreeListBox()
        {
            InitializeComponent();
        }

        public void ScrollToDefault()
        {
        }
    }
}
