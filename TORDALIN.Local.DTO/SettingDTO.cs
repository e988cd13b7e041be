/*
 * Database connection settings, parsed from a semicolon-separated key=value string and rebuilt
 * into one. Any of the five recognised keys that is missing falls back to a fixed default.
 */
using System;
using System.Collections.Generic;

namespace TORDALIN.Local.DTO
{
    public class SettingDTO
    {
        /// <summary>
        /// Leaves every property at its default: null strings and a Port of 0.
        /// </summary>
        public SettingDTO() { }
        /// <summary>
        /// For example, "server=db1;port=3307" gives Server db1, Port 3307, and defaults for the
        /// database, user and password.
        /// </summary>
        public SettingDTO(string conn) {
            var dic = new Dictionary<string, string>();
            var ss = conn.Split(';');
            foreach (var s in ss)
            {
                var a = s.Split('=');
                // Parts without exactly one '=' are skipped, so a value that contains '=' is
                // dropped. A repeated key makes Add throw ArgumentException.
                if (a.Length == 2) dic.Add(a[0], a[1]);
            }
            // Key lookups are case-sensitive, so "Server=db1" falls back to the default.
            if (dic.ContainsKey("server")) Server = dic["server"];
            else Server = "localhost";
            // int.Parse throws FormatException when the port is not numeric.
            if (dic.ContainsKey("port")) Port = int.Parse(dic["port"]);
            else Port = 3306;
            if (dic.ContainsKey("database")) Database = dic["database"];
            else Database = "tordalin";
            if (dic.ContainsKey("user")) User = dic["user"];
            else User = "dbuser";
            if (dic.ContainsKey("password")) Password = dic["password"];
            else Password = "123456";
        }
        public string DBType { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Emits the five fields in a fixed order; DBType is not included.
        /// </summary>
        public string GetConnectionString() {
            return $"server={Server};port={Port};database={Database};user={User};password={Password}";
        }
    }
}
