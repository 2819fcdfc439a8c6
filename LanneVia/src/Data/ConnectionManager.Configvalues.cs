using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using LanneVia.Helpers;

using Newtonsoft.Json;

using SQLite;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        #region Download ConfigValues

        /// <summary>
        /// Download all ConfigValues 
        /// </summary>
        /// <returns>True if the config values were updated.</returns>
        public async Task<bool> RetrieveAllConfigValuesAsync()
        {
            Logger.Debug("RetrieveAllConfigValuesAsync -> Start");
            bool updated;

            // Concurrent callers wait for the running download to end and then return false
            // without refreshing settings.
            if (Settings.OngoingDownloads.Contains("Config"))
            {
                // Download is already ongoing, so skip this download and return False.
                updated = false;
                Logger.Debug("Download of Config values is already ongoing. Wait.");
                while (Settings.OngoingDownloads.Contains("Config"))
                {
                    // Wait until the ongoing download has finished. Else we are trying to do 2 downloads simultaniously,
                    // which dies when the Config values are written into the local DB.
                    // There is a lock to prevent this, but is much simpler if we just wait till the other download is ready.
                    await Task.Delay(500);
                }
            }
            else
            {
                // check if there is an ongoing download for configvalues at the moment
                Settings.OngoingDownloads.Add("Config");

                Dictionary<string, string> arguments = new Dictionary<string, string>
            {
                {"LanneViaDeviceID", Settings.LanneViaDeviceID.ToString() }
            };

                string json = await RestService.GetJSON(_configValuesUrl, arguments);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        // deserialize results
                        var configvalues = JsonConvert.DeserializeObject<IEnumerable<ConfigValues>>(json);

                        // all configvalues needs to get replaced
                        updated = await ReplaceTableRows("configvalues", true, AllConfigValues: configvalues);

                        // Cached advert settings are refreshed right after the table write and
                        // again below when updated is true.
                        ConfigValues.RefreshCachedAdvertSettings();

                        // Mark Last Retrieval as now, can't be a moment ago.
                        if (updated)
                        {
                            Settings.LastRetrievalConfigValues = DateTime.UtcNow;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Can't retrieve the config values
                        updated = false;

                        General.TrackException("Error retrieving and processing config values", ex);
                    }
                }
                else
                {
                    updated = false;
                }

                Settings.OngoingDownloads.Remove("Config");
                // Re-read on every downloading call, including failed ones, from whatever config
                // values are stored locally.
                Settings.DebugLogEnabled = ConfigValues.IsDebugLoggingEnabled();

                if (updated)
                {
                    // refresh cached Advert settings and settings for the phone number screen
                    await ConfigValues.RefreshCachedAdvertSettingsAsync();
                    await ConfigValues.RefreshCachedProfileSettingsAsync();

                    General.SendLog();
                }
            }

            Logger.Debug("RetrieveAllConfigValuesAsync -> End [" + updated.ToString() + "].");
            return updated;
        }

        /// <summary>
        /// How many config values are in the local DB right now.
        /// </summary>
        /// <returns>Number of config values.</returns>
        public async Task<int> CountAllConfigValuesAsync()
        {
            return await conn.Table<ConfigValues>().CountAsync();
        }

        #endregion

        #region Getting config values of individual entries
        public String GetConfigValue(String keyName)
        {
            // An absent key yields an empty string rather than null.
            var result = string.Empty;

            lock (CollisionLock)
            {
                ConfigValues aConfigValueObject = _connSync.Table<ConfigValues>().Where(c => c.ConfigKey == keyName).FirstOrDefault();
                if (aConfigValueObject != null)
                {
                    result = aConfigValueObject.ConfigValue;
                }
            }

            return result;
        }

        public async Task<String> GetConfigValueAsync(String keyName)
        {
            String result = String.Empty;
                ConfigValues aConfigValueObject = await conn.Table<ConfigValues>().Where(c => c.ConfigKey == keyName).FirstOrDefaultAsync();

                if (aConfigValueObject != null)
                {
                    Logger.Debug(aConfigValueObject.ConfigKey + ": " + aConfigValueObject.ConfigValue);
                    result = aConfigValueObject.ConfigValue;
                }

            return result;
        }
        #endregion
    }
}
