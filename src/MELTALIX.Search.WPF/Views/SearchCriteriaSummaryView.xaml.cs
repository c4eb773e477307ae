/*
 * Code-behind of the criteria summary control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    public partial class SearchCriteriaSummaryView : UserControl
    {
        public SearchCriteriaSummaryView()
        {
            InitializeComponent();
        }
    }
}
