using System;
using System.Threading.Tasks;

namespace Docunet.Services
{
    /// <summary>
    /// Platform move of the app's data to the storage Android 10 allows, reporting messages and
    /// progress (0 to 1) while it runs. No platform project here implements it.
    /// </summary>
    public interface IAndroid10UpdateService
    {
        event EventHandler<string> UpdateMessage;
        event EventHandler<float> UpdateProgress;

        Task MigrateData();
    }
}
