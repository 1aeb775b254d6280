using System.Configuration;

namespace LordaVio
{
    /// <summary>
    /// The station's settings, read once from the program's App.config: the database connection,
    /// and the banker, station and operator that every service writes under.
    /// </summary>
    static class AppConfig
    {
        public static string connectionString = ConfigurationManager.ConnectionStrings["LordaVio"].ConnectionString;

        public static string bankerId = ConfigurationManager.AppSettings["bankerId"];

        public static string stationId = ConfigurationManager.AppSettings["stationId"];

        public static string stationName = ConfigurationManager.AppSettings["stationName"];

        public static string userId = ConfigurationManager.AppSettings["userId"];
    }
}
