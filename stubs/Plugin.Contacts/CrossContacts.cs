// Stand-in for the package Xam.Plugin.Contacts (no registry serves it): the address book is the file
// contacts.json in the data folder, a JSON array of contacts (see the README); no file is an empty book.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Plugin.Contacts.Abstractions;
using LanneViaStubs;

namespace Plugin.Contacts
{
    public static class CrossContacts
    {
        public static IContacts Current { get; } = new FileContacts();
    }

    internal class FileContacts : IContacts
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// This is only kept: the book is never aggregated here.
        /// </summary>
        public bool PreferContactAggregation { get; set; }

        public IQueryable<Contact> Contacts
        {
            get
            {
                string path = DataFolder.PathOf("contacts.json");
                List<Contact> contacts = File.Exists(path)
                    ? JsonSerializer.Deserialize<List<Contact>>(File.ReadAllText(path), Options)
                    : new List<Contact>();
                // Ids come from the file, or else from the position, so the third contact without
                // an id gets "3". The plugin takes them from the device's address book.
                for (int i = 0; i < contacts.Count; i++)
                    contacts[i].Id = contacts[i].Id ?? (i + 1).ToString();
                return contacts.AsQueryable();
            }
        }

        // This machine's user has granted access to the book.
        public Task<bool> RequestPermission() => Task.FromResult(true);
    }
}

namespace Plugin.Contacts.Abstractions
{
    public interface IContacts
    {
        bool PreferContactAggregation { get; set; }

        IQueryable<Contact> Contacts { get; }

        Task<bool> RequestPermission();
    }

    public class Contact
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Nickname { get; set; }

        public List<Email> Emails { get; set; } = new List<Email>();

        public List<Phone> Phones { get; set; } = new List<Phone>();
    }

    public class Email
    {
        public EmailType Type { get; set; }

        public string Address { get; set; }
    }

    public class Phone
    {
        public string Number { get; set; }
    }

    public enum EmailType
    {
        Home,
        Work,
        Other
    }
}
