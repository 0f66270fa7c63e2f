/*
 * Record for a temporary file or folder, holding its name, whether it is a folder and when it
 * expires, plus the Id, dirty and deleted flags from AppDataBase.
 */
using System;
using Dordetro.Core.Interfaces;

namespace Dordetro.Core.Model.AppData
{
    public class TemporaryFileWrapper : AppDataBase, ITemporaryFileWrapperRecord
    {
        private bool isFolder;
        public bool IsFolder { get => isFolder; set => SetProperty(ref isFolder, value); }
        private string name;
        public string Name { get => name; set => SetProperty(ref name, value); }
        private DateTimeOffset expiration;
        public DateTimeOffset Expiration { get => expiration; set => SetProperty(ref expiration, value); }
    }
}
