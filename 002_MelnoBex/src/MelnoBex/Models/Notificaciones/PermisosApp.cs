/*
 * Flat snapshot in which every value is a string. Location, Camara and Storage sit beside user,
 * device, platform, version, idiom, connectivity and profile details.
 */
namespace MelnoBex.Models.Notificaciones
{
    public class PermisosApp
    {
        public string Location { get; set; }
        public string Camara { get; set; }
        public string Storage { get; set; }
        public string User { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceName { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public string Idiom { get; set; }
        public string DeviceType { get; set; }
        public string Connected { get; set; }
        public string Current { get; set; }
        public string Profiles { get; set; }
    }
}
