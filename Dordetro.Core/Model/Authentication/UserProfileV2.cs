/*
 * Realm-persisted profile for one device registration: plain string, flag and date properties are
 * stored, while [Ignored] members are computed or held in memory only. DocumentTokens turns the
 * stored DocumentTokensJson into a dictionary and caches the result. HasEndpointResponse, Valid
 * and DisplayName derive values from stored fields. The four-argument constructor fills the device
 * credentials, URI and timestamp for a new profile, and the empty constructor serves Realm when
 * loading saved ones.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Realms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.Info;
using Dordetro.Core.Utilities.General;
using Xamarin.Forms;

namespace Dordetro.Core.Model.Authentication
{
    [Preserve(AllMembers = true)]
    public class UserProfileV2 : RealmObject, IUserProfileRecord
    {
        public const string DeviceIDReference = "deviceId";
        public const string DeviceKeyReference = "deviceKey";
        public const string DeviceAccessReference = "deviceAccess";

        /// <summary>
        /// Realm primary key, so Id must be unique among stored profiles.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string Id { get; set; }
        [Preserve]
        public bool IsPubHub { get; set; }
        [Preserve]
        public string DeviceID { get; set; }
        [Preserve]
        public string DeviceKey { get; set; }
        [Preserve]
        public string DeviceAccess { get; set; }
        [Preserve]
        public string Reference { get; set; }
        [Preserve]
        public string Timestamp { get; set; }
        [Preserve]
        public string UsernetUri { get; set; }
        [Preserve]
        public DateTimeOffset LastLogin { get; set; }
        [Preserve]
        public DateTimeOffset LastLogout { get; set; }
        [Preserve]
        public DateTimeOffset LastUpdateCheck { get; set; }
        [Preserve]
        public string DeviceStatus { get; set; }
        [Preserve]
        public string Designator { get; set; }
        [Preserve]
        public string Name { get; set; }
        [Preserve]
        public string RegistrationBasis { get; set; }
        [Preserve]
        public string FullName { get; set; }
        [Preserve]
        public string EndPoint { get; set; }
        [Preserve]
        public string MobileEndPoint { get; set; }
        [Preserve]
        public bool Active { get; set; }
        [Preserve]
        public string ProductName { get; set; }
        [Preserve]
        public string SupportEmail { get; set; }
        [Preserve]
        public string FilterTypePairsJSON { get; set; }
        [Ignored]
        public Dictionary<string, string> FilterTypePairs { get; set; } = new Dictionary<string, string>();
        [Preserve]
        public string CrewNetMobileEndPoint { get; set; }
        [Preserve]
        public string CrewNetEndPoint { get; set; }
        [Preserve]
        public string CrewNetDeviceStatus { get; set; }
        [Preserve]
        public string CrewNetProductName { get; set; }
        [Preserve]
        public string MessageOfTheDay { get; set; }
        [Preserve]
        public string DocumentTokensJson { get; set; }
        [Ignored]
        public bool ProcessDocumentTokens { get; set; } = true;
        /// <summary>
        /// Hash of the JSON last parsed; each read of DocumentTokens compares it with the current
        /// text to decide whether DeserializeDocumentTokens is stale, and Realm stores neither of
        /// them.
        /// </summary>
        [Ignored]
        int DocumentTokensStringHash { get; set; }
        [Ignored]
        Dictionary<string, DocumentToken> DeserializeDocumentTokens { get; set; }
        [Ignored]
        public Dictionary<string, DocumentToken> DocumentTokens
        {
            get
            {
                // Null or empty JSON yields a fresh empty dictionary on every call and leaves the
                // cached hash and dictionary untouched.
                if (string.IsNullOrEmpty(DocumentTokensJson))
                    return new Dictionary<string, DocumentToken>();
                var hash = DocumentTokensJson.GetHashCode();

                // Parses only when the text has changed since the last parse, so repeated reads of
                // the same JSON return the same cached dictionary instance.
                if (hash != DocumentTokensStringHash)
                {
                    DocumentTokensStringHash = hash;

                    DeserializeDocumentTokens = JsonConvert.DeserializeObject<Dictionary<string, DocumentToken>>(DocumentTokensJson);
                }

                return DeserializeDocumentTokens;
            }
        }
        [Preserve]
        public string GenericApiQueueJson { get; set; }
        [Ignored]
        public bool HasEndpointResponse
        {
            get => DeviceStatus != null;
        }
        /// <summary>
        /// Compares case-sensitively with "yes", so "Yes" counts as not valid; DeviceStatus must
        /// not be null here, which HasEndpointResponse lets a caller check first.
        /// </summary>
        [Ignored]
        public bool Valid
        {
            get => DeviceStatus.Equals("yes");
        }
        /// <summary>
        /// Appends Reference in parentheses only when it is non-empty: FullName "Unit 4" with
        /// Reference "B2" gives "Unit 4 (B2)", while a null or "" Reference gives just "Unit 4".
        /// </summary>
        [Ignored]
        public string DisplayName
        {
            get => Reference != null && Reference.Length > 0 ? $"{FullName} ({Reference})" : FullName;
        }
        [Preserve]
        public string DeviceConfig { get; set; }

        /// <summary>
        /// Realm creates instances through this parameterless constructor when reading stored
        /// profiles, so it has to stay and is kept by [Preserve].
        /// </summary>
        [Preserve]
        public UserProfileV2()
        {
        }

        /// <summary>
        /// uri must not be null; only its absolute string form is stored, in UsernetUri.
        /// </summary>
        public UserProfileV2(string deviceID, string deviceKey, string deviceAccess, Uri uri)
        {
            DeviceID = deviceID;
            DeviceKey = deviceKey;
            DeviceAccess = deviceAccess;
            UsernetUri = uri.AbsoluteUri;
            FilterTypePairs = new Dictionary<string, string>();
            Timestamp = StringUtils.Timestamp;
        }

        /// <summary>
        /// Notifies listeners that DeviceID changed without assigning a new value to it.
        /// </summary>
        public void RaisePropertyChangedOnDeviceID()
        {
            RaisePropertyChanged(nameof(DeviceID));
        }

        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<UserProfileV2>();
        }
    }
}
