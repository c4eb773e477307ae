/*
 * The criteria of the deep search panel: those of SearchCriteriaViewModel, the rule filter and
 * the re-search state of the result searched again.
 */
using System.Windows.Media;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class DeepSearchCriteriaViewModel : SearchCriteriaViewModel
    {
        public DeepSearchCriteriaViewModel()
        {
            // Property initializers run before this body, so ReSearchViewModel already exists
            // here. The handler relays IsReSearch as IsReidSearch, whether the change comes from
            // the clear button or from the setter below.
            ReSearchViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ReSearchViewModel.IsReSearch))
                {
                    OnPropertyChanged(nameof(IsReidSearch));
                }
            };
        }

        public ReSearchViewModel ReSearchViewModel { get; } = new ReSearchViewModel();

        public RuleFilterViewModel RuleFilter { get; } = new RuleFilterViewModel();

        /// <summary>
        /// Holds no state of its own; the setter's change notification comes back through the relay
        /// set up in the constructor.
        /// </summary>
        public bool IsReidSearch
        {
            get { return ReSearchViewModel.IsReSearch; }
            set { ReSearchViewModel.IsReSearch = value; }
        }

        public void SetFullContentThumbnail(ImageSource thumbnail)
        {
            ReSearchViewModel.FullContentThumbnail = thumbnail;
        }

        public void SetKeyDetailThumbnail(ImageSource thumbnail)
        {
            ReSearchViewModel.KeyDetailThumbnail = thumbnail;
        }

        public void SetKeyDetailText(string text)
        {
            ReSearchViewModel.KeyDetailText = text;
        }

        public override void SaveModel(SearchCriteriaModel model)
        {
            // After the base criteria, this adds only IsReidSearch; the re-search thumbnails and
            // text are not copied into the model here.
            base.SaveModel(model);
            model.IsReidSearch = IsReidSearch;
        }
    }
}
