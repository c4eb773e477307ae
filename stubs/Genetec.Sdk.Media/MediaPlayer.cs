// Stand-in of the Genetec Security Center SDK's media player, which decodes no video: playing a
// camera live shows the camera's thumbnail.
using System;
using System.Windows.Controls;
using Genetec.Sdk.Entities;

namespace Genetec.Sdk.Media
{
    public enum PlayerState { Stopped, Playing }

    public class PlayerStateChangedEventArgs : EventArgs
    {
        public PlayerStateChangedEventArgs(PlayerState state) { State = state; }

        public PlayerState State { get; }
    }

    public class MediaPlayer : ContentControl
    {
        private Engine m_sdk;
        private Guid m_camera;

        public event EventHandler<PlayerStateChangedEventArgs> PlayerStateChanged;

        public void PreInitialize(Engine sdk)
        {
            m_sdk = sdk;
        }

        public void Initialize(Engine sdk, Guid camera)
        {
            m_sdk = sdk;
            m_camera = camera;
        }

        public void PlayLive()
        {
            Content = new Image { Source = (m_sdk?.GetEntity(m_camera) as Camera)?.Thumbnail };
            // Playing is raised right away, even when the engine or camera is missing and the
            // image stays empty, while the SDK's player first has to connect to the camera's
            // stream.
            PlayerStateChanged?.Invoke(this, new PlayerStateChangedEventArgs(PlayerState.Playing));
        }

        public void Stop()
        {
            Content = null;
            PlayerStateChanged?.Invoke(this, new PlayerStateChangedEventArgs(PlayerState.Stopped));
        }
    }
}
