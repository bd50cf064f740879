/*
 * Declares the Enturnamiento calls. They list turns for the current user or for a plate, and list
 * the vehicles and drivers tied to the user's turns. They also find agencies, a vehicle by plate
 * and drivers by name. Saving or deleting turns answers with a list of RespuestaServicio.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Turnos;

namespace MelnoBex.Services.Operaciones
{
    public interface IEnturnamientoService
    {
        Task<List<Vehiculo>> ObtenerCabezotesTurnosPorUsuarioActual();
        Task<List<Enturnamiento>> ObtenerTurnosPorUsuario();
        Task<List<Proveedor>> ObtenerConductoresPorNombre(string nombre);
        Task<List<Enturnamiento>> ObtenerTurnosPorPlaca(string placa);
        Task<List<Agencia>> ObtenerAgenciasEnturnamiento();
        Task<Vehiculo> ObtenerVehiculo(string placa);
        Task<List<RespuestaServicio>> GuardarTurnos(List<Enturnamiento> registrosTurnos);
        Task<List<RespuestaServicio>> EliminarTurno(long idTurno);
        Task<List<Proveedor>> ObtenerConductoresTurnosPorUsuario();
    }
}
