/*
 * Formats log entries as pipe-separated lines, filters them by priority and category unless debug
 * output is on, and appends them to a log file. Messages that cannot be written are held in a
 * capped static queue: no file is set, the file is from an earlier day, or a write fails. That
 * queue is flushed before the next successful write. When the file name no longer starts with
 * today's date, a new file is fetched from the storage service and a rollover entry is logged,
 * which flushes the queue. SetLogFile and SetStorageService must both be called before lines reach
 * disk.
 */
using System;
using PCLStorage;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Events;
using System.Collections.Generic;

namespace Dordetro.Core.Services
{
    public class LoggerFacade : BindableBase, ILoggingService
    {
        #region Fields
        private IFile logFile = null;
        private static string userId = "NOT-SET";
        /// <summary>
        /// Static, so one rollover runs at a time across all instances; while it awaits the new
        /// file, other calls only queue their messages.
        /// </summary>
        private static bool LogFileRollover = false;
        private readonly object writeLock = new object();
        private IStorageService storageService;

        /// <summary>
        /// Shared by every instance and capped at 100 lines by AddToPendingLogs; later lines are
        /// dropped while it is full.
        /// </summary>
        private static ConcurrentQueue<string> pendingLogs = new ConcurrentQueue<string>();
        private bool debugOutput;
        #endregion

        #region Events
        public event EventHandler<string> NewLineAdded;
        public event EventHandler<bool> DebugOptionChanged;
        #endregion

        #region Properties

        protected string UserId {
            get
            {
                if (string.IsNullOrEmpty(userId))
                {
                    return "NOT-SET";
                }
                return userId;
            }
            private set { userId = value; }
        }

        protected bool DebugOutput
        {
            get {
                return debugOutput;
            }

            set {
                // SetProperty raises PropertyChanged only when the value changes, but
                // DebugOptionChanged fires on every assignment.
                SetProperty(ref debugOutput, value);
                DebugOptionChanged?.Invoke(this, value);
            }
        }
        #endregion

        #region Public Methods

        public void SetLogFile(IFile logFile)
        {
            this.logFile = logFile;
        }

        public string GetLogPath()
        {
            return logFile.Path;
        }
        public void SetStorageService(IStorageService storageService)
        {
            this.storageService = storageService;
        }

        public virtual void Log(string message, Category category, Priority priority)
        {
            InternalLog(message, category, priority);
        }

        private void InternalLog(string message, Category category, Priority priority)
        {
            try
            {
                // Produces timestamp|thread id|category|priority|message, for example
                // "...|5|Info|High|Started".
                string format = string.Format("{0:yyyy-MM-dd HH:mm:ss.ff zzzz}|{1}|{2}|{3}|{4}", DateTime.Now.ToLocalTime(), Thread.CurrentThread.ManagedThreadId, category, priority, message);
                // A Medium or High entry passes unless its category is Debug; a Low entry, or any
                // Debug entry, is written only when debug output is on.
                if (((priority == Priority.High || priority == Priority.Medium) && category != Category.Debug) || DebugOutput)
                {
                    LogMessage(format);
                }
                
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        public virtual void LogWithExtra(string message, Dictionary<string, string> parameters, Category category = Category.Info, Priority priority = Priority.Medium)
        {
            // Each pair is appended as " : key : value", so "Saved" with {id: 7} becomes "Saved :
            // id : 7".
            foreach (var parameter in parameters.Keys) {
                message += " : " + parameter + " : " + parameters[parameter];
            }

            InternalLog(message ?? "", category, priority);
        }

        private async void LogMessage(string message)
        {
            if (logFile != null)
            {
                try
                {
                    DateTime today = DateTime.Today;
                    var prefix = today.ToString(storageService.DateFormat);

                    // The file name must begin with today's date in the storage service's format;
                    // otherwise the current file belongs to another day.
                    if (!logFile.Name.StartsWith(prefix))
                    {
                        AddToPendingLogs(message);

                        // Clearing the file makes calls arriving during the await go straight to
                        // the pending queue.
                        logFile = null;

                        if (!LogFileRollover)
                        {
                            try
                            {
                                LogFileRollover = true;
                                logFile = await storageService.GetLogFile();
                                // Once the new file matches today's prefix, this entry flushes the
                                // queue, including the message that triggered the rollover, then
                                // writes itself.
                                Log("Log File Rollover", Category.Info, Priority.High);
                            }
                            finally
                            {
                                LogFileRollover = false;
                            }
                        }
                    }
                    else
                    {
                        // Queued lines are written before the current one so the file keeps their
                        // original order.
                        if (pendingLogs.Count > 0)
                        {
                            foreach (var pending in pendingLogs)
                            {
                                WriteLog(pending);
                            }

                            pendingLogs = new ConcurrentQueue<string>();
                        }

                        WriteLog(message);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write, or a missing storage service, keeps the message in the queue
                    // with the exception text appended.
                    AddToPendingLogs(message + " didnt write to logs as expected " + ex.Message);
                }
            }
            else
            {
                AddToPendingLogs(message);
            }

            // Listeners see the line only in debug mode, whether it reached the file or only the
            // queue.
            if (DebugLoggingEnabled)
            {
                NewLineAdded?.Invoke(this, message);
            }
        }

        private void AddToPendingLogs(string message)
        {
            if (pendingLogs.Count < 100) //Don't want to blow up the memory here if there is a storage issue
                pendingLogs.Enqueue(message);
        }

        private void WriteLog(string message)
        {
            lock (writeLock)
            {
                // The file is reopened for each line and the position moved to the end, so every
                // write appends; the lock serialises writers on this instance.
                using (Stream stream = logFile.Open(PCLStorage.FileAccess.ReadAndWrite))
                {
                    using (var sw = new StreamWriter(stream))
                    {
                        stream.Seek(0, SeekOrigin.End);  // Move cursor to end of file
                        sw.WriteLine(message);
                    }
                }
            }
        }

        public virtual void LogException(Exception e, string message = "")
        {
            Log(message + " : " + e.Message + " " + e.StackTrace, Category.Exception, Priority.Medium);
        }

        public virtual void LogException(Exception e, string message, string content)
        {
            LogException(e, message);
        }

        /// <summary>
        /// Debug output can only be switched on here; nothing in this class turns it off.
        /// </summary>
        public void SetDebugLevel()
        {
            DebugOutput = true;
        }

        public void SetCurrentUser(string user)
        {
            UserId = user;
        }

        public bool DebugLoggingEnabled { get { return DebugOutput; } }
        #endregion
    }
}
