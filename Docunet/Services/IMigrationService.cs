/*
 * Lets startup check whether data tables need migrating, then run it with reporting.
 */
using System.Threading.Tasks;
using Docunet.ViewModels;

namespace Docunet.Services
{
    public interface IMigrationService
    {
        bool ShouldMigrateDataTables();

        Task MigrateTables(IMigrationReporter reporter);
    }
}
