/*
 * Enum of Android log message kinds; Reporte is its only member.
 */
namespace MelnoBex.Droid.Constants
{
    public enum AndroidLogMessage
    {
        Reporte
    }
}
