/*
 * SQLite row keyed by user ID storing password, token, last login time with offset, and an integer
 * Production value.
 */
using SQLite;
using System;

namespace selrorex.Models
{
    public class UserLogin
    {
        [PrimaryKey]
        public string UserID { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public DateTimeOffset LastLogin { get; set; }
        public int Production { get; set; }
    }
}
