/*
 * Keeps one connection string in a public static field shared across the application.
 */
namespace aspnetDemo.Extensions
{
    public static class DbHelper
    {
        public static string strConn;
    }
}
