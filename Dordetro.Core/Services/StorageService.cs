/*
 * Manages the app's on-device folder layout, temporary items, log files and permission prompts.
 * Init must run first: it picks a root folder, creates an app-named common folder with temporary
 * subfolders, schedules two recurring cleanups, then hands the log file to the logger. Methods
 * that build per-device paths wait on the Initialised flag and return a subfolder named after the
 * current user's device id, which is kept current by listening to the user service. Temporary
 * files and folders are tracked as persisted records with an expiry, and the scheduled cleanup
 * deletes expired items and then their records.
 */
using Prism.Logging;
using Prism.Mvvm;
using PCLStorage;
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.IO;
using System.ComponentModel;
using System.Threading;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Cron;
using Dordetro.Core.Model.AppData;
using System.Linq;
using Dordetro.Core.Interfaces;
using ICSharpCode.SharpZipLib.Zip;
using Dordetro.Core.Extensions;
using System.Collections.Generic;
using Dordetro.Core.Events;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Services;
using Xamarin.Forms;
using FileAccess = PCLStorage.FileAccess;

namespace Dordetro.Core.Services
{
    using File = System.IO.File;
    public class StorageService : BindableBase, IStorageService
    {
        /// <summary>
        /// Used twice: as the legacy temp folder directly under the root, and as the current temp
        /// folder inside the common folder.
        /// </summary>
        private readonly string TemporaryFolderName = "tmp";
        private readonly string LogFileName = "syslog";
        private readonly string CommonFolderName = "common";
        private readonly string LogFolderName = "logs";
        private readonly string RandomPrefix = "v";
        private readonly string CleanupTaskName = "TempCleanup";
        /// <summary>
        /// Also used as the default lifetime of new temporary items, so a default item expires
        /// after one cleanup interval.
        /// </summary>
        private readonly TimeSpan CleanupSchedule = TimeSpan.FromMinutes(10);
        private readonly string CleanupLogsName = "LogCleanup";
        private readonly TimeSpan CleanupLogSchedule = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Shared by log file naming and by GetCreationDate parsing, so both must agree on this
        /// pattern.
        /// </summary>
        public string DateFormat { get; } = "yyyy-MM-dd";

        private readonly IDordetroService DordetroService;
        private readonly ILoggingService LoggerFacade;
        private readonly IUserService UserService;
        private readonly IPersistenceService PersistenceService;
        private readonly IAppService AppService;
        private readonly IEventAggregator EventAggregator;
        private readonly IPageDialogService PageDialogService;

        /// <summary>
        /// Backing int for Initialised, because Interlocked works on ints and not on bools; 1 means
        /// initialised.
        /// </summary>
        private int _initialisedBackValue = 0;
        /// <summary>
        /// Volatile so the spin loops on pool threads in the contextual folder methods see a failed
        /// Init and stop waiting.
        /// </summary>
        private volatile bool _initFailed = false;
        public bool Initialised
        {
            // A compare-exchange of 1 with 1 never changes the value; it only performs an atomic
            // read of the current state.
            get => (Interlocked.CompareExchange(ref _initialisedBackValue, 1, 1) == 1);
            private set
            {
                // Each branch only flips the state when it currently holds the opposite value, so
                // repeated sets are no-ops.
                if (value)
                    Interlocked.CompareExchange(ref _initialisedBackValue, 1, 0);
                else
                    Interlocked.CompareExchange(ref _initialisedBackValue, 0, 1);
            }
        }

