/*
 * Table row holding one address-book contact, keyed by the string `Id`. Email addresses and phone
 * numbers are each kept in one string column.
 */
using LanneVia.Helpers;
using Newtonsoft.Json;
using SQLite;
using NLog;
using Plugin.Contacts;

namespace LanneVia.Data
{
    [Table("contacts")]
    public class Contacts
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Emails { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string NickName { get; set; }

        public string Phones { get; set; }
    }
}
