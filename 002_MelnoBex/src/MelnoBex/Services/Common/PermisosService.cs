using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace MelnoBex.Services.Common
{
    public class PermisosService : IPermisosService
    {

        public async Task<PermissionStatus> CheckAndRequestPermission<TPermission>() where TPermission : BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<TPermission>();

            // Si ya TIENE permisos concedidos, retornamos.
            if (status is PermissionStatus.Granted)
                return status;

            // HACK ALERT: En IOS este plugin permite OTROS permisos (ej. Always) CUANDO YA TIENE Un Permiso (ej. When In Use).
            if (status is PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS a denied permission is returned without a new request, so no prompt is
                // shown.
                return status;
            }

            Permissions.ShouldShowRationale<TPermission>();

            // Reached on other platforms, or for statuses other than Granted and Denied; the
            // request result becomes the returned status.
            status = await Permissions.RequestAsync<TPermission>();

            return status;
        }
    }
}
