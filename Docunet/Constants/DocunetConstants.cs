/*
 * Application-wide constants: tab and history limits, embedded resource names, server request
 * paths, manual and update filter labels, file and folder names, scheduler job names and
 * preference keys. A few members are computed properties rather than constants. These read package
 * and version details from Xamarin.Essentials, or work out a platform label from Xamarin.Forms,
 * each time they are accessed.
 */
using PCLStorage;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Constants
{
    public static class DocunetConstants
    {
        public const int MAXTABCOUNT = 20;
        public const int MAXHISTORYLENGTH = 20;
        public const int PAGEDISPLAYTIMEOUT = 10000;
        public const string BrandingCode = "BRANDING";


        /// <summary>
        /// The branding resource name as embedded in the assembly.
        /// </summary>
        public const string DefaultBrandingAssemblyPath = "DocuNet.Assets.branding.vff";

        public const string EmailLogsRecipient = "support@viewer.example";
        public const string EmailLogsSubject = "Xamarin Viewer Logs";
        public const string EmailLogsBody = "!!! ADD A DESCRIPTION OF THE ISSUE HERE !!!";

        public const string IcuDataForAndroid = "Docunet.Android.Assets.icudt53l.dat";

        public const string IcuDataFile = "icudata.dat";
        public const string TmpIcuDataFile = "tmpicudata.dat";

        /// <summary>
        /// Built with PortablePath.DirectorySeparatorChar, so the separator matches the platform.
        /// This is why it is static readonly and not const.
        /// </summary>
        public static readonly string BrandingPath =
            "mobilebranding" + PortablePath.DirectorySeparatorChar + "clientHomeScreen.html";

        /// <summary>
        /// These three are read from AppInfo on every access and are not stored.
        /// </summary>
        public static string Identifier => AppInfo.PackageName;
        public static string Version => AppInfo.VersionString;
        public static string Build => AppInfo.BuildString;

        public static string LayoutType => "LAYOUT_2";

        /// <summary>
        /// Any platform other than Android or iOS is reported as XamarinUWP. If reading
        /// Device.RuntimePlatform throws, the label is UnitTest.
        /// </summary>
        public static string RuntimePlatform
        {
            get
            {
                try 
                {
                    return Device.RuntimePlatform == "Android" ? "XamarinAndroid" :
                            Device.RuntimePlatform == "iOS" ? "XamariniOS" :
                            "XamarinUWP";
                }
                catch 
                {
                    return "UnitTest";
                }
                
            }
        }

        public const string BrandingUpdateUri = "/get/branding";
        public const string ManualUpdateUri = "/query/manual/updates";
        /// <summary>
        /// A composite format string; callers fill {0} and {1}, for example through string.Format.
        /// The PubHub download path below takes three values.
        /// </summary>
        public const string ManualDownloadPath = "/get/manual/url/{0}/{1}";

        public const string PubHubBrandingUri = "/get/branding";
        public const string PubHubUpdateUrl = "/api/device/updates";
        public const string PubHubDownloadPath = "/get/manual/url/{0}/{1}/{2}";
        public const string CrewNetUri = "/rest/1/customers/notices";
        /// <summary>
        /// Ends with the noticeId query parameter, so the notice id is appended directly to this
        /// string.
        /// </summary>
        public const string CrewNetUpdateUri = "/rest/1/customers/notice?noticeId=";
        public const string DeleteProfileUri = "/api/device/deleteProfile";

        public const string AnnotationUpdateUri = "/query/annotation/updates";

        public const string GenericDeviceUri = "/api/device";

        public const string MandatoryOnlyFilter = "Mandatory Only";
        public const string MandatoryOptionalUpdatesOnlyFilter = "Mandatory + Updates for Optional";
        public const string AllAvailableFilter = "All Available";
        public const string InstalledFilter = "Installed";
        /// <summary>
        /// Item type values compared against update data: MANUAL_DELTA for a delta update and
        /// MANUAL for a full manual.
        /// </summary>
        public const string ManualDelta = "MANUAL_DELTA";
        public const string Manual = "MANUAL";
        public const string DELTAPREFIX = "delta-";
        public const string Thumbnails = "thumbnails";
        public const string DOTHTML = ".html";
        /// <summary>
        /// File name suffix for search result pages, alongside the plain DOTHTML extension.
        /// </summary>
        public const string SEARCHFILENAMESUFFIX = "_search.html";
        

        /// <summary>
        /// Change-type flags that mark whether an update adds, updates, deletes or only changes
        /// metadata.
        /// </summary>
        public const string AddFlag = "add";
        public const string UpdateFlag = "update";
        public const string DeleteFlag = "delete";
        public const string MetadataFlag = "metadata";
        public const string AnnotationsDb = "annotations.sqlite";
        public const string AnnotationPrefix = "annotationID";

        /// <summary>
        /// The minimum number of search results shown, and how many more are added each time.
        /// </summary>
        public const int MINSEARCHRESULTSTOSHOW = 5;
        public const int MORESEARCHRESULTSTOADD = 50;

        public const int UPDATEHISTORYMONTHS = 1;

        public const string AUDIENCEALL = "All";

        public const string CrewNetViewerHtml = "crewnetviewer.html";

        public const string CrewnetFolder = "crewnet";
        public const string CrewnetNoticesFolder = "notices";

        public const int DELETEREPORTDELAY = 25;

        /// <summary>
        /// Job names registered with the scheduler; the same strings must be used to find or cancel
        /// a job.
        /// </summary>
        public const string CronSchedulerCheckforUpdates = "CheckForUpdates";
        public const string CronSchedulerCleanUpExt = "ExtCleanup";
        public const string CronSchedulerMandatoryReadSign = "CheckMandatoryReadAndSign";

        public const string NetworkFailureMessage = "Connection to the Network has been lost. Check your connection and try again.";

        /// <summary>
        /// Key name under which the night mode setting is stored.
        /// </summary>
        public const string NightModeKey = "DNNightMode";
    }
}
