/*
 * SQLite table holding version ids, keyed by IdVersion, its only column.
 */
using SQLite;

namespace MelnoBex.Models.Security
{
    public class AppHistorialVersion
    {
        [PrimaryKey]
        public int IdVersion { get; set; }
    }
}
