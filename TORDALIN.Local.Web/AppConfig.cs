/*
 * Holds one settable version string as a configuration model.
 */
using System;

namespace TORDALIN.Local.Web
{
    public class AppConfig
    {
        public string Version { get; set; }
    }
}
