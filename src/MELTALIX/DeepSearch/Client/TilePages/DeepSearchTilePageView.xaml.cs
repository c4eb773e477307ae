/*
 * Code-behind for the tile page view; it only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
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
