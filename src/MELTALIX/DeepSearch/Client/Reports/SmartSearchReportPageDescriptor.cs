/*
 * Describes the smart search report page to the workspace: a fixed name, description, red icon
 * colour, category GUID and report type GUID. The icon and thumbnail come from packed assembly
 * resources loaded once in the constructor, and the page is available only while the SDK
 * connection is up.
 */
using Genetec.Sdk.Workspace.Pages;
using System;
using System.Linq;
using System.Windows.Media;
using Genetec.Sdk;

namespace MELTALIX.DeepSearch.Client.Reports
{
    public class SmartSearchReportPageDescriptor : PageDescriptor
    {
        #region Public Properties

        public override Guid CategoryId
        {
            get { return new Guid("{789E8929-5211-47bc-B834-2F27513D332C}"); }
        }

        public override string Description
        {
            get
            {
                return "Search for video sequence according to the VCA (Video Content Analysis) metadata from camera videos.";
            }
        }


        /// <summary>
        /// Get-only auto-property, so it can be assigned only in the constructor; it keeps the
        /// bitmap loaded there for the descriptor's lifetime.
        /// </summary>
        public override ImageSource Icon { get; }

        public override TaskIconColor IconColor
        {
            get { return TaskIconColor.Red; }
        }

        public override string Name
        {
            get { return "MELTALIX Smart Search"; }
        }

        public override ImageSource Thumbnail { get; }

        public override Guid Type
        {
            // Returns the GUID held by SmartSearchReportFields, so the page and that field set
            // share one identifier.
            get { return Common.Reports.SmartSearchReportFields.ReportGuid; }
        }

        #endregion

        #region Constructor

        public SmartSearchReportPageDescriptor()
            : base()
        {
            Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/BelvaDor;Component/Resources/VCA-small.png", UriKind.RelativeOrAbsolute));
            Thumbnail = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/BelvaDor;Component/Resources/VCA.png", UriKind.RelativeOrAbsolute));
        }

        #endregion

        #region Public Method
        /// <summary>
        /// The check rests only on connection state: while connected the page is offered, and no
        /// per-user privilege is checked here.
        /// </summary>
        public override bool HasPrivilege()
        {
            return m_sdk.IsConnected;
        }

        #endregion
    }
}
