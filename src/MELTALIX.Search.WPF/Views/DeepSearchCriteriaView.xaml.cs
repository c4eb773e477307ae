/*
 * Code-behind of the deep search criteria control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    public partial class DeepSearchCriteriaView : UserControl
    {
        public DeepSearchCriteriaView()
        {
            InitializeComponent();
        }
    }
}
