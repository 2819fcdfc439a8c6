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
        /// Get all user GUIDs that are friends or followed.
        /// </summary>
        /// <returns>List of Guids</returns>
        public async Task<List<Guid>> GetAllFriendsGuidsAsync()
        {
            // Users flagged as friend or followed are both included; a user with both flags is
            // only one row, so each GUID appears once per local user row.
            var users = await conn.Table<User>().Where(u => (u.isFriend == true) || (u.isFollowed == true ))
                .ToListAsync();

            List<Guid> result = new List<Guid>();
            foreach (var user in users)
            {
                result.Add(user.UserID);
            }

            return result;
        }

        /// <summary>
		/// Retrieve the user follower details of any employee. 
        /// </summary>
        /// <param name="targetUserID">The user to see the list of followers from.</param>
        /// <returns>List of user followers.</returns>
        public async Task<List<UserFollowers>> RetrieveFollowersFromOtherUserAsync(Guid targetUserID)
        {
            Logger.Debug("RetrieveFollowersFromOtherUserAsync -> Start");

            // Stays null when the response is empty or cannot be processed, so callers must handle
            // null as well as an empty list.
            List<UserFollowers> followers = null;

            Dictionary<string, string> arguments = new Dictionary<string, string>
            {
                {"TargetUserID", targetUserID.ToString()}
            };

            string json = await RestService.GetJSON(_followerUrl, arguments);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // deserialize the results and return them
                    var userFollowers = JsonConvert.DeserializeObject<IEnumerable<UserFollowers>>(json);
                    Logger.Debug("Retrieved " + userFollowers.Count().ToString() + " followers and followedbys from Server.");
                    // The cast relies on Json.NET materialising IEnumerable<T> as a List<T>; if
                    // that ever differs, the cast throws and is caught below, leaving null.
                    followers = (List<UserFollowers>)userFollowers;
                }
                catch (Exception ex)
                {
                    General.TrackException("Error retrieving and processing followers from other user", ex);
                }
            }

            Logger.Debug("RetrieveFollowersFromOtherUserAsync -> End.");
            return followers;
        }

        /// <summary>
        /// Downloads all media news
        /// </summary>
        /// <returns>True if any media news was added/updated.</returns>
        public async Task<bool> RetrieveAllMediaNewsAsync()
        {
            Logger.Debug("RetrieveAllMediaNewsAsync -> Start.");
            bool updated;

            // Only one MediaNews download runs at a time; a second caller waits for the first to
            // finish and then returns false, without downloading itself.
            if (Settings.OngoingDownloads.Contains("MediaNews"))
            {
                // Download is already ongoing, so skip this download and return False.
                updated = false;
                Logger.Debug("Downloading MediaNews is already ongoing. Wait.");

                // The loop polls every 500 ms and has no timeout, so if the flag is never removed
                // this waits forever.
                while (Settings.OngoingDownloads.Contains("MediaNews"))
                {
                    // Wait until the ongoing download has finished. Else we are trying to do 2 downloads simultaniously,
                    // which dies when the MediaNews are writtent into the local DB.
                    // There is a lock to prevent this, but is much simpler if we just wait till the other download is ready.
                    await Task.Delay(500);
                }
            }
            else
            {
                // check if there is an ongoing download for MediaNews at the moment
                Settings.OngoingDownloads.Add("MediaNews");

                // The flag is added before the first await and removed after processing; any
                // exception escaping between them (outside the try) would leave the flag set and
                // block later calls.
                string json = await RestService.GetJSON(_mediaNewsUrl);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        IEnumerable<MediaNews> mediaNews = JsonConvert.DeserializeObject<IEnumerable<MediaNews>>(json);
                        if (mediaNews != null)
                        {
                            Logger.Debug("Retrieved " + mediaNews.Count().ToString() + " MediaNews and user from Server.");

                            // all mediaNews needs to get replaced in the local DB
                            updated = await ReplaceTableRows("medianews", true, AllMediaNews: mediaNews);

                            // The timestamp is set only after the local table was replaced, so a
                            // failed write leaves the previous retrieval time.
                            if (updated)
                            {
                                Settings.LastRetrievalMediaNews = DateTime.UtcNow;
                            }
                        }
                        else
                        {
                            // no mediaNews returned, so nothing to do
                            Logger.Debug("No MediaNews returned from server. Nothing to do.");
                            updated = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Can't retrieve the media news
                        updated = false;

                        General.TrackException("Error retrieving and processing downloaded MediaNews", ex);
                    }
                }
                else
                {
                    Logger.Debug("Returned JSON of RetrieveAllMediaNewsAsync is empty. Nothing to do.");
                    updated = false;
                }

                // Removed on every path that reaches here, including empty JSON and caught
                // exceptions.
                Settings.OngoingDownloads.Remove("MediaNews");
            }

            // A waiting caller has updated == false, so only the caller that actually downloaded
            // refreshes the badge.
            if (updated)
            {
                // update bell icon bool value and color of the bell icons
                Logger.Debug(string.Format("Refreshing MediaNews Badge for new medianews since {0}.", Settings.LastOpenedMediaNewsAt));
                Settings.HasNewMediaNews = await App.dbConnectionManager.HasNewMediaNewsAsync(Settings.LastOpenedMediaNewsAt);
                Logger.Debug(string.Format("Has medianews since {0}: {1}", Settings.NewsLastOpenedNewsPage, Settings.LastOpenedMediaNewsAt));
            }

            Logger.Debug("RetrieveAllMediaNewsAsync -> End [" + updated.ToString() + "].");
            return updated;
        }

        /// <summary>
        /// Returns all mediaNews from local DB.
        /// </summary>
        /// <returns>List of all MediaNews</returns>
		public async Task<List<MediaNews>> GetAllMediaNewsAsync()
        {
            return await conn.Table<MediaNews>().ToListAsync();
        }

        public async Task<MediaNews> GetMediaNewsAsync(Guid id)
        {
            string idString = id.ToString();
            return await conn.Table<MediaNews>().Where(x => x.ID == idString).FirstOrDefaultAsync();
        }

        public async Task<bool> HasNewMediaNewsAsync(DateTime newsLaterThan)
        {
            // Strictly later than the given date, so an item starting exactly at the last-opened
            // time does not count as new.
            return await conn.Table<MediaNews>().Where(n => n.StartDate > newsLaterThan).CountAsync() > 0;
        }

        /// <summary>
        /// Downloads all news
        /// </summary>
        /// <returns>True if any news was added/updated.</returns>
        public async Task<bool> RetrieveAllNewsAsync()
        {
            Logger.Debug("RetrieveAllNewsAsync -> Start.");
            bool updated;

            // Same single-download guard as for MediaNews, keyed by "News"; waiting callers return
            // false.
            if (Settings.OngoingDownloads.Contains("News"))
            {
                // Download is already ongoing, so skip this download and return False.
                updated = false;
                Logger.Debug("Downloading News is already ongoing. Wait.");

                while (Settings.OngoingDownloads.Contains("News"))
                {
                    // Wait until the ongoing download has finished. Else we are trying to do 2 downloads simultaniously,
                    // which dies when the News are writtent into the local DB.
                    // There is a lock to prevent this, but is much simpler if we just wait till the other download is ready.
                    await Task.Delay(500);
                }
            }
            else
            {
                // check if there is an ongoing download for News at the moment
                Settings.OngoingDownloads.Add("News");

                string json = await RestService.GetJSON(_newsUrl);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        IEnumerable<News> news = JsonConvert.DeserializeObject<IEnumerable<News>>(json);
                        if (news != null)
                        {
                            // An empty list is not written, so an empty server answer keeps the
                            // existing local news rather than clearing the table.
                            if (news.Count() > 0)
                            {
                                Logger.Debug("Retrieved " + news.Count().ToString() + " news from server.");

                                // all news needs to get replaced in the local DB
                                updated = await ReplaceTableRows("news", true, AllNews: news);

                                if (updated)
                                {
                                    Settings.LastRetrievalNews = DateTime.UtcNow;
                                }
                            }
                            else
                            {
                                Logger.Debug("0 news returned from server. Nothing to do.");
                                updated = false;
                            }
                        }
                        else
                        {
                            // no news returned, so nothing to do
                            Logger.Debug("No news returned from server. Nothing to do.");
                            updated = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Can't retrieve the news
                        updated = false;

                        General.TrackException("Error retrieving and processing downloaded news", ex);
                    }
                }
                else
                {
                    updated = false;
                }

                Settings.OngoingDownloads.Remove("News");
            }

            if (updated)
            {
                // update bell icon value and color of the bell icons
                // we've ensured that this is the latest version, so look up the number of new news from local DB
                Logger.Debug(string.Format("Refreshing News Tab Icon Filename Badge Counter for new news since {0}.", Settings.NewsLastOpenedNewsPage));
                // Counts only news after the last opening of the news page and excludes
                // CommunityNews, matching what the news page shows.
                int numberOfNews = await App.dbConnectionManager.CountAllNewsAsync(Settings.NewsLastOpenedNewsPage);
                Logger.Debug(string.Format("{0} new News since {1}.", numberOfNews, Settings.NewsLastOpenedNewsPage));

                // load bell icon file name with counter
                if (Settings.AppStartCounter > 1)
                {
                    // Counts 1 to 9 pick resources named with the number, e.g. 3 gives
                    // "TabIconNews3" and "BellIcon3"; 10 or more all use the "10" icons. These
                    // resource keys must exist or the cast yields null.
                    switch (numberOfNews)
                    {
                        case 0:
                            Settings.NewsTabIconFilename = (string)Application.Current.Resources["TabIconNews"];
                            Settings.BellIconFilename = (string)Application.Current.Resources["BellIcon"];
                            break;
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                            Settings.NewsTabIconFilename = (string)Application.Current.Resources[string.Format("TabIconNews{0}", numberOfNews)];
                            Settings.BellIconFilename = (string)Application.Current.Resources[string.Format("BellIcon{0}", numberOfNews)];
                            break;
                        default:
                            // new Badge icon only shows values < 10.
                            Settings.NewsTabIconFilename = (string)Application.Current.Resources["TabIconNews10"];
                            Settings.BellIconFilename = (string)Application.Current.Resources["BellIcon10"];
                            break;
                    }
                }

                Logger.Debug("New NewsIcon Filename is '" + Settings.NewsTabIconFilename + "'.");
                Logger.Debug("Bell icon filename is '" + Settings.BellIconFilename + "'.");
            }

            Logger.Debug("RetrieveAllNewsAsync -> End [" + updated.ToString() + "].");
            return updated;
        }

        /// <summary>
        /// How many news are in the local DB right now.
        /// </summary>
        /// <returns>Number of news.</returns>
        public async Task<int> CountAllNewsAsync()
        {
            return await conn.Table<News>().CountAsync();
        }

        /// <summary>
        /// How many news are in the local DB from a certain date.
        /// </summary>
        /// <returns>Number of News.</returns>
        public async Task<int> CountAllNewsAsync(DateTime newsLaterThan, bool includeCommunityNews = false)
        {
            int count;
            if (includeCommunityNews)
            {
                count = await conn.Table<News>().Where(n => n.ActionDate > newsLaterThan).CountAsync();
            }
            else
            {
                // don't include any "User has posted question" news, as they will not be shown
                // on the news page anyway.
                count = await conn.Table<News>().Where(n => n.ActionDate > newsLaterThan).Where(n => !n.NewsType.Contains("CommunityNews")).CountAsync();
            }

            return count;
        }


        /// <summary>
        /// Returns all news from local DB.
        /// </summary>
        /// <returns>List of all News objects</returns>
        public async Task<List<News>> GetAllNewsAsync(bool includeCommunityNews = false)
        {
            // don't include any "User has posted question" news, as they will not be shown
            // on the news page anyway.
            if (includeCommunityNews)
            {
                return await conn.Table<News>().OrderByDescending(n => n.ActionDate).ToListAsync();
            }
            else 
            {
                return await conn.Table<News>().Where(x => !x.NewsType.Contains("CommunityNews")).OrderByDescending(n => n.ActionDate).ToListAsync();
            }
        }


        /// <summary>
        /// Gets a specific news
        /// </summary>
        /// <param name="id">id of news to get</param>
        /// <returns>News object</returns>
        public async Task<News> GetNewsAsync(String id)
        {
            // Loads the whole table and filters in memory, so cost grows with the number of stored
            // news.
            return (await conn.Table<News>().ToListAsync()).Where(x => x.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Returns all Community News from local DB, newest first.
        /// </summary>
        /// <returns>List of all News objects</returns>
        public async Task<List<News>> GetAllCommunityNewsAsync()
        {
            return await conn.Table<News>().Where(x => x.NewsType.Contains("CommunityNews")).OrderByDescending(n => n.ActionDate).ToListAsync();
        }

        /// <summary>
        /// Adds a readed news item or replaces an existing one.
        /// </summary>
        /// <param name="readedNews">ReadedNews item to store.</param>
        /// <returns>-</returns>
        public async void AddReadedNewsAsync(ReadedNews readedNews)
        {
            // async void: callers cannot await this or observe its exceptions.
            await conn.InsertOrReplaceAsync(readedNews);
        }

        /// <summary>
        /// Adds news to readed news.
        /// </summary>
        /// <param name="news">List of News Objects.</param>
        /// <returns>-</returns>
        public async Task AddNewsToReadedNewsAsync(List<News> news)
        {
            List<ReadedNews> readedNews = await GetAllReadedNewsAsync();

            foreach (News newsItem in news)
            {
                // ReadDate is local time (DateTime.Now), unlike the UTC timestamps used for
                // retrieval times.
                ReadedNews newreadednews = new ReadedNews() { Id = newsItem.Id, ReadDate = DateTime.Now };

                // Contains uses ReadedNews equality; unless that type compares by Id, a fresh
                // object with a new ReadDate is never found and duplicates by Id are added.
                if (!readedNews.Contains(newreadednews))
                {
                    readedNews.Add(newreadednews);
                }
            }

            // delete all old readednews
            await ExecuteDBOperation("ReadedNews", "DELETE FROM readednews");

            // insert new readednews
            await conn.InsertAllAsync(readedNews, true);
        }

        /// <summary>
        /// Returns all readed news from local DB.
        /// </summary>
        /// <returns>List of all ReadedNews objects.</returns>
        public async Task<List<ReadedNews>> GetAllReadedNewsAsync()
        {
            return await conn.Table<ReadedNews>().ToListAsync();
        }

        /// <summary>
        /// Removes one ReadedNews Item from Database Table readednews.
        /// </summary>
        /// <param name="readedNews">Items to remove.</param>
        /// <returns>-</returns>
        public async Task RemoveReadedNewsAsync(ReadedNews readedNews)
        {
            await conn.Table<ReadedNews>().DeleteAsync(n => n.Id == readedNews.Id);
        }
    }
}
