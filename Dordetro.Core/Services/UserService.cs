/*
 * Manages user profiles stored through the persistence service. It keeps a cached query of all
 * profiles, tracks the signed-in profile, and signs users in and out by stamping and saving
 * LastLogin and LastLogout. RemoveProfile, CreateNewUserProfile and a successful UpdateProfile
 * rescan the cache. Sign-in attempts, the latest-profile lookup and logout each raise
 * ResetNetworkConnection.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.Services
{
    public class UserService : BindableBase, IUserService
    {
        /// <summary>
        /// Raised from the CurrentUser setter on every assignment, including one that leaves the
        /// value unchanged.
        /// </summary>
        public event EventHandler ProfileChanged;
        public event EventHandler ResetNetworkConnection;

        private readonly IPersistenceService PersistenceService;
        private readonly ILoggingService LoggerFacade;

        public ILoggingService Logger { get { return this.LoggerFacade; } }

        private UserProfile _currentUser;
        public UserProfile CurrentUser {
            get {
                // Every read moves LastUserAccess to now, including internal reads such as
                // CurrentUserId and Logout.
                LastUserAccess = DateTime.Now;
                return _currentUser; 
            }
            set
            {
                SetProperty(ref _currentUser, value);
                if (ProfileChanged != null)
                {
                    ProfileChanged(this, new EventArgs());
                }
                // Tags log output as "Designator:FullName"; with no user both parts are empty,
                // which gives ":".
                this.LoggerFacade.SetCurrentUser(_currentUser?.Designator + ":" + _currentUser?.FullName);
            }
        }

        public string CurrentUserId => CurrentUser?.DeviceID;

        public DateTime LastUserAccess { get; private set; } = DateTime.Now;

        private IQueryable<UserProfile> _allUsers;

        /// <summary>
        /// Refreshed only by ScanForUsers; AttemptToLogin and Logout save records without
        /// rescanning.
        /// </summary>
        public IQueryable<UserProfile> AllUsers
        {
            get { return _allUsers; }
            set
            {
                SetProperty(ref _allUsers, value);
            }
        }

        public UserService(ILoggingService loggerFacade, IPersistenceService persistenceService)
        {
            this.LoggerFacade = loggerFacade;
            this.PersistenceService = persistenceService;
            ScanForUsers();
        }

        /// <summary>
        /// Obtain the user profiles from the database
        /// </summary>
        public void ScanForUsers()
        {
            LoggerFacade.Log("Scanning database for users", Prism.Logging.Category.Debug, Prism.Logging.Priority.Low);
            AllUsers = PersistenceService.GetAllRecords<UserProfile, IUserProfileRecord>().AsQueryable();
        }

        /// <summary>
        /// log in based on details provided or current user id
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public bool AttemptToLogin(UserProfile profile = null, bool replace = false)
        {
            // Raised before anything else, even when the attempt fails. With no profile argument,
            // GetLatestProfile raises it a second time.
            ResetNetworkConnection?.Invoke(this, new EventArgs());
            if (profile == null)
            {
                profile = GetLatestProfile();
            }

            if (profile != null)
            {
                if (replace)
                {
                    // replace needs a stored profile matching on Name, Designator and UsernetUri.
                    // That profile's document token JSON is carried over when it is non-empty, and
                    // the stored record is then replaced by the given profile.
                    var matchingUser = GetMatchingUser(profile);
                    if (matchingUser.DocumentTokensJson.Length > 0)
                    {
                        profile.DocumentTokensJson = matchingUser.DocumentTokensJson;
                        profile.ProcessDocumentTokens = true;
                    }
                    PersistenceService.DeleteRecord(matchingUser);
                    PersistenceService.CreateRecord(profile);
                }
                
                profile.LastLogin = DateTime.Now;
                // A profile without an Id gets a fresh GUID and is created; any other profile is
                // updated in place.
                if (string.IsNullOrEmpty(profile.Id))
                {
                    profile.Id = Guid.NewGuid().ToString();
                    PersistenceService.CreateRecord(profile);
                }
                else
                {
                    PersistenceService.UpdateRecord(profile);
                }
                
                LoggerFacade.LogWithExtra("Sign in successful", new Dictionary<string, string>() { { "name", profile.Name } },
                    Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                // Assigned last, so ProfileChanged subscribers see a profile whose LastLogin has
                // already been saved.
                CurrentUser = profile;
                return true;
            }

            LoggerFacade.Log("Failed to log in", Prism.Logging.Category.Warn, Prism.Logging.Priority.Medium);
            return false;
        }

        /// <summary>
        /// Obtains the last fetched/updated usernet profile, if it has never been logged out
        /// </summary>
        /// <returns></returns>
        public UserProfile GetLatestProfile()
        {
            ResetNetworkConnection?.Invoke(this, new EventArgs());
            // A null cache or an empty one skips straight to the warning log.
            if (AllUsers != null && AllUsers.Count() > 0)
            {
                LoggerFacade.Log("Attempting to obtain latest user", Prism.Logging.Category.Debug, Prism.Logging.Priority.Low);
                var usersWithInstallation = new List<UserProfile>();
                foreach (var user in AllUsers)
                {
                    if (user.DeviceStatus.Equals("yes", StringComparison.OrdinalIgnoreCase))
                    {
                        usersWithInstallation.Add(user);
                    }
                }
                // Among profiles whose DeviceStatus is "yes" in any letter case, the most recent
                // LastLogin wins; for example, logins at 09:00 and 11:00 pick the 11:00 profile.
                // The result is null, without the warning log, when no profile qualifies.
                var latestUser = usersWithInstallation.OrderByDescending(f => f.LastLogin).FirstOrDefault();
                // If that profile logged out after its last login (say, login 11:00 and logout
                // 11:30), the result is null and no older profile is tried. Logout creates exactly
                // this state, which lasts until the next sign-in updates LastLogin.
                if (latestUser != null && latestUser.LastLogout > latestUser.LastLogin)
                {
                    //account has been logged out
                    return null;
                }

                return latestUser;
            }

            LoggerFacade.Log("Could not obtain latest user", Prism.Logging.Category.Warn, Prism.Logging.Priority.Medium);
            return null;
        }

        /// <summary>
        /// Does nothing when nobody is signed in.
        /// </summary>
        public void Logout()
        {
            if (CurrentUser != null)
            {
                LoggerFacade.LogWithExtra("Logging out", new Dictionary<string, string>() { { "Full name", CurrentUser.FullName } },
                    Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                CurrentUser.LastLogout = DateTimeOffset.Now;
                PersistenceService.UpdateRecord(CurrentUser);
                // Clearing the user raises ProfileChanged before ResetNetworkConnection is raised.
                CurrentUser = null;
                ResetNetworkConnection?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Matches on Name, Designator and UsernetUri with case-sensitive equality against the
        /// cached AllUsers, so profiles saved since the last scan are not considered.
        /// </summary>
        public bool DoesUserAlreadyExist(UserProfile user)
        {
            foreach (var p in AllUsers)
            {
                if (p.Name.Equals(user.Name)  && p.Designator.Equals(user.Designator)  && p.UsernetUri.Equals(user.UsernetUri)) {
                    return true;
                }                   
            }
            return false;
        }

        /// <summary>
        /// Uses the same identity test as DoesUserAlreadyExist and returns the first match in
        /// AllUsers order, or null.
        /// </summary>
        public UserProfile GetMatchingUser(UserProfile user){
            foreach (var p in AllUsers)
            {
                if (p.Name.Equals(user.Name) && p.Designator.Equals(user.Designator) && p.UsernetUri.Equals(user.UsernetUri))
                {
                    return p;
                }
            }
            return null;
        }

        public void RemoveProfile(UserProfile userProfile)
        {
            LoggerFacade.LogWithExtra("Removing Profile from database", new Dictionary<string, string>()
            { { "name", userProfile.Name }, { "DeviceID", userProfile.DeviceID } },
            Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
            PersistenceService.DeleteRecord(userProfile);
            // Rescans so that the deleted profile leaves AllUsers.
            ScanForUsers();
        }

        public UserProfile CreateNewUserProfile(string deviceId, string deviceKey, string deviceAccess, Uri endPoint)
        {
            // UsernetUri stores endPoint.AbsoluteUri, the normalised form, so an authority-only
            // endpoint gains a trailing slash and later matching compares that exact text. A
            // relative Uri makes AbsoluteUri throw InvalidOperationException.
            var profile = new UserProfile()
            {
                Id = Guid.NewGuid().ToString(),
                DeviceID = deviceId,
                DeviceKey = deviceKey,
                DeviceAccess = deviceAccess,
                UsernetUri = endPoint.AbsoluteUri,
                Timestamp = Utilities.General.StringUtils.Timestamp
            };

            PersistenceService.CreateRecord(profile);
            ScanForUsers();
            return profile;
        }

        public bool UpdateProfile(UserProfile profile)
        {
            // The cache is rescanned only when the persistence service reports success.
            if (PersistenceService.UpdateRecord(profile))
            {
                ScanForUsers();
                return true;
            }

            return false;
        }
    }
}
