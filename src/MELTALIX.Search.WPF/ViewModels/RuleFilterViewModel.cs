/*
 * The popup of the rule filter: where it opens beside its button.
 */
using System.Windows.Controls.Primitives;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class RuleFilterViewModel : ViewModelBase
    {
        private PlacementMode _popupPlacement = PlacementMode.Bottom;

        public PlacementMode PopupPlacement
        {
            get { return _popupPlacement; }
            private set { _popupPlacement = value; OnPropertyChanged(nameof(PopupPlacement)); }
        }

        public void SetPopupPlacementRight(bool right)
        {
            PopupPlacement = right ? PlacementMode.Right : PlacementMode.Bottom;
        }
    }
}
