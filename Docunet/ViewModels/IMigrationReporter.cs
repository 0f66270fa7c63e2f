/*
 * Takes text messages synchronously and progress values asynchronously while data is migrated or
 * repaired.
 */
using System;
using System.Threading.Tasks;

namespace Docunet.ViewModels
{
    public interface IMigrationReporter
    {
        void Message(string message);

        Task Progress(float progress);
    }
}
