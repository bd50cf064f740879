/*
 * Process-wide static holder for the current user name; null until assigned.
 */
namespace MelnoBex
{
    public static class GlobalSettings
    {
        public static string UserName { get; set; }
    }
}
