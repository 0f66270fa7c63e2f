/*
 * Exposes the platform documents folder path; the constructor does nothing.
 */
using Plugin.Permissions;
using System;
using System.IO;
using Dordetro.Core.Extensions;
using Xamarin.Essentials;

namespace Dordetro.Core.File
{
    public class TestFile
    {
        /// <summary>
        /// Evaluated again on every read; the path is not cached.
        /// </summary>
        public string RootStorage { get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } }
        public TestFile()
        {
        }
    }
}
