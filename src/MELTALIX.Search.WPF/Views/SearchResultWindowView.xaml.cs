/*
 * Code-behind of the search results control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    public partial class SearchResultWindowView : UserControl
    {
        public SearchResultWindowView()
        {
            InitializeComponent();
        }
    }
}
