/*
 * The stored fields of a device profile. PersistenceService copies every property here that has
 * both get and set by reflection, between the plain record and its Realm class.
 */
using System;

namespace Dordetro.Core.Interfaces
{
    /// <summary>
    /// The stored fields of a device profile, shared by the plain record and its Realm class.
    /// </summary>
    public interface IUserProfileRecord
    {
        /// <summary>
        /// PersistenceService matches records by this Id, and CreateRecord fills an empty one with
        /// a new GUID string.
        /// </summary>
        string Id { get; set; }
        string DeviceID { get; set; }
        string DeviceKey { get; set; }
        string DeviceAccess { get; set; }
        string Reference { get; set; }
        string Timestamp { get; set; }
        string UsernetUri { get; set; }
        DateTimeOffset LastLogin { get; set; }
        DateTimeOffset LastLogout { get; set; }
        DateTimeOffset LastUpdateCheck { get; set; }
        string DeviceStatus { get; set; }
        string Designator { get; set; }
        string Name { get; set; }
        string RegistrationBasis { get; set; }
        string FullName { get; set; }
        string EndPoint { get; set; }
        string MobileEndPoint { get; set; }
        bool Active { get; set; }
        string ProductName { get; set; }
        string SupportEmail { get; set; }
        /// <summary>
        /// Like the other JSON-named fields, this is kept as a string, so every field of the record
        /// is a string, bool or DateTimeOffset.
        /// </summary>
        string FilterTypePairsJSON { get; set; }
        string CrewNetMobileEndPoint { get; set; }
        string CrewNetEndPoint { get; set; }
        string CrewNetProductName { get; set; }
        string CrewNetDeviceStatus { get; set; }
        bool IsPubHub { get; set; }
        string MessageOfTheDay { get; set; }
        string DocumentTokensJson { get; set; }
        string GenericApiQueueJson { get; set; }
        string DeviceConfig { get; set; }
    }
}
