/*
 * Describes the task tile for the workspace. It sets a fixed category, name, description and green
 * icon colour, loads the icon and thumbnail from pack resources, and takes its tile type id from
 * DeepSearchTileFields.
 */
using System;
using MELTALIX.DeepSearch.Common.TilePages;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Genetec.Sdk.Workspace.Pages;

namespace MELTALIX.DeepSearch.Client.TilePages
{
    public class DeepSearchTilePageDescriptor : PageDescriptor
    {
        #region Public Properties

        public override Guid CategoryId => new Guid("{789E8929-5211-47bc-B834-2F27513D332C}");

        public override string Description => "Search for people or vehicles from cameras equipped with Vision Object Analytics.";

        public override ImageSource Icon { get;}

        public override TaskIconColor IconColor => TaskIconColor.Green;

        public override string Name => "MELTALIX Deep Search";

        public override ImageSource Thumbnail { get; }

        public override Guid Type => DeepSearchTileFields.TileGuid;

        public DeepSearchTilePageDescriptor()
        {
            Icon = new BitmapImage(new Uri("pack://application:,,,/BelvaDor;Component/Resources/MeltalixDeepSearch.png", UriKind.RelativeOrAbsolute));
            Thumbnail = new BitmapImage(new Uri("pack://application:,,,/BelvaDor;Component/Resources/MeltalixDeepSearch.ico", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// The task is offered whenever the SDK is connected; no other privilege is checked here.
        /// </summary>
        public override bool HasPrivilege()
        {
            return m_sdk.IsConnected;
        }

        #endregion
    }
}
