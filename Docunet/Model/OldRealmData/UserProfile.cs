/*
 * Stores one device's profile as a Realm object keyed by DeviceID, holding device credentials,
 * endpoints, login times, product details and JSON text fields. Realm uses the parameterless
 * constructor to create instances. The other constructor fills the device fields, records the URI
 * and a timestamp, and marks the profile as a pub hub.
 */
using System;
using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// Preserve on all members keeps the linker from stripping properties that Realm reaches by
    /// reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class UserProfile : RealmObject
    {
        /// <summary>
        /// As primary key, DeviceID allows at most one stored profile per device.
        /// </summary>
        [PrimaryKey]
        public string DeviceID { get; set; }
 
        public string DeviceKey { get; set; }
        
        public const string DeviceIDReference = "deviceId";
        public const string DeviceKeyReference = "deviceKey";
        public const string DeviceAccessReference = "deviceAccess";


        public string DeviceAccess { get; set; }

        public string Reference { get; set; }

        public string Timestamp { get; set; }

        public string UsernetUri { get; set; }

        public DateTimeOffset LastLogin { get; set; }
        public DateTimeOffset LastLogout { get; set; }
        public DateTimeOffset LastUpdateCheck { get; set; }

        public string DeviceStatus { get; set; }
        public string Designator { get; set; }
        public string Name { get; set; }
        public string RegistrationBasis { get; set; }
        public string FullName { get; set; }
        public string EndPoint { get; set; }
        public string MobileEndPoint { get; set; }
        public bool Active { get; set; }
        public string ProductName { get; set; }
        public string SupportEmail { get; set; }
        public string FilterTypePairsJSON { get; set; }
        public string CrewNetMobileEndPoint { get; set; }
        public string CrewNetEndPoint { get; set; }
        public string CrewNetDeviceStatus { get; set; }
        public string CrewNetProductName { get; set; }
        public bool IsPubHub { get; set; }
        public string MessageOfTheDay { get; set; }
        public string DocumentTokensJson { get; set; }
        public string GenericApiQueueJson { get; set; }
    
        [Preserve]
        public UserProfile()
        {

        }

        public UserProfile(string deviceID, string deviceKey, string deviceAccess, Uri uri)
        {
            DeviceID = deviceID;
            DeviceKey = deviceKey;
            DeviceAccess = deviceAccess;

            // uri must be non-null and absolute, because AbsoluteUri throws on a relative Uri.
            UsernetUri = uri.AbsoluteUri;

            // Timestamp is stored as text from the shared StringUtils helper, unlike the
            // DateTimeOffset login fields.
            Timestamp = Dordetro.Core.Utilities.General.StringUtils.Timestamp;
            IsPubHub = true;
        } 
    }
}
