namespace MelnoBex.Models.Notificaciones
{
    public class NotificacionAplicacionMovil
    {
    }
}
