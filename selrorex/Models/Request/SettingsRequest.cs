/*
 * Request body reporting a user's device model, manufacturer, version, type, idiom and screen,
 * plus app version and build, free space and SQLite database size, all as strings.
 */
using System;

namespace selrorex.Models.Request
{
    public class SettingsRequest
    {
        public string UserID { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string DeviceType { get; set; }
        public string Idiom { get; set; }
        public string Screen { get; set; }
        public string AppVersion { get; set; }
        public string AppBuild { get; set; }
        public string AvailableFreeSpace { get; set; }
        public string SqliteDatabaseSize { get; set; }
    }
}
