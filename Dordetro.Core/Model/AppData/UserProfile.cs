/*
 * Holds a device and user profile as change-notifying properties, each setter passing its backing
 * field by reference to SetProperty. Several string properties carry JSON. DocumentTokens
 * deserializes DocumentTokensJson on demand and caches the result, keyed by the text's hash code.
 * DocunetOnlineEndpoint, HasOnlineEndpoint and AWSRegion parse DeviceConfig again on every read.
 * HasEndpointResponse, Valid and DisplayName are computed from the stored properties rather than
 * kept in fields.
 */
namespace Dordetro.Core.Model.AppData
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Realms;
    using System;
    using System.Collections.Generic;
    using Dordetro.Core.Interfaces;
    using Dordetro.Core.Model.Info;
    using Prism.Mvvm;

    /// <summary>
    /// Model for storing locally.
    /// </summary>
    public class UserProfile : AppDataBase, IUserProfileRecord
    {
        /// <summary>
        /// Public key names that nothing in this class reads.
        /// </summary>
        public const string DeviceIDReference = "deviceId";
        public const string DeviceKeyReference = "deviceKey";
        public const string DeviceAccessReference = "deviceAccess";

        /// <summary>
        /// Keys looked up in the DeviceConfig JSON object; the online endpoint key feeds two
        /// getters and the region key feeds AWSRegion.
        /// </summary>
        private const string CONFIG_ONLINE_ENDPOINT = "onlineViewerEndpoint";
        private const string CONFIG_AWS_REGION = "region";

        /// <summary>
        /// Backing fields for the notifying properties below; each field is changed only through
        /// SetProperty in its property's setter.
        /// </summary>
        private string deviceId;
        private string deviceKey;
        private string deviceAccess;
        private string reference;
        private string timeStamp;
        private string usernetUri;
        /// <summary>
        /// Until set, these hold default(DateTimeOffset), which is year 1 at offset zero.
        /// </summary>
        private DateTimeOffset lastLogin;
        private DateTimeOffset lastLogout;
        private DateTimeOffset lastUpdateCheck;
        private string deviceStatus;
        private string designator;
        private string name;
        private string registrationBasis;
        private string fullName;
        private string endPoint;
        private string mobileEndPoint;
        private bool active;
        private string productName;
        private string supportEmail;
        /// <summary>
        /// Raw JSON text; FilterTypePairs is a separate dictionary and is not filled from this
        /// string here.
        /// </summary>
        private string filterTypePairsJSON;
        private string crewNetMobileEndPoint;
        private string crewNetEndPoint;
        private string crewNetProductName;
        private string crewNetDeviceStatus;
        private bool isPubHub;
        private string messageOfTheDay;
        /// <summary>
        /// Source text for the DocumentTokens getter.
        /// </summary>
        private string documentTokensJson;
        private string genericApiQueueJson;
        /// <summary>
        /// Expected to be a JSON object when non-empty, because three getters call JObject.Parse on
        /// it.
        /// </summary>
        private string deviceConfig;

        public string DeviceID
        {
            get { return deviceId; }
            set { SetProperty(ref deviceId, value); }
        }

        public string DeviceKey
        {
            get { return deviceKey; }
            set { SetProperty(ref deviceKey, value); }
        }

        public string DeviceAccess
        {
            get { return deviceAccess; }
            set { SetProperty(ref deviceAccess, value); }
        }

        public string Reference
        {
            get { return reference; }
            set { SetProperty(ref reference, value); }
        }

        public string Timestamp
        {
            get { return timeStamp; }
            set { SetProperty(ref timeStamp, value); }
        }

        public string UsernetUri
        {
            get { return usernetUri; }
            set { SetProperty(ref usernetUri, value); }
        }

        public DateTimeOffset LastLogin
        {
            get { return lastLogin; }
            set { SetProperty(ref lastLogin, value); }
        }

        public DateTimeOffset LastLogout
        {
            get { return lastLogout; }
            set { SetProperty(ref lastLogout, value); }
        }

        public DateTimeOffset LastUpdateCheck
        {
            get { return lastUpdateCheck; }
            set { SetProperty(ref lastUpdateCheck, value); }
        }

        public string DeviceStatus
        {
            get { return deviceStatus; }
            set { SetProperty(ref deviceStatus, value); }
        }

        public string Designator
        {
            get { return designator; }
            set { SetProperty(ref designator, value); }
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string RegistrationBasis
        {
            get { return registrationBasis; }
            set { SetProperty(ref registrationBasis, value); }
        }

        public string FullName
        {
            get { return fullName; }
            set { SetProperty(ref fullName, value); }
        }

        public string EndPoint
        {
            get { return endPoint; }
            set { SetProperty(ref endPoint, value); }
        }

        public string MobileEndPoint
        {
            get { return mobileEndPoint; }
            set { SetProperty(ref mobileEndPoint, value); }
        }

        public bool Active
        {
            get { return active; }
            set { SetProperty(ref active, value); }
        }

        public string ProductName
        {
            get { return productName; }
            set { SetProperty(ref productName, value); }
        }

        public string SupportEmail
        {
            get { return supportEmail; }
            set { SetProperty(ref supportEmail, value); }
        }

        /// <summary>
        /// Setting this leaves FilterTypePairs unchanged.
        /// </summary>
        public string FilterTypePairsJSON
        {
            get { return filterTypePairsJSON; }
            set { SetProperty(ref filterTypePairsJSON, value); }
        }

        public string CrewNetMobileEndPoint
        {
            get { return crewNetMobileEndPoint; }
            set { SetProperty(ref crewNetMobileEndPoint, value); }
        }

        public string CrewNetEndPoint
        {
            get { return crewNetEndPoint; }
            set { SetProperty(ref crewNetEndPoint, value); }
        }

        public string CrewNetProductName
        {
            get { return crewNetProductName; }
            set { SetProperty(ref crewNetProductName, value); }
        }

        public string CrewNetDeviceStatus
        {
            get { return crewNetDeviceStatus; }
            set { SetProperty(ref crewNetDeviceStatus, value); }
        }

        public bool IsPubHub
        {
            get { return isPubHub; }
            set { SetProperty(ref isPubHub, value); }
        }

        public string MessageOfTheDay
        {
            get { return messageOfTheDay; }
            set { SetProperty(ref messageOfTheDay, value); }
        }

        /// <summary>
        /// A new value with a different hash code makes the next DocumentTokens read deserialize
        /// again.
        /// </summary>
        public string DocumentTokensJson
        {
            get { return documentTokensJson; }
            set { SetProperty(ref documentTokensJson, value); }
        }

        public string GenericApiQueueJson
        {
            get { return genericApiQueueJson; }
            set { SetProperty(ref genericApiQueueJson, value); }
        }

        /// <summary>
        /// Any non-empty value that is not a JSON object makes DocunetOnlineEndpoint,
        /// HasOnlineEndpoint and AWSRegion throw when read.
        /// </summary>
        public string DeviceConfig
        {
            get { return deviceConfig; }
            set { SetProperty(ref deviceConfig, value); }
        }

        /// <summary>
        /// Hash code of the DocumentTokensJson text that produced DeserializeDocumentTokens; it
        /// starts at 0.
        /// </summary>
        private int DocumentTokensStringHash { get; set; }

        /// <summary>
        /// Cached result of the last deserialization, returned while the text's hash is unchanged.
        /// </summary>
        private Dictionary<string, DocumentToken> DeserializeDocumentTokens { get; set; }
        /// <summary>
        /// Starts empty; nothing in this class adds entries.
        /// </summary>
        public Dictionary<string, string> FilterTypePairs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// On a first read the hash of the JSON text, say h, differs from the stored 0, so h is
        /// stored and the text is deserialized. Later reads with the same text match h and return
        /// the same dictionary instance, so entries a caller adds to it persist until the text
        /// changes.
        /// </summary>
        public Dictionary<string, DocumentToken> DocumentTokens
        {
            get
            {
                // A new empty dictionary is returned on each such call and is not cached, so
                // entries added to it are lost.
                if (string.IsNullOrEmpty(DocumentTokensJson))
                    return new Dictionary<string, DocumentToken>();

                // Comparing hash codes avoids parsing the JSON again on every read.
                int currentHashCode = DocumentTokensJson.GetHashCode();
                if (currentHashCode != DocumentTokensStringHash)
                {
                    DocumentTokensStringHash = currentHashCode;
                    DeserializeDocumentTokens = JsonConvert.DeserializeObject<Dictionary<string, DocumentToken>>(DocumentTokensJson);
                }
                return DeserializeDocumentTokens;
            }
        }

        /// <summary>
        /// True for any non-null status, including an empty string.
        /// </summary>
        public bool HasEndpointResponse { get { return DeviceStatus != null; } }

        /// <summary>
        /// Defaults to true; no code in this class reads it.
        /// </summary>
        public bool ProcessDocumentTokens { get; set; } = true;

        /// <summary>
        /// Case-sensitive exact match with "yes". It throws when DeviceStatus is null, so callers
        /// can check HasEndpointResponse first.
        /// </summary>
        public bool Valid { get { return DeviceStatus.Equals("yes"); } }

        public string DisplayName
        {
            get
            {
                // For example, FullName "A B" with Reference "R1" gives "A B (R1)". A null or
                // empty Reference gives FullName alone, which may itself be null.
                return (this.Reference != null && this.Reference.Length > 0) ?
                    $"{this.FullName} ({this.Reference})" :
                    this.FullName;
            }
        }

        public string DocunetOnlineEndpoint
        {
            get
            {
                if (!String.IsNullOrEmpty(DeviceConfig))
                {
                    // The JSON is parsed again on every read, so frequent reads repeat that work.
                    var devConfigJObject = JObject.Parse(DeviceConfig);
                    if (devConfigJObject.ContainsKey(CONFIG_ONLINE_ENDPOINT))
                    {
                        return devConfigJObject.Value<string>(CONFIG_ONLINE_ENDPOINT);
                    }
                }
                // Reached when the config is null or empty, or when it lacks the key.
                return String.Empty;
            }
        }

        /// <summary>
        /// True only when the key exists and its value is non-empty. This avoids comparing
        /// DocunetOnlineEndpoint with an empty string.
        /// </summary>
        public bool HasOnlineEndpoint
        {
            get
            {
                if (!String.IsNullOrEmpty(DeviceConfig))
                {
                    var devConfigJObject = JObject.Parse(DeviceConfig);
                    if (devConfigJObject.ContainsKey(CONFIG_ONLINE_ENDPOINT))
                    {
                        return !String.IsNullOrEmpty(devConfigJObject.Value<string>(CONFIG_ONLINE_ENDPOINT));
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Follows the same lookup pattern as DocunetOnlineEndpoint, using the region key.
        /// </summary>
        public string AWSRegion
        {
            get
            {
                if (!String.IsNullOrEmpty(DeviceConfig))
                {
                    var devConfigJObject = JObject.Parse(DeviceConfig);
                    if (devConfigJObject.ContainsKey(CONFIG_AWS_REGION))
                    {
                        return devConfigJObject.Value<string>(CONFIG_AWS_REGION);
                    }
                }
                // Empty string when there is no config or no region key.
                return String.Empty;
            }
        }
    }
}
