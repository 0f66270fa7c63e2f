/*
 * Logging contract for messages with a Prism category and priority, optional extra key-value
 * parameters, and exceptions with context. It raises an event for each new line and each change of
 * the debug option.
 */
using System;
using System.Collections.Generic;
using PCLStorage;
using Prism.Logging;

namespace Dordetro.Core.Services.Interfaces
{
    public interface ILoggingService
    {
        event EventHandler<string> NewLineAdded;
        event EventHandler<bool> DebugOptionChanged;
        bool DebugLoggingEnabled { get; }
        void SetLogFile(IFile logFile);
        void SetStorageService(IStorageService storageService);
        void Log(string message, Category category = Category.Info, Priority priority = Priority.Medium);
        void LogWithExtra(string message, Dictionary<string, string> parameters, Category category = Category.Info, Priority priority = Priority.Medium);
        /// <summary>
        /// The core reports caught failures through this method with a short description, as
        /// PersistenceService and the profile restore do.
        /// </summary>
        void LogException(Exception e, string message = "");
        void LogException(Exception e, string message, string content);
        void SetDebugLevel();
        void SetCurrentUser(string user);
    }
}
