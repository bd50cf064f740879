/*
 * Declares one generic call that takes a Xamarin.Essentials permission type and returns its
 * PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelnoBex.Services.Common
{
    public interface IPermisosService
    {
        Task<PermissionStatus> CheckAndRequestPermission<TPermission>() where TPermission : Permissions.BasePermission, new();
    }
}