        private IFolder rootFolder;
        public IFolder RootStorageDirectory
        {
            get
            {
                // Computed once and cached; later platform or application changes have no effect
                // after the first read.
                if (rootFolder == null)
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            // Only this application name on Android stores under the external
                            // storage path supplied by the app service; every other case uses the
                            // library's local storage.
                            if (DordetroService.CurrentApplication.ApplicationName.Equals("docunet"))
                            {
                                LoggerFacade.LogWithExtra("Using External Storage", new System.Collections.Generic.Dictionary<string, string> { { "path",  AppService.GetAndroidExternalStoragePath()} }, Category.Info, Priority.Medium);
                                rootFolder = new FileSystemFolder(AppService.GetAndroidExternalStoragePath());
                            }
                            else
                            {
                                LoggerFacade.Log("Using Local Storage", Category.Info, Priority.Medium);
                                rootFolder = FileSystem.Current.LocalStorage;
                            }
                            break;
                        default:
                            LoggerFacade.Log("Using Local Storage", Category.Info, Priority.Medium);
                            rootFolder = FileSystem.Current.LocalStorage;
                            break;
                    }
                }

                return rootFolder;
            }
        }
        public IFolder LocalStorageDirectory => FileSystem.Current.LocalStorage;

        private IQueryable<TemporaryFileWrapper> _temporaryFiles;
        public IQueryable<TemporaryFileWrapper> TemporaryFiles
        {
            get => _temporaryFiles;
            set => SetProperty(ref _temporaryFiles, value);
        }

        private IFolder _temporaryStorageDirectory;
        public IFolder TemporaryStorageDirectory { get => _temporaryStorageDirectory; set => SetProperty(ref _temporaryStorageDirectory, value); }

        private IFolder _oldTemporaryStorageDirectory;
        public IFolder OldTemporaryStorageDirectory { get => _oldTemporaryStorageDirectory; set => SetProperty(ref _oldTemporaryStorageDirectory, value); }

        private IFolder _commonStorageDirectory;
        public IFolder CommonStorageDirectory { get => _commonStorageDirectory; set => SetProperty(ref _commonStorageDirectory, value); }

        private IFolder _specificStorageDirectory;
        public IFolder SpecificStorageDirectory { get => _specificStorageDirectory; set => SetProperty(ref _specificStorageDirectory, value); }
        public string CurrentUserDeviceId { get; private set; }

        /// <summary>
        /// Takes its device id from the current user at construction, or an empty string when there
        /// is none yet.
        /// </summary>
        public StorageService(IDordetroService dordetroService, ILoggingService loggerFacade, IUserService userService, IPersistenceService persistenceService, IAppService appService, IEventAggregator eventAggregator, IPageDialogService pageDialogService)
        {
            PersistenceService = persistenceService;

            DordetroService = dordetroService;
            LoggerFacade = loggerFacade;
            UserService = userService;
            AppService = appService;
            EventAggregator = eventAggregator;
            PageDialogService = pageDialogService;
            CurrentUserDeviceId = UserService.CurrentUser != null ? UserService.CurrentUser.DeviceID : "";

            (UserService as BindableBase).PropertyChanged += UserPropertyChange_PropertyChanged;
            LoggerFacade.Log("StorageService was started successfully!", Category.Info, Priority.Medium);
        }

        public async Task Init()
        {
            try
            {
                // Cleared so a retried Init doesn't leave waiters seeing an earlier failure.
                _initFailed = false;
                LoggerFacade.Log("Init Storage Service", Category.Info, Priority.Medium);
                var appName = DordetroService.CurrentApplication.ApplicationName;
                // The common folder is named after the application and created inside the root, or
                // opened if it exists.
                CommonStorageDirectory = await RootStorageDirectory.CreateFolderAsync(appName, CreationCollisionOption.OpenIfExists);
                LoggerFacade.LogWithExtra("Commons Storage Directory", new System.Collections.Generic.Dictionary<string, string> { { "path", CommonStorageDirectory?.Path } }, Category.Info, Priority.Medium);
                // The legacy temp folder still gets opened so cleanup can remove expired items
                // that were written there.
                OldTemporaryStorageDirectory = await RootStorageDirectory.CreateFolderAsync(TemporaryFolderName, CreationCollisionOption.OpenIfExists);
                LoggerFacade.LogWithExtra("Old Temporary Storage", new System.Collections.Generic.Dictionary<string, string> { { "path", OldTemporaryStorageDirectory?.Path } }, Category.Info, Priority.Medium);
                TemporaryStorageDirectory = await CommonStorageDirectory.CreateFolderAsync(TemporaryFolderName, CreationCollisionOption.OpenIfExists);
                LoggerFacade.LogWithExtra("Temporary Storage", new System.Collections.Generic.Dictionary<string, string> { { "path", TemporaryStorageDirectory?.Path } }, Category.Info, Priority.Medium);

                // Create .nomedia file
                await CommonStorageDirectory.CreateFileAsync(".nomedia", CreationCollisionOption.ReplaceExisting);

                // Create cron task to delete expired temporary files every 10 minutes
                if (!CronScheduler.Default.HasTask(CleanupTaskName))
                {
                    CronScheduler.Default.AddTask(CleanupTaskName, () => { CleanupTemporaryDirectoryAsync(); }, new CronCondition { Interval = CleanupSchedule});
                }

                // Create a cron task to delete old log files every 10 minutes
                if (!CronScheduler.Default.HasTask(CleanupLogsName))
                {
                    CronScheduler.Default.AddTask(CleanupLogsName, () => { CleanupLogsDirectory(); }, new CronCondition { Interval = CleanupLogSchedule });
                }

                // Set before the logger's log file is resolved and before the event is published,
                // so listeners and waiters can use the folders right away.
                Initialised = true;
                LoggerFacade.SetStorageService(this);
                // GetLogFile yields null when no user is signed in, so the logger may receive no
                // file here.
                LoggerFacade.SetLogFile(await GetLogFile());
                EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Publish();
                LoggerFacade.Log("StorageService was initialised successfully!", Category.Info, Priority.Medium);
            }
            catch(Exception e)
            {
                _initFailed = true;
                // A failure anywhere above leaves Initialised unchanged and sets the failure flag,
                // which makes the contextual folder waiters throw.
                LoggerFacade.LogException(e, "Failed to initialise storage service");
            }
        }

        /// <summary>
        /// Checks storage permission and requests it only when it isn't already granted; returns
        /// false if anything throws.
        /// </summary>
        public async Task<bool> GetStoragePermissions()
        {
            var permissionsGranted = false;
            try
            {
                var permissionToCheck = Permission.Storage;
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permissionToCheck);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(permissionToCheck);

                    // If the request result lacks this permission, the status from the earlier
                    // check is kept.
                    if (results.ContainsKey(permissionToCheck))
                    {
                        status = results[permissionToCheck];
                    }

                    // Unknown is counted as granted along with Granted.
                    if ((status == PermissionStatus.Granted) || (status == PermissionStatus.Unknown))
                    {
                        permissionsGranted = true;
                    }
                    else
                    {
                        permissionsGranted = false;
                    }
                }
                else
                {
                    permissionsGranted = true;
                }
            }
            catch (Exception ex)
            {
                LoggerFacade.LogException(ex,"Error getting Storage Permission");
            }

            return permissionsGranted;
        }

        /// <summary>
        /// Android asks only for the media library; other platforms ask for camera and then the
        /// media library.
        /// </summary>
        public async Task<bool> GetMediaPermissions()
        {
            var permissionsGranted = false;
            try
            {
                IList<Permission> permissionsList = new List<Permission>();
                if (Device.RuntimePlatform == Device.Android)
                    permissionsList.Add(Permission.MediaLibrary);
                else
                {
                    permissionsList.Add(Permission.Camera);
                    permissionsList.Add(Permission.MediaLibrary);
                }

                foreach (Permission permissionToCheck in permissionsList)
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permissionToCheck);
                    if (status != PermissionStatus.Granted)
                    {
                        // Shows an explanation first when the platform reports that a rationale
                        // should be shown for this permission.
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permissionToCheck))
                        {
                           await PageDialogService.DisplayAlertAsync("Need a permission", "DocuNet requires access to the " + permissionToCheck.ToString(), "OK");
                        }

                        var results = await CrossPermissions.Current.RequestPermissionsAsync(permissionToCheck);

                        if (results.ContainsKey(permissionToCheck))
                        {
                            status = results[permissionToCheck];
                        }

                        // Unknown counts as granted, as in GetStoragePermissions.
                        if ((status == PermissionStatus.Granted) || (status == PermissionStatus.Unknown))
                        {
                            permissionsGranted = true;
                        }
                        else
                        {
                            permissionsGranted = false;
                            // Stops at the first denial so later permissions aren't requested and
                            // the result is false.
                            break;
                        }
                    }
                    else
                    {
                        permissionsGranted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFacade.LogException(ex, "Exception retrieving media permission.");
            }

            return permissionsGranted;
        }

        /// <summary>
        /// Returns true for an empty list and false as soon as any entry is false.
        /// </summary>
        public bool CheckIfAllPermissionRequested(IList<bool> permissonList)
        {
            bool isAllCheckGranted = true;
            foreach(bool mediaPermission in permissonList)
            {
                if(mediaPermission==false)
                {
                    isAllCheckGranted = false; 
                    break;
                }
            }
            return isAllCheckGranted;
        }

        private void UserPropertyChange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (sender as IUserService);
            // Only a change to CurrentUser refreshes the device id; a null user resets it to an
            // empty string.
            if (e.PropertyName.Equals("CurrentUser"))
            {
                CurrentUserDeviceId = item.CurrentUser != null ? item.CurrentUser.DeviceID : "";
            }
        }

        /// <summary>
        /// Returns at once; the work runs on a pool thread, so callers can't await it. Called by
        /// the scheduled cleanup task.
        /// </summary>
        public void CleanupTemporaryDirectoryAsync(CancellationToken token = default(CancellationToken))
        {
            Task.Run(async () =>
            {
                LoggerFacade.Log("Attempting to tidy temporary files", Category.Info, Priority.Medium);
                // Loads every temporary item record and stores the set in the bindable property
                // before filtering it.
                TemporaryFiles = PersistenceService.GetAllRecords<TemporaryFileWrapper, ITemporaryFileWrapperRecord>().AsQueryable();
                IList<TemporaryFileWrapper> files = new List<TemporaryFileWrapper>();
                IList<TemporaryFileWrapper> folders = new List<TemporaryFileWrapper>();

                try
                {
                    foreach (var record in TemporaryFiles)
                    {
                        // Only items whose expiry time has passed are collected; the rest stay
                        // untouched until a later pass.
                        if (DateTimeOffset.Now > record.Expiration )
                        {
                            if (record.IsFolder)
                                folders.Add(record);
                            else
                                files.Add(record);
                        }
                    }

                    foreach (var file in files)
                    {
                        LoggerFacade.LogWithExtra("Deleting file", new System.Collections.Generic.Dictionary<string, string> { { "name", file.Name } }, Category.Info, Priority.Medium);

                        try
                        {
                            // Looks in the current temp folder first and falls back to the legacy
                            // one when that lookup gives null.
                            IFile deleteFile = await TemporaryStorageDirectory.GetFileAsync(file.Name, token);

                            if(deleteFile == null)
                                deleteFile = await OldTemporaryStorageDirectory.GetFileAsync(file.Name, token);

                            if (deleteFile != null)
                                await deleteFile.DeleteAsync(token);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    foreach (var folder in folders)
                    {
                        LoggerFacade.LogWithExtra("Deleting folder", new System.Collections.Generic.Dictionary<string, string> { { "name", folder.Name } }, Category.Info, Priority.Low);

                        try
                        {
                            IFolder deleteFolder = await TemporaryStorageDirectory.GetFolderAsync(folder.Name, token);

                            if (deleteFolder == null)
                                deleteFolder = await OldTemporaryStorageDirectory.GetFolderAsync(folder.Name, token);

                            if (deleteFolder != null)
                                await deleteFolder.DeleteAsync(token);
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
                catch (Exception e)
                {
                    LoggerFacade.LogException(e,"Exception cleaning temp directory.");
                }
                finally
                {
                    // Runs even after an exception, removing the records of every item collected
                    // as expired whether or not its disk delete succeeded.
                    DeleteTemporaryDirectoryFiles(files);
                    DeleteTemporaryDirectoryFiles(folders);

                    files.Clear();
                    folders.Clear();
                }
            });
        }

        private void DeleteTemporaryDirectoryFiles(IList<TemporaryFileWrapper> TemporaryFileWrapperItems)
        {
            PersistenceService.DeleteRecords(TemporaryFileWrapperItems);
        }

        /// <summary>
        /// Callers can't await this; SpecificStorageDirectory is set once folder creation
        /// completes.
        /// </summary>
        public async void SetSpecificDirectory()
        {
            SpecificStorageDirectory = await CommonStorageDirectory.CreateFolderAsync(CurrentUserDeviceId, CreationCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// A zero or omitted expiration falls back to the cleanup interval; for example, the
        /// default gives now plus 10 minutes.
        /// </summary>
        public async Task<IFolder> GenerateTemporaryFolderAsync(TimeSpan expiration = default(TimeSpan),
                                                                CancellationToken token = default(CancellationToken))
        {
            LoggerFacade.Log("Generating a new temporary folder", Category.Debug, Priority.Low);
            IFolder folder = await GenerateRandomFolderAsync(TemporaryStorageDirectory, token);

            if (expiration == TimeSpan.Zero)
                expiration = CleanupSchedule;

            // The record stores only the folder name, so cleanup finds the item again by name
            // inside the temp folders.
            var record = new TemporaryFileWrapper
            {
                Id = Guid.NewGuid().ToString(),
                Name = folder.Name,
                Expiration = DateTime.Now.Add(expiration),
                IsFolder = true
            };

            // The folder already exists on disk at this point, before its tracking record is
            // stored.
            PersistenceService.CreateRecord(record);

            return folder;
        }

        public async Task<IFile> GenerateTemporaryFileAsync(TimeSpan expiration = default(TimeSpan),
                                                            CancellationToken token = default(CancellationToken))
        {
            LoggerFacade.Log("Generating a new temporary file", Category.Debug, Priority.Low);
            IFile file = await GenerateRandomFileAsync(TemporaryStorageDirectory, token);

            if (expiration == TimeSpan.Zero)
                expiration = CleanupSchedule;

            // Same as the folder case but marked as a file so cleanup uses file lookups for it.
            var record = new TemporaryFileWrapper
            {
                Id = Guid.NewGuid().ToString(),
                Name = file.Name,
                Expiration = DateTime.Now.Add(expiration),
                IsFolder = false
            };

            PersistenceService.CreateRecord(record);

            return file;
        }

        public async Task<IFolder> GenerateRandomFolderAsync(IFolder folder,
                                                             CancellationToken token = default(CancellationToken))
        {
            LoggerFacade.Log("Generating a new random folder", Category.Debug, Priority.Low);
            // The random name is an 8.3 style name with its dot removed, giving 11 characters; the
            // folder replaces any existing one of that name.
            return await folder.CreateFolderAsync(Path.GetRandomFileName().Replace(".", ""), CreationCollisionOption.ReplaceExisting, token);
        }

        public async Task<IFile> GenerateRandomFileAsync(IFolder folder,
                                                         CancellationToken token = default(CancellationToken))
        {
            LoggerFacade.Log("Generating a new random file", Category.Debug, Priority.Low);
            // The file keeps the dot in its random name, and replaces any existing file with that
            // name.
            return await folder.CreateFileAsync(Path.GetRandomFileName(), CreationCollisionOption.ReplaceExisting, token);
        }

        public async Task<IFolder> GetContextualFolderAsync(IFolder folder,
                                                            CancellationToken token = default(CancellationToken))
        {
            // Blocks a pool thread until Init sets the flag; if Init failed, this throws.
            if (Initialised == false)
            {
                await Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => Initialised == true || _initFailed);
                });
                if (Initialised == false) throw new Exception("Unable to get Contextual folder as storage service failed to initialise");
            }
            
            // Checked only after waiting for Init.
            if (folder == null) throw new Exception("Unable to get Contextual folder as input folder is null");
            // With no device id the given folder itself is returned, so per-device data lands
            // directly in it.
            if (string.IsNullOrWhiteSpace(CurrentUserDeviceId)) { 
                LoggerFacade.Log("CurrentUserDeviceId is null",Category.Warn,Priority.Medium);
                return folder; 
            }
            // Example: the common folder with device id D gives the subfolder common/D, created if
            // missing.
            return await folder.CreateFolderAsync(CurrentUserDeviceId, CreationCollisionOption.OpenIfExists, token);
        }

        /// <summary>
        /// Same wait as GetContextualFolderAsync, but the caller supplies the device id and there
        /// are no null or blank checks.
        /// </summary>
        public async Task<IFolder> GetContextualFolderAsyncForDifferentUser(IFolder folder, string DeviceID,
                                                          CancellationToken token = default(CancellationToken))
        {
            if (Initialised == false)
            {
                await Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => Initialised == true || _initFailed);
                });
                if (Initialised == false) throw new Exception("Unable to get Contextual folder as storage service failed to initialise");
            }

            return await folder.CreateFolderAsync(DeviceID, CreationCollisionOption.OpenIfExists, token);
        }


        /// <summary>
        /// Resolves to the app folder, then the device folder, then the fixed common folder inside
        /// it.
        /// </summary>
        public async Task<IFolder> GetContextualCommonAsync(CancellationToken token = default(CancellationToken))
        {
            return await (await GetContextualFolderAsync(CommonStorageDirectory, token))
                                                .CreateFolderAsync(CommonFolderName, CreationCollisionOption.OpenIfExists, token);
        }

        /// <summary>
        /// Per-device logs folder, unlike GetCommonLogsAsync which sits directly under the app
        /// folder.
        /// </summary>
        public async Task<IFolder> GetContextualLogsAsync(CancellationToken token = default(CancellationToken))
        {
            return await (await GetContextualFolderAsync(CommonStorageDirectory, token))
                                                .CreateFolderAsync(LogFolderName, CreationCollisionOption.OpenIfExists, token);
        }

        /// <summary>
        /// Doesn't wait on Init, so it relies on CommonStorageDirectory having been set.
        /// </summary>
        public async Task<IFolder> GetCommonLogsAsync(CancellationToken token = default(CancellationToken))
        {
            return await CommonStorageDirectory.CreateFolderAsync(LogFolderName, CreationCollisionOption.OpenIfExists, token);
        }

        /// <summary>
        /// Returns null when no user is signed in; otherwise today's log file in the shared logs
        /// folder, opened or created.
        /// </summary>
        public async Task<IFile> GetLogFile()
        {
            IFile logFile = null;
            // The name is the DateFormat pattern applied to today followed by -syslog.txt, so
            // GetCreationDate can parse its first ten characters.
            var formattedDate = DateTime.Today.ToString(DateFormat);
            if (UserService.CurrentUser != null)
            {
                logFile = await (await GetCommonLogsAsync()).CreateFileAsync(formattedDate + "-" + LogFileName + ".txt", CreationCollisionOption.OpenIfExists);
            }

            return logFile;
        }


        public async Task<byte[]> GetByteArrayFromCrewnetNotice(string filename)
        {
            IFile file = null;
            // Walks from the app folder through the device folder and two fixed nested folders,
            // creating any that are missing, then opens the named file.
            file = await (await (await (await CommonStorageDirectory.CreateFolderAsync(CurrentUserDeviceId, CreationCollisionOption.OpenIfExists)).CreateFolderAsync("crewnet", CreationCollisionOption.OpenIfExists)).CreateFolderAsync("notices", CreationCollisionOption.OpenIfExists)).GetFileAsync(filename);

            return await ReadAllBytesAsync(file);
        }

        /// <summary>
        /// Reads the whole file into memory by copying it into a memory stream.
        /// </summary>
        private async Task<byte[]> ReadAllBytesAsync(IFile file)
        {
            byte[] result = null;
            using (Stream stream = await file.OpenAsync(FileAccess.Read).ConfigureAwait(false))
            using (MemoryStream ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);
                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Fire-and-forget like the temp cleanup; it does nothing while no user is signed in.
        /// </summary>
        private void CleanupLogsDirectory()
        {
            Task.Run(async () =>
            {
                if (UserService.CurrentUser != null)
                {
                    // Cutoff is midnight seven days ago; a file dated exactly seven days ago is
                    // deleted because the check uses less-than-or-equal, and one dated six days
                    // ago is kept.
                    var lastWeek = DateTime.Today.AddDays(-7);
                    var commonFiles= await (await GetCommonLogsAsync()).GetFilesAsync();
                    foreach (var commonFile in commonFiles)
                    {
                        if (GetCreationDate(commonFile) <= lastWeek)
                        {
                            await commonFile.DeleteAsync();
                        }
                    }

                    // Then the same rule is applied to the per-device logs folder, which waits on
                    // Init through GetContextualLogsAsync.
                    var contextualFiles = await (await GetContextualLogsAsync()).GetFilesAsync();
                    foreach (var contextualFile in contextualFiles)
                    {
                        if (GetCreationDate(contextualFile) <= lastWeek)
                        {
                            await contextualFile.DeleteAsync();
                        }
                    }


                }
            });
        }

        /// <summary>
        /// Takes the date from the first ten characters of the file name, the length of DateFormat,
        /// not from file system metadata.
        /// </summary>
        private DateTime GetCreationDate(IFile file)
        {
            if (DateTime.TryParseExact(file.Name.Substring(0, DateFormat.Length), DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
            {
                return date;
            }

            // A name that doesn't parse gets this early date, which always falls before the
            // seven-day cutoff, so such files are deleted.
            return new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// Zips the shared log files plus a temporary copy of the database into a dated zip in the
        /// shared logs folder and returns it.
        /// </summary>
        public async Task<IFile> ZipLogFiles()
        {
            var commenLogs = await GetCommonLogsAsync();

            // Files are listed before the zip is created, so the zip being written never appears
            // in this list.
            var common = await commenLogs.GetFilesAsync();
            var logFiles = new List<IFile>(common);

            IFile copydb = null;
            try
            {
                string dbPath;

                // UWP reads the database from the root storage folder; other platforms read it
                // from the My Documents folder.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    var root = RootStorageDirectory;
                    var db = await root.GetFileAsync("dordetro.realm");
                    dbPath = db.Path;
                    dbPath = dbPath.Replace("dordetro.realm", "copy.dordetro.realm");
                    // The copy, not the live database file, is what gets zipped, and it is deleted
                    // once the zip is complete.
                    File.Copy(db.Path, dbPath, true);
                    copydb = await root.GetFileAsync("copy.dordetro.realm");
                    logFiles.Add(copydb);
                }
                else
                {
                    var root = new FileSystemFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                    File.Copy(Path.Combine(root.Path, "dordetro.realm"), Path.Combine(root.Path, "copy.dordetro.realm"), true);
                    copydb = await root.GetFileAsync(Path.Combine(root.Path, "copy.dordetro.realm"));
                    logFiles.Add(copydb);
                }
            }
            catch (Exception e)
            {
                // A copy failure only gets logged; the zip is still built from the log text files.
                LoggerFacade.LogException(e, "Failed to copy realm db to logs");
            }

            var formattedDate = DateTime.Today.ToString(DateFormat);
            // ReplaceExisting means a second call on the same day overwrites that day's zip.
            var zipFile = await commenLogs.CreateFileAsync(formattedDate + "-" + LogFileName + ".zip", CreationCollisionOption.ReplaceExisting);
            using (var zipStream = await zipFile.OpenAsync(FileAccess.ReadAndWrite))
            using (ZipOutputStream zos = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(zipStream))
            {
                // Level 9 is SharpZipLib's highest compression setting.
                zos.SetLevel(9);
                foreach (var file in logFiles)
                {
                    // Only .txt files and the database copy are added; earlier zips and any other
                    // files in the folder are skipped.
                    if (file.Name.EndsWith(".txt") || file.Name.Equals("copy.dordetro.realm"))
                    {
                        var entry = new ZipEntry(file.Name);
                        zos.PutNextEntry(entry);



                        using (var stream = await file.OpenAsync(FileAccess.Read))
                        {
                            // The copy length comes from the source stream's full length, so each
                            // entry holds the whole file.
                            CommonExtensions.CopyStream(stream, zos, (int)stream.Length);
                        }
                    }
                }
                // Writes the zip central directory; without it the archive can't be read.
                zos.Finish();
            }

            // Null when the copy step failed, in which case there is nothing to remove.
            if (copydb != null)
            {
                await copydb.DeleteAsync();
            }

            return zipFile;
        }

        /// <summary>
        /// Empties the per-device common folder, files first and then subfolders, only while a user
        /// is signed in; errors are logged, not thrown.
        /// </summary>
        public async Task CleanupCommonDirectory()
        {
            try
            {
                if (UserService.CurrentUser != null)
                {
                    var common = await GetContextualCommonAsync();

                    var files = await common.GetFilesAsync();
                    foreach (var file in files)
                    {
                        await file.DeleteAsync();
                    }

                    var folders = await common.GetFoldersAsync();
                    foreach (var folder in folders)
                    {
                        await folder.DeleteAsync();
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "Exception cleaning common directory.");
            }
        }

        /// <summary>
        /// Empties the current temp folder only; the legacy temp folder and the persisted records
        /// stay, so a later scheduled pass just drops records whose items are gone.
        /// </summary>
        public async Task CleanupTempDirectory()
        {
            try
            {
                if (UserService.CurrentUser != null)
                {
                    var tmp = TemporaryStorageDirectory; 

                    var files = await tmp.GetFilesAsync();
                    foreach (var file in files)
                    {
                        await file.DeleteAsync();
                    }

                    var folders = await tmp.GetFoldersAsync();
                    foreach (var folder in folders)
                    {
                        await folder.DeleteAsync();
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "Exception cleaning temp directory.");
            }
        }

        /// <summary>
        /// Resolves to the device subfolder of the app folder and opens the named document folder
        /// inside it.
        /// </summary>
        public async Task<IFolder> GetRootFolderFromDocumentAsync(string documentFolderName, CancellationToken token = default(CancellationToken))
        {
            var rootFolder =  CommonStorageDirectory;
            var folder = await GetContextualFolderAsync(rootFolder); 
            return await folder.GetFolderAsync(documentFolderName, token);
        }

        /// <summary>
        /// Builds app folder/device id/code/revision/manual.sqlite without touching the disk; a
        /// null revisionId becomes Latest, and an empty device id is dropped by Path.Combine.
        /// </summary>
        public string GetAbsolutePathOfManualSqLite(string code, string revisionId)
        {
            return Path.Combine(CommonStorageDirectory.Path, CurrentUserDeviceId, code, revisionId??"Latest", "manual.sqlite");
        }


        /// <summary>
        /// Unlike the manual path, revisionId isn't defaulted here, so a null value makes
        /// Path.Combine throw.
        /// </summary>
        public string GetAbsolutePathOfContentSqLite(string code, string revisionId)
        {
            return Path.Combine(CommonStorageDirectory.Path, CurrentUserDeviceId, code, revisionId, "content.sqlite");
        }

        /// <summary>
        /// Same layout as the content path, ending in fts.sqlite.
        /// </summary>
        public string GetAbsolutePathOfFTSSqlLite(string code, string revisionId)
        {
            return Path.Combine(CommonStorageDirectory.Path, CurrentUserDeviceId, code, revisionId, "fts.sqlite");
        }
    }
}
