/*
 * User contract that holds the current profile, lists stored profiles and signs in, creates,
 * updates or removes them. It raises events when the profile changes and when the network
 * connection must be reset.
 */
using System;
using System.Linq;
using Dordetro.Core.Model.AppData;

namespace Dordetro.Core.Services.Interfaces
{
    public interface IUserService
    {
        event EventHandler ProfileChanged;
        event EventHandler ResetNetworkConnection;
        UserProfile CurrentUser { get; set; }
        string CurrentUserId { get; }
        DateTime LastUserAccess { get; }
        IQueryable<UserProfile> AllUsers { get; }
        void ScanForUsers();
        /// <summary>
        /// Startup calls this with no arguments. True sends the app to its base page, and false
        /// sends it to AuthenticationPage.
        /// </summary>
        bool AttemptToLogin(UserProfile profile = null, bool replace = false);
        UserProfile GetLatestProfile();
        bool DoesUserAlreadyExist(UserProfile user);
        UserProfile GetMatchingUser(UserProfile user);
        void RemoveProfile(UserProfile userProfile);
        UserProfile CreateNewUserProfile(string deviceId, string deviceKey, string deviceAccess, Uri endPoint);
        bool UpdateProfile(UserProfile profile);
    }
}
