using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Acr.UserDialogs;

using LanneVia.Helpers;

using Newtonsoft.Json;

using Plugin.Connectivity;

using SQLite;

using Xamarin.Forms;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Download all quotes 
        /// 
        /// This is super short because we dont't support direct updates on quote
        /// So all we do is try to get the newest ones we don't already have
        /// </summary>
        /// <returns>True if any quotes were added.</returns>
        public async Task<bool> RetrieveAllQuotesAsync()
        {
            Logger.Debug("RetrieveAllQuotesAsync -> Start.");
            bool updated;

            // Unlike news and media news, a concurrent call here skips immediately instead of
            // waiting.
            if (Settings.OngoingDownloads.Contains("Quotes"))
            {
                // Download is already ongoing, so skip this download and return False.
                updated = false;
                Logger.Debug("Download of Quotes is already ongoing. Skipping now.");
            }
            else
            {
                // check if there is an ongoing download for Quotes
                Settings.OngoingDownloads.Add("Quotes");

                // Find the newest return date, convert that to a string, given that's what the back end web service is looking for
                // if we don't have any, we go suuper back in time - just to guarantee we get some.
                var LastQuote = await conn.Table<Quotes>().OrderByDescending(q => q.CreatedAt).FirstOrDefaultAsync();

                // Starts one second after the newest stored quote so it is not fetched again; with
                // no quotes, 1 Jan 2015 is used to fetch everything.
                DateTime LastRetrieval = LastQuote == null ? new DateTime(2015, 1, 1) : LastQuote.CreatedAt.AddSeconds(1);

                Dictionary<string, string> arguments = new Dictionary<string, string>
            {
                {"LastRetrieval", LastRetrieval.ToString("s") }
            };

                string json = await RestService.GetJSON(_quotesUrl, arguments);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        var quotes = JsonConvert.DeserializeObject<IEnumerable<Quotes>>(json);
                        // A null deserialisation result throws here and is handled by the catch,
                        // returning false.
                        foreach (var q in quotes)
                        {
                            // since we only downloaded the ones that didn't already exist,
                            // and we can't update the ones we have (currently), Inserting will take care of any latent matches that 
                            // wouldn't normally happen
                            await conn.InsertOrReplaceAsync(q);
                        }

                        // Mark Last Retrieval as now, can't be a moment ago.
                        Settings.LastRetrievalQuotes = DateTime.UtcNow;
                        // Reported as updated even when the server returned an empty list.
                        updated = true;
                    }
                    catch (Exception ex)
                    {
                        // Can't retrieve the new quotes
                        updated = false;

                        General.TrackException("Error retrieving and processing downloaded quotes", ex);
                    }
                }
                else
                {
                    updated = false;
                }

                Settings.OngoingDownloads.Remove("Quotes");
            }

            Logger.Debug($"RetrieveAllQuotesAsync -> End [{updated}].");
            return updated;
        }

        /// <summary>
        /// Return a random quote
        /// </summary>
        /// <returns>A random quote, or null if there are not enough quotes.</returns>
        public async Task<Quotes> GetRandomQuoteAsync()
        {
            try
            {
                var allQuotes = await conn.Table<Quotes>().ToListAsync();

                // Requires at least two quotes; with exactly one, null is returned.
                if (allQuotes != null && allQuotes.Count() > 1)
                {
                    Random rnd = new Random();
                    // Next(n) returns 0..n-1, so the index is always within the list.
                    int randomnum = rnd.Next(allQuotes.Count());
                    return allQuotes[randomnum];
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // in case it's never been downloaded, which it should
                return null;
            }
        }

        public async Task<int> CountAllQuotesAsync()
        {
            return await conn.Table<Quotes>().CountAsync();
        }
    }
}
