using System.Windows;
using System.Windows.Controls;
using MELTALIX.DeepSearch.Common.TilePages;
using MELTALIX.Search.WPF.Genetec.ViewModels;
using System.Windows.Threading;

namespace MELTALIX.DeepSearch.Client.TilePages
{
    public partial class DeepSearchTilePageView : UserControl
    {
        public DeepSearchTilePageView()
        {
            InitializeComponent();
        }
    }
}
