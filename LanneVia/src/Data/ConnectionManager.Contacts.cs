/*
 * Keeps a local copy of the device address book and serves it from the local database. GetContacts
 * decides whether to refresh, gets plugin contacts from GetLocalContactsFromAddressbook, and
 * upserts each one into the Data.Contacts table keyed by the plugin's contact Id. During the
 * upsert, CreateEmailList and CreatePhoneList flatten each contact's email and phone lists into
 * single strings. Reads always come from the local table, so callers see the last stored state
 * even when no refresh ran or the address book could not be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

using Acr.UserDialogs;

using LanneVia.Helpers;

using Newtonsoft.Json;

using Plugin.Connectivity;

using Plugin.Contacts;
using Plugin.Contacts.Abstractions;


using SQLite;

using Xamarin.Forms;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        #region Contacts

        public async Task<List<Data.Contacts>> GetContacts(bool alwaysRetrieveFromAddressbook, bool needEmailAddress)
        {

            // A forced refresh always runs. Otherwise a refresh needs both a stored retrieval time
            // later than Settings.MinDate and isUpdateNecessary over 1440 minutes, so a contacts
            // retrieval time still at MinDate never triggers an automatic refresh.
            if (alwaysRetrieveFromAddressbook == true
                || (Settings.LastRetrievalContacts > Settings.MinDate
                && Settings.isUpdateNecessary(Settings.LastRetrievalContacts, 1440))) // Only start a new download if it's been more than a day.
            {
                // Retrieving contact information can take a longer time. -.-
                // Because of that we do this asynchronously int own thread
                List<Plugin.Contacts.Abstractions.Contact> list = await GetLocalContactsFromAddressbook();

                if (list != null)
                {
                    foreach (Plugin.Contacts.Abstractions.Contact con in list)
                    {
                        // The plugin's contact Id is the lookup key, so the same address-book
                        // entry updates its existing row instead of adding a duplicate.
                        Data.Contacts mine = await conn.FindAsync<Data.Contacts>(con.Id);

                        if (mine == null)
                        {
                            // insert
                            await conn.InsertAsync(new Data.Contacts()
                            {
                                DisplayName = con.DisplayName,
                                Emails = CreateEmailList(con.Emails),
                                FirstName = con.FirstName,
                                Id = con.Id,
                                LastName = con.LastName,
                                MiddleName = con.MiddleName,
                                NickName = con.Nickname,
                                Phones = CreatePhoneList(con.Phones)
                            });
                        }
                        else
                        {
                            // update
                            mine.DisplayName = con.DisplayName;
                            // Each field is overwritten from the address book on every refresh, so
                            // edits made only to the local row are lost.
                            mine.Emails = CreateEmailList(con.Emails);
                            mine.FirstName = con.FirstName;
                            mine.LastName = con.LastName;
                            mine.MiddleName = con.MiddleName;
                            mine.NickName = con.Nickname;
                            mine.Phones = CreatePhoneList(con.Phones);
                            await conn.UpdateAsync(mine);
                        }
                    }
                }
            }
            // only contacts with an email address are returned
            return await conn.Table<Data.Contacts>().Where(c => c.Emails != string.Empty).OrderBy(c => c.LastName).ToListAsync();
        }

        /// <summary>
        /// Returns the first Home address as soon as one is found, otherwise the first address of
        /// any type. For example, [Work a, Home b] gives "b", [Work a, Other c] gives "a", and an
        /// empty list gives an empty string, which the final query in GetContacts filters out.
        /// </summary>
        private String CreateEmailList(List<Plugin.Contacts.Abstractions.Email> emails)
        {
            string result = String.Empty;
            foreach (Plugin.Contacts.Abstractions.Email e in emails)
            {
                if (e.Type == EmailType.Home)
                {
                    return e.Address;
                }
                else if (string.IsNullOrEmpty(result))
                {
                    result = e.Address;
                }
            }
            return result;
        }

        /// <summary>
        /// Joins all numbers with a trailing comma, for example ["123", "456"] gives "123,456," and
        /// an empty list gives an empty string.
        /// </summary>
        private String CreatePhoneList(List<Plugin.Contacts.Abstractions.Phone> phones)
        {
            string result = String.Empty;
            foreach (Plugin.Contacts.Abstractions.Phone p in phones)
            {
                result = result + p.Number + ",";
            }
            return result;
        }

        public async Task<List<Plugin.Contacts.Abstractions.Contact>> GetLocalContactsFromAddressbook()
        {
            List<Plugin.Contacts.Abstractions.Contact> contacts = null;

            var contactsStatus = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();
            Logger.Debug($"Permission to read local contacts: {contactsStatus}.");
            // This platform permission is only checked and requested here; whether contacts are
            // actually read depends on the plugin's own RequestPermission below.
            if (contactsStatus != PermissionStatus.Granted)
            {
                Logger.Debug("Ask for access to local contacts.");

                contactsStatus = await Permissions.RequestAsync<Permissions.ContactsRead>();
                Logger.Debug($"New Permission to read local contacts: {contactsStatus}.");
            }

            // If the plugin refuses permission, nothing is read and null is returned, which
            // GetContacts treats as "nothing to sync".
            if (await CrossContacts.Current.RequestPermission())
            {
                UserDialogs.Instance.ShowLoading();
                try
                {
                    // "Active=false" is required to have the information that is relevant
                    // for us: an ID
                    CrossContacts.Current.PreferContactAggregation = false;

                    // Reading the address book can be slow, so it runs off the calling thread
                    // while the loading indicator is shown.
                    await Task.Run(() =>
                    {
                        if (CrossContacts.Current.Contacts == null)
                        {
                            // Leaves contacts null, so the caller skips the sync just as it does
                            // after an error.
                            return;
                        }
                        contacts = CrossContacts.Current.Contacts.ToList();
                        // Contacts with a blank display name are dropped, and the rest are sorted
                        // by last name.
                        contacts = contacts.Where(c => !string.IsNullOrWhiteSpace(c.DisplayName)).OrderBy(c => c.LastName).ToList();
                    });
                }
                catch (Exception ex)
                {
                    General.TrackException("Error reading contacts from addressbook", ex);
                    // Any read failure is reported and turned into null rather than thrown to
                    // GetContacts.
                    contacts = null;
                }
                // Reached on both success and failure, so the loading indicator is never left open
                // after a read attempt.
                UserDialogs.Instance.HideLoading();
            }

            return contacts;
        }

        public async Task<Data.Contacts> GetContact(string id)
        {
            return await conn.FindAsync<Data.Contacts>(id);
        }
        #endregion
    }
}
