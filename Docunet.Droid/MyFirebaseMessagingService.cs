/*
 * Handles Firebase messages and token refreshes for the app. When a message has a notification
 * part, it posts a local notification whose badge number comes from the "updateCount" data value,
 * and then tells App about the message. When a new token arrives, it stores the token, creates the
 * hub client in App.NotificationClient, registers the token, makes sure a lasting installation id
 * exists, and then sets the registration's tags. The client and the installation id are App
 * properties that MainActivity uses too.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Android.Util;
using Firebase.Messaging;
using Microsoft.Azure.NotificationHubs;
using System.Collections.Generic;

namespace Docunet.Droid
{
  [Service]
  [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
  [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]

  public class MyFirebaseMessagingService : FirebaseMessagingService
  {
    const string TAG = "DocuNetMyFirebaseMessagingService";

    // Reads the client that SendRegistrationToServer stores on App, so DetermineInstallationId
    // depends on that client already being created.
    NotificationHubClient HubClient { get => (App.Current as App).NotificationClient; }

    public override void OnMessageReceived(RemoteMessage message)
    {
            Log.Debug(TAG, "From: " + message.From);
            if (message.GetNotification() != null)
            {
                Log.Debug(TAG, "Notification Message Body: " + message.GetNotification().Body);
                // If reading the count or posting the notification throws, the error is logged and
                // no notification is posted. App.MessageRecieved is still called afterwards.
                try
                {
                  SendNotification(message.GetNotification().Body, System.Convert.ToInt32(message.Data["updateCount"]));
                }
                catch (System.Exception ex)
                {
                   Log.Warn(TAG, "Unable to process local notification " + ex.Message);
                }
            }

      (App.Current as App).MessageRecieved();
    }

        void SendNotification(string messageBody, int docCount)
        {
            // ClearTop brings an existing MainActivity to the front and closes activities above
            // it. The OneShot pending intent can be used only once.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);
            var notificationBuilder = new NotificationCompat.Builder(this, (App.Current as App).ChannelId);
            notificationBuilder.SetContentTitle("DocuNet")
            .SetSmallIcon(Resource.Drawable.icon)
            .SetNumber(docCount)
            .SetContentText(messageBody)
            .SetAutoCancel(false)
            .SetShowWhen(true)
            .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);
            // Every notification uses id 0, so each new message replaces the one shown before.
            notificationManager.Notify(0, notificationBuilder.Build());
      }

    public override void OnNewToken(string token)
    {
      Log.Debug(TAG, "DocuNet token received");
      try
      {
        // Exceptions from the registration work are caught and logged inside
        // SendRegistrationToServer itself.
        SendRegistrationToServer(token);

      }
      catch
      { }

    }

    async void SendRegistrationToServer(string token)
    {
      try
      {
        await Xamarin.Essentials.SecureStorage.SetAsync("pushtoken", token);
        (App.Current as App).NotificationClient = new NotificationHubClient((App.Current as App).HubConnectionString, (App.Current as App).HubName);
        List<string> tags = new List<string>();

        // Registers first with no tags. The tags are added after the installation id has been
        // settled.
        var reg = await (App.Current as App).NotificationClient.CreateFcmNativeRegistrationAsync(token, tags.ToArray());
        Android.Util.Log.Debug(TAG, "Successful registration of ID " + reg.RegistrationId);
        //Registration successful
        await DetermineInstallationId(token);

        reg.Tags = new SortedSet<string>() { (App.Current as App).InstallationId, "docunet" };
        await (App.Current as App).NotificationClient.CreateOrUpdateRegistrationAsync(reg);
      }
      catch (System.Exception ex)
      {
        Log.Warn(TAG, "Unable to register for push notifications " + ex.Message);
      }
    }

    // Creates a GUID the first time and stores it under "__NHInstallationId", so later runs reuse
    // the same id. MainActivity reloads that key as well.
    async System.Threading.Tasks.Task DetermineInstallationId(string channel)
    {
      System.String installationId = await Xamarin.Essentials.SecureStorage.GetAsync("__NHInstallationId");
      if (string.IsNullOrEmpty(installationId))
      {
        installationId = System.Guid.NewGuid().ToString();
        await Xamarin.Essentials.SecureStorage.SetAsync("__NHInstallationId", installationId);
      }

      Installation deviceInstallation = new Installation();
      deviceInstallation.InstallationId = installationId;
      deviceInstallation.Platform = Microsoft.Azure.NotificationHubs.NotificationPlatform.Fcm;
      deviceInstallation.PushChannel = channel;
      deviceInstallation.Tags = new string[] { installationId, "docunet" };

      await HubClient.CreateOrUpdateInstallationAsync(deviceInstallation);

      (App.Current as App).InstallationId = deviceInstallation.InstallationId;
    }
  }
}
