/*
 * Extends LoggerFacade so every log call still reaches the base logger, and selected entries also
 * go to App Center. Plain and extra-parameter logs become Analytics events only for the Info and
 * Warn categories. They must also pass the gate of priority above Low and a non-Debug category, or
 * have DebugOutput on, and the message Alive! is never sent. Each logged exception becomes an
 * Analytics event named after its type. Crash reports go out always for the content overload and
 * only under DebugOutput for the plain one, with UserId attached as usernetDeviceId.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Logging;
using Dordetro.Core.Services;

namespace Docunet.Services
{
    public class AppCenterLogger : LoggerFacade
    {
        public override void Log(string message, Category category, Priority priority)
        {
            base.Log(message, category, priority);

            // DebugOutput bypasses the priority and category gate, but the switch below still lets
            // only Info and Warn through.
            if ((priority != Priority.Low && priority != Priority.None && category != Category.Debug) ||
                (DebugOutput == true))
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "usernetDeviceId", UserId }
                };

                switch (category)
                {
                    case Category.Info:
                    case Category.Warn:
                        if (message != "Alive!")
                        {
                            Analytics.TrackEvent(message, parameters);
                        }

                        break;
                }
            }
        }

        public override void LogWithExtra(string message, Dictionary<string, string> parameters, Category category = Category.Info, Priority priority = Priority.Medium)
        {
            base.LogWithExtra(message, parameters, category, priority);

            if ((priority != Priority.Low && priority != Priority.None && category != Category.Debug) ||
                (DebugOutput == true))
            {
                // The caller's dictionary is changed in place. It gains the device id key here and
                // is emptied at the end whether or not an event was sent, so callers should not
                // reuse it.
                parameters.Add("usernetDeviceId", UserId);

                switch (category)
                {
                    case Category.Info:
                    case Category.Warn:
                        if (message != "Alive!")
                        {
                            Analytics.TrackEvent(message, parameters);
                        }

                        break;
                }
            }

            parameters.Clear();
        }

        public override void LogException(Exception e, string message = "")
        {
            base.LogException(e, message);

            Dictionary<string, string> eparameters = new Dictionary<string, string>
            {
                { "stackTrace", e.StackTrace },
                { "exceptionMessage", e.Message },
                { "message", message },
                { "usernetDeviceId", UserId }
            };

            // Sent for every exception, regardless of DebugOutput.
            Analytics.TrackEvent(e.GetType().Name, eparameters);

            if (DebugOutput == true)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "Message", message },
                    { "usernetDeviceId", UserId }
                };

                Crashes.TrackError(e, parameters);
            }
        }

        public override void LogException(Exception e, string message, string content)
        {
            base.LogException(e, message);

            Dictionary<string, string> eParameters = new Dictionary<string, string>()
            {
                { "stackTrace", e.StackTrace },
                { "exceptionMessage", e.Message },
                { "message", message },
                { "usernetDeviceId", UserId }
            };

            Analytics.TrackEvent(e.GetType().Name, eParameters);

            // The content goes out as a text attachment named filecontent, and this overload
            // always sends the crash report.
            ErrorAttachmentLog[] attachments = new[] { ErrorAttachmentLog.AttachmentWithText(content, "filecontent") };
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "Message", message },
                { "usernetDeviceId", UserId }
            };

            Crashes.TrackError(e, parameters, attachments);
        }
    }
}
