/*
 * Declares no members, so it carries no data.
 */
namespace MelnoBex.Models.Turnos
{
    public class Enturnamiento
    {
    }
}
