/*
 * Defines one asynchronous call that asks for the app's permissions.
 */
using System.Threading.Tasks;

namespace Docunet.Services
{
    public interface IPermissionsService
    {
        Task RequestPermissions();
    }
}
