/*
 * Code-behind of the deep search configuration page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.DeepSearch.Client.ConfigPages
{
    public partial class DeepSearchConfigPageView : UserControl
    {
        public DeepSearchConfigPageView()
        {
            InitializeComponent();
        }
    }
}
