/*
 * Checks that a profile created through UserService is written to the Realm file. A copy of that
 * file, in a second home, is read back by a new service with the same id, device fields and
 * timestamp.
 */
using System;
using System.IO;
using System.Linq;
using Dordetro.Core.Services;
using Xunit;

namespace Docunet.Tests.Core
{
    public class UserServiceTests
    {
        [Fact]
        public void ProfileCreatedThroughUserServiceIsFoundByANewServiceOnTheStoredFile()
        {
            TestDevice.NewHome();
            // The path is taken while the first home is active. SpecialFolderOption.Create makes
            // the folder if it is missing.
            var realmFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), RealmService.DatabaseName);
            var logger = new LoggerFacade();
            var created = new UserService(logger, new PersistenceService(new RealmService(), logger))
                .CreateNewUserProfile("device-1", "key-1", "access-1", new Uri("http://127.0.0.1:5080/mobile/device/register/"));

            // A second device home holding only a copy of the Realm file: what is found there was read from the file.
            TestDevice.NewHome();
            var copy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), RealmService.DatabaseName);
            // Only the file is copied, so the second service can learn the profile only by reading
            // it.
            File.Copy(realmFile, copy);
            // Single also asserts that the copied file holds exactly one user.
            var found = new UserService(logger, new PersistenceService(new RealmService(), logger)).AllUsers.Single();

            Assert.Equal(created.Id, found.Id);
            Assert.Equal("device-1", found.DeviceID);
            Assert.Equal("key-1", found.DeviceKey);
            // Equal timestamps show the stored value reads back unchanged.
            Assert.Equal(created.Timestamp, found.Timestamp);
        }
    }
}
