/*
 * Declares the dynamic-menu calls: fetching menus, saving one locally with an int result, reading
 * the local copy, and filtering by parent or by menu id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Dinamicos;

namespace MelnoBex.Services.Dinamicos
{
    public interface IMenuDinamicoService
    {
        Task<int> GuardarAppMenuLocalAsync(AppMenu appMenu);
        Task<List<AppMenu>> ObtenerAppMenuAsync();
        Task<List<AppMenu>> ObtenerAppMenuLocalAsync();
        Task<List<AppMenu>> ObtenerAppMenuPorIdPadreLocalAsync(int idMenu);
        Task<List<AppMenu>> ObtenerMenuPorIdAsync(int CodigoIdMenu);
    }
}
