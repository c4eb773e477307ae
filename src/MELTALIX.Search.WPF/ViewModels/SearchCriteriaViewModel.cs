/*
 * The criteria of a search: the selected cameras and the object type. Every change raises
 * PropertyChanged; construction raises none. SaveModel writes the criteria into a model.
 */
using System.Collections.Generic;
using System.Linq;
using MELTALIX.Search.WPF.Constants;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchCriteriaViewModel : ViewModelBase
    {
        private int _selectedObjectIndex;

        public SearchCriteriaViewModel()
        {
            // Any property change inside CameraSelection is raised again as a change of
            // CameraSelection itself. Bindings on this view model therefore see camera edits.
            CameraSelection.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(CameraSelection));
        }

        public CameraSelectionViewModel CameraSelection { get; } = new CameraSelectionViewModel();

        /// <summary>
        /// Objects and SelectedObjectIndex both refer to the same SearchCriteriaData.Objects list,
        /// so the index maps straight to an object type name.
        /// </summary>
        public IReadOnlyList<string> Objects => SearchCriteriaData.Objects;

        public int SelectedObjectIndex
        {
            get { return _selectedObjectIndex; }
            set { _selectedObjectIndex = value; OnPropertyChanged(nameof(SelectedObjectIndex)); }
        }

        public void SetObjectType(string objectType)
        {
            // IndexOf gives -1 for a name that is not in the list, and that -1 is stored as the
            // selection.
            SelectedObjectIndex = SearchCriteriaData.Objects.ToList().IndexOf(objectType);
        }

        /// <summary>
        /// Writes the cameras as GUID strings, in the order CameraSelection gives them, and the
        /// object as the name at SelectedObjectIndex. It is virtual, so a derived view model can
        /// override it.
        /// </summary>
        public virtual void SaveModel(SearchCriteriaModel model)
        {
            model.Cameras = CameraSelection.SelectedGuids.Select(guid => guid.ToString()).ToList();
            model.Object = SearchCriteriaData.Objects[SelectedObjectIndex];
        }
    }
}
