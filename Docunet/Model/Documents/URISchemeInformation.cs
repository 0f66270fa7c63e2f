/*
 * Parses the launch deep link held by the shared URI scheme singleton into a designator, document
 * code, preferred revision, anchor, settings configuration and open-only, settings, safe-mode and
 * debug-mode flags. No property caches anything: each read re-fetches and URL-decodes the
 * singleton's URI, strips the scheme header with RemoveDocunetDeepLinkHeader and splits the rest
 * on '/' or '#'. Designator and Code are found by matching path segments against the user and
 * document services, so their results follow those services' current contents. Reading IsSafeMode
 * also pushes the flag into ViewModelBase.
 */
using Docunet.Model.Settings;
using Docunet.Services;
using Docunet.ViewModels;
using Prism.Logging;
using System;
using System.Linq;
using Utilities = Docunet.Utilities;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Model.Documents
{

    public class URISchemeInformation
    {
        /// <summary>
        /// Injected services kept for lookups on every property read: _userService matches
        /// designators and _docunetService matches document codes.
        /// </summary>
        IDocumentService _docunetService;
        readonly IUserService _userService;
        readonly DocunetConfiguration _docunetConfiguration;

        /// <summary>
        /// This is the full uri
        /// eg. docunet://01.01.01.3090/04.1-GA-001/5456545454/111635982
        /// </summary>
        public string Uri
        {
            get
            {
                return GetUri();
            }
        }
        /// <summary>
        /// This is the designator if it's at the beginning or end of the Uri
        /// </summary>
        public string Designator
        {
            get
            {
                return GetDesignator();
            }
        }   
        /// <summary>
        /// This is the doc code if it's at the beginning or end of the Uri
        /// </summary>
        public string Code
        {
            get
            {
                return GetCode();
            }
        }
        /// <summary>
        /// This is the revision if it's at the end of the Uri
        /// </summary>
        public string PrefferedRevision
        {
            get
            {
                return GetPrefferedRevision();
            }
        }
        /// <summary>
        /// This is the anchor
        /// </summary>
        public string Anchor
        {
            get
            {
                return GetAnchor();
            }
        }

        /// <summary>
        /// True if the uri has just docunet:// in which case it's just a normal open request
        /// </summary>
        public bool IsOnlyOpen
        {
            get
            {
                return CheckIsOnlyOpen();
            }
        }

        /// <summary>
        /// True if the uri is for settings
        /// </summary>
        public bool IsSettings
        {
            get
            {
                return CheckIsSettings();

            }
        }

        /// <summary>
        /// True if safemode is set in the URI
        /// </summary>
        public bool IsSafeMode
        {
            get
            {
                return CheckIsSafeMode();
            }
        }

        ILoggingService _loggingService;
        /// <summary>
        /// Resolves the logger from the Prism container on first use. If resolution throws, the
        /// exception is swallowed and null is returned, and resolution is tried again on the next
        /// read.
        /// </summary>
        ILoggingService LoggingService
        {
            get
            {
                if (_loggingService == null)
                {
                    try
                    {
                        _loggingService = (ILoggingService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILoggingService));

                    }
                    catch
                    {

                    }
                }

                return _loggingService;
            }
        }

        public bool IsDebugMode
        {
            get
            {
                return CheckDebugMode();
            }
        }

        bool CheckDebugMode()
        {
            return Uri.Contains("debugmode");
        }

        public Configuration Config
        {
            get
            {
                return GetConfiguration();
            }
        }

        public URISchemeInformation(IDocumentService docunetService, IUserService userService, DocunetConfiguration docunetConfiguration)

        {

            _docunetService = docunetService;
            _userService = userService;
            _docunetConfiguration = docunetConfiguration;
        }

        bool CheckIsOnlyOpen()
        {
            var URIScheme = RemoveDocunetDeepLinkHeader();
            if (URIScheme.Equals(string.Empty) || URIScheme.Equals("/"))
            {
                return true;
            }

            return false;
        }

        bool CheckIsSettings()
        {
            var URIScheme = RemoveDocunetDeepLinkHeader();
            URIScheme = URIScheme.Replace("/", "");
            if (URIScheme.StartsWith("settings"))
            {
                return true;
            }

            return false;
        }

        bool CheckIsSafeMode()
        {
            var isSafeMode = Uri.Contains("safemode");
            // Side effect: every read of IsSafeMode updates the global safe-mode state in
            // ViewModelBase.
            ViewModelBase.SetSafeMode(isSafeMode);
            return isSafeMode;
        }

        string GetUri()
        {
            Utilities.UriScheme.URISchemeSingleton uri = Utilities.UriScheme.URISchemeSingleton.GetInstance();
            if (uri.UriScheme == null)
            {
                return string.Empty;
            }
            // Decoding turns escapes such as %23 into '#' and '+' into a space, so the later '#'
            // and '/' splits see the decoded characters.
            string DecodedUri = System.Web.HttpUtility.UrlDecode(uri.UriScheme.OriginalString);

            return DecodedUri;
        }

        Configuration GetConfiguration()

        {
            // Returns null for any URI that is not a settings link. The Configuration built here
            // is discarded in that case.
            var config = new Configuration(_docunetConfiguration);
            var uriScheme = RemoveDocunetDeepLinkHeader();
            uriScheme = uriScheme.Replace("/", "");

            if (!uriScheme.StartsWith("settings"))
            {
                return null;

            }

            uriScheme = uriScheme.Replace("settings?", "");

            string[] commands = uriScheme.Split('&');

            foreach (string command in commands)
            {
                config.AssignValues(command.Split('='));
            }

            return config;
        }

        string RemoveDocunetDeepLinkHeader(string stringToSplit = null)

        {

            var URIScheme = "";
            if (string.IsNullOrEmpty(stringToSplit))
            {
                stringToSplit = Uri;
            }
            if (stringToSplit.Contains("://"))
            {

                URIScheme = stringToSplit.Substring(stringToSplit.IndexOf("://") + 3);
            }
            else
                if (stringToSplit.Contains(":/"))
            {
                URIScheme = stringToSplit.Substring(stringToSplit.IndexOf(":/") + 2);
            }
            return URIScheme;
        }

        string GetDesignator()

        {
            var Designator = string.Empty;
            if (Uri == string.Empty)

            {

                return Designator;

            }

            // The first segment that exactly equals some user's Designator wins. A segment
            // carrying an anchor, such as "D#x", will not match.
            string[] URISchemeArray = SplitUriBySlash(Uri);

            foreach (string Item in URISchemeArray)

            {

                Dordetro.Core.Model.AppData.UserProfile user = _userService.AllUsers.FirstOrDefault(u => u.Designator.Equals(Item));

                if (user != null)

                {

                    Designator = Item;

                    break;

                }

            }

            return Designator;

        }



        string GetCode()

        {

            var Code = string.Empty;
            LoggingService.Log("*******", Category.Debug, Priority.High);
            if (Uri == string.Empty)

            {

                return Code;

            }

            string[] URISchemeArray = SplitUriBySlash(Uri);
            // Logs each path segment at debug level before the lookup.
            URISchemeArray.ToList().ForEach(i => LoggingService.Log("URI - " + i.ToString(), Category.Debug, Priority.High));

            foreach (string Item in URISchemeArray)


            {

                string Item2 = Item;
                // Only the part before the first '#' is looked up, so "111635982#sec" is tried as
                // "111635982". The first segment for which GetDocument returns non-null becomes
                // the code.
                if (Item2.Contains("#"))
                {
                    Item2 = Item2.Split('#')[0];
                }
                if (_docunetService.GetDocument(Item2) != null)


                {
                    Code = Item2;
                    LoggingService.Log("Got docCode - " + Item2, Category.Debug, Priority.High);
                    break;

                }

            }
            LoggingService.Log("Code - " + Code, Category.Debug, Priority.High);

            return Code;

        }

        string GetPrefferedRevision()

        {

            if (Uri == string.Empty)
            {

                return "";

            }
                               

            var URIScheme = RemoveDocunetDeepLinkHeader();

            string[] URISchemeArray = URIScheme.Split(new char[] { '/' });



            if (URISchemeArray.Length > 2 && !Designator.Equals(string.Empty))    //docunet://01.01.04.2299/e1630e3a3a05469b8932f038e64c7a1f/2222

            {

                var Split = URISchemeArray[2].Split(new char[] { '#' });

                // An empty third segment, such as one left by a trailing slash, yields no
                // revision, and so does a segment containing two or more '#' characters.
                if (Split.Length == 1 && !string.IsNullOrEmpty(Split[0]))
                {
                    return Split[0];                                //The Item at position 2
                }

                if (Split.Length == 2)

                {

                    return Split[0];                                //The Item at position 2

                }

            }

            else if (URISchemeArray.Length > 1 && Designator.Equals(string.Empty)) //docunet://e1630e3a3a05469b8932f038e64c7a1f/2222

            {

                var Split = URISchemeArray[1].Split(new char[] { '#' });

                if (Split.Length == 2)

                {

                    return Split[0];                                //The Item at position 1

                }
                else if (Split.Length == 1 && !string.IsNullOrEmpty( Split[0]))
                {
                    return Split[0];                                //The Item at position 1
                }


            }


            return "";

        }

        string GetAnchor()

        {

            if (Uri == string.Empty)

            {

                return "";

            }



            // Takes the text between the first and second '#' of the whole decoded URI, e.g.
            // "a#b#c" gives "b", and "a#" gives "".
            if (Uri.Contains("#"))

            {

                var Split = Uri.Split(new char[] { '#' });

                return Split[1];

            }



            return "";

        }


        string[] SplitUriBySlash(string stringToSplit)

        {

            var uriWithoutHeader = RemoveDocunetDeepLinkHeader(stringToSplit);

            string[] URISchemeArray = uriWithoutHeader.Split(new char[] { '/' });

            return URISchemeArray;

        }



    }

}
