/*
 * SQLite row storing one setting value under its key code, with a type string.
 */
using System;
using SQLite;

namespace selrorex.Models
{
    public class SettingModel
    {

        [PrimaryKey]
        public string KeyCode { get; set; }
        public string SettingValue { get; set; }
        public string Type { get; set; }
    }
}
