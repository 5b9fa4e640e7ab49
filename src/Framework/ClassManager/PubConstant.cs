using System;
using System.Configuration;

namespace BralaRia.ClassManager
{
    /// <summary>
    /// The site's settings: appSettings and the connection strings of web.config.
    /// </summary>
    public static class PubConstant
    {
        public static string GetAppString(string name)
        {
            return ConfigurationManager.AppSettings[name] ?? "";
        }

        /// <summary>
        /// The connection string named instanceName; NOVEL_SQL_PORT, when set, points it at that port of this machine.
        /// </summary>
        public static string GetConnectionString(string instanceName)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[instanceName];
            string conn = setting == null ? "" : setting.ConnectionString;
            string port = Environment.GetEnvironmentVariable("NOVEL_SQL_PORT");
            if (!string.IsNullOrEmpty(port))
                conn = System.Text.RegularExpressions.Regex.Replace(conn, @"(Data Source=[^,;]+),\d+", "$1," + port);
            return conn;
        }
    }
}
