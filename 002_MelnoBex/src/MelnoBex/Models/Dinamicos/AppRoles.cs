/*
 * SQLite row tying a role name to a menu through IdMenu.
 */
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppRoles
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int IdMenu { get; set; }
        public string Nombre { get; set; }
    }
}
