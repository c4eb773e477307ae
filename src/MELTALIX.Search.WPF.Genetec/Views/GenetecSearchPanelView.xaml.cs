/*
 * Code-behind for the search panel view; its constructor only loads the XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Genetec.Views
{
    public partial class GenetecSearchPanelView : UserControl
    {
        public GenetecSearchPanelView()
        {
            InitializeComponent();
        }
    }
}
