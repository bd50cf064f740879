/*
 * Title and message pair, the same two texts AndroidNotificationManager.Show takes.
 */
namespace MelnoBex.Models.Notificaciones
{
    public class NotificacionAplicacionMovil
    {
        public string Titulo { get; set; }
        public string Mensaje { get; set; }
    }
}
