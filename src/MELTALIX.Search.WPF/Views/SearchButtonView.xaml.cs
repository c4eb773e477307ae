/*
 * Code-behind of the search button control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    public partial class SearchButtonView : UserControl
    {
        public SearchButtonView()
        {
            InitializeComponent();
        }
    }
}
