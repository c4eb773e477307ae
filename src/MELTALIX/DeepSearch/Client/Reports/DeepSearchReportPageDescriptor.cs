/*
 * Describes the deep-search report page to the workspace: its category, description, name, red
 * task icon colour, and the icon and thumbnail images loaded from pack resources. Type returns the
 * shared DeepSearchReportFields.ReportGuid, so the page uses the same report identifier as the
 * rest of the plugin. HasPrivilege grants access only while the base's SDK connection is up.
 */
using global::MELTALIX.DeepSearch.Common.Reports;
using Genetec.Sdk.Workspace.Pages;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MELTALIX.DeepSearch.Client.Reports
{
    public class DeepSearchReportPageDescriptor : PageDescriptor
    {
        #region Properties

        public override Guid CategoryId
        {
            get
            {
                // A new Guid is parsed from the same fixed string on each read, so the value never
                // changes between reads.
                return new Guid("{789E8929-5211-47bc-B834-2F27513D332C}");
            }
        }

        public override string Description
        {
            get
            {
                return "Search for people or vehicles from cameras equipped with Vision Object Analytics.";
            }
        }

        public override ImageSource Icon { get; }

        public override TaskIconColor IconColor
        {
            get { return TaskIconColor.Red; }
        }

        public override string Name
        {
            get { return "MELTALIX Deep Search"; }
        }

        public override ImageSource Thumbnail { get; }

        public override Guid Type
        {
            get { return DeepSearchReportFields.ReportGuid; }
        }

        #endregion

        #region Main routines
        public DeepSearchReportPageDescriptor()
        {
            // Both images are created once here and exposed through get-only properties.
            Icon = new BitmapImage(new Uri("pack://application:,,,/BelvaDor;Component/Resources/MeltalixDeepSearch.png", UriKind.RelativeOrAbsolute));
            Thumbnail = new BitmapImage(new Uri("pack://application:,,,/BelvaDor;Component/Resources/MeltalixDeepSearch.ico", UriKind.RelativeOrAbsolute));
        }
        #endregion

        #region Overloaded methods
        public override bool HasPrivilege()
        {
            return m_sdk.IsConnected;
        }

        #endregion
    }
}
