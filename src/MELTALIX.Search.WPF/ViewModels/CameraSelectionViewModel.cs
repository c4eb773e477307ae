/*
 * The cameras a search can use and which of them are selected. A change of selection raises
 * PropertyChanged for SelectedGuids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class CameraSelectionViewModel : ViewModelBase
    {
        public ObservableCollection<CameraModel> Cameras { get; } = new ObservableCollection<CameraModel>();

        /// <summary>
        /// Computed anew on each read, in the order of Cameras. new Guid throws if a selected
        /// camera's CameraGuid is null or not a GUID.
        /// </summary>
        public List<Guid> SelectedGuids => Cameras.Where(camera => camera.IsSelected).Select(camera => new Guid(camera.CameraGuid)).ToList();

        public void ClearCameraList()
        {
            foreach (var camera in Cameras)
            {
                // Unsubscribes before clearing, so cameras that are removed no longer raise
                // SelectedGuids changes.
                camera.PropertyChanged -= Camera_PropertyChanged;
            }
            Cameras.Clear();
            OnPropertyChanged(nameof(SelectedGuids));
        }

        public void AddCamera(CameraModel camera)
        {
            camera.PropertyChanged += Camera_PropertyChanged;
            Cameras.Add(camera);
            // Raises only for a camera that is already selected, since an unselected one does not
            // change the selection.
            if (camera.IsSelected)
            {
                OnPropertyChanged(nameof(SelectedGuids));
            }
        }

        private void Camera_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected matters; changes such as Thumbnail are ignored.
            if (e.PropertyName == nameof(CameraModel.IsSelected))
            {
                OnPropertyChanged(nameof(SelectedGuids));
            }
        }
    }
}
