/*
 * Code-behind of the camera selection control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    public partial class CameraSelectionView : UserControl
    {
        public CameraSelectionView()
        {
            InitializeComponent();
        }
    }
}
