/*
 * Checks whether stored data needs repair and runs it with reporting.
 */
using System.Threading.Tasks;
using Docunet.ViewModels;

namespace Docunet.Services
{
    public interface IRepairService
    {
        bool ShouldRepairData();

        Task RepairData(IMigrationReporter reporter);
    }
}
