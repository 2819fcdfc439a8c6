using System;
using System.Linq;
using System.Threading.Tasks;

using LanneVia.Helpers;

using Newtonsoft.Json;

using Plugin.StoreReview.Abstractions;

using SQLite;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Stores the information that the currently authenticated user
        /// wants to block the given user in the database. The block will be effective immediately.
        /// </summary>
        /// <param name="userToBlock">GUID of user the authenticated user wants to block.</param>
        /// <returns>True if the block has been written to the database correctly.</returns>
        public async Task<bool> BlockUserAsync(Guid userToBlock)
        {
            Logger.Debug("BlockUserAsync -> Start.");
            bool returnValue = await UpdateUserBlockStatusAsync(userToBlock, true);
            Logger.Debug("BlockUserAsync -> End.");
            return returnValue;
        }

        /// <summary>
        /// Stores the information that the currently authenticated user
        /// wants to unblock the given user in the database. The unblock will be effective immediately.
        /// </summary>
        /// <param name="userToUnblock">GUID of user the authenticated user wants to unblock.</param>
        /// <returns>True if the unblock has been written to the database correctly.</returns>
        public async Task<bool> UnblockUserAsync(Guid userToUnblock)
        {
            Logger.Debug("UnBlockUserAsync -> Start.");
            bool returnValue = await UpdateUserBlockStatusAsync(userToUnblock, false);
            Logger.Debug("UnblockUserAsync -> End.");
            return returnValue;
        }

        #region private methods

        /// <summary>
        /// Stores the information that the currently authenticated user
        /// wants to change the block status for the given user in the database. The block or unblock will
        /// be effective immediately.
        /// </summary>
        /// <param name="userIDToUpdate">User that the block or unblock status shall be changed for.</param>
        /// <param name="blockUser">True if user shall be blocked, false if it shall be unblocked.</param>
        private async Task<bool> UpdateUserBlockStatusAsync(Guid userIDToUpdate, bool blockUser)
        {
            bool returnValue;
            System.Collections.Generic.IEnumerable<User> userItems = null;

            //build a block user structure
            RestClasses.BlockUser aBlock = new RestClasses.BlockUser();
            aBlock.BlockedUser = userIDToUpdate;
            aBlock.SetBlock = blockUser;

            var response = await RestService.PostJSON(_blockUserUrl, aBlock);
            if (response.IsSuccessStatusCode)
            {
                // user was blocked or unblocked successfully.
                Logger.Debug("Set Blockstatus for user '" + userIDToUpdate.ToString() + "' to '" + blockUser.ToString() + "' successfully.");

                // deserialize API result
                userItems = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<User>>(await response.Content.ReadAsStringAsync());
                Logger.Debug("Retrieved " + userItems.Count().ToString() + " friends and user from Server.");

                // A throw during deserialisation or sync propagates to the caller instead of
                // returning false.
                await syncUserTable(userItems);

                // return value
                returnValue = true;
            }
            else
            {
                // error trying to update block status of user on the server
                Logger.Debug("Error trying to update block status of user '" + userIDToUpdate.ToString() + "' to '" + blockUser.ToString() + "': " + response.ReasonPhrase + ".");
                // The local user table is left unchanged when the server rejects the change.
                returnValue = false;
            }

            return returnValue;
        }

        #endregion
    }
}
