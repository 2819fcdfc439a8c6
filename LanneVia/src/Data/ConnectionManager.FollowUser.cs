using System;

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
        /// wants to follow the given user in the database. The follow and necessary notification settings
        /// will be effective immediately.
        /// </summary>
        /// <param name="userToFollow">GUID of user the authenticated user wants to follow.</param>
        /// <returns>True if the save has been written to the database correctly.</returns>
        public async Task<bool> FollowUserAsync(Guid userToFollow)
        {
            Logger.Debug("FollowUserAsync -> Start.");

            //build FollowUser structure
            RestClasses.FollowUserClass[] aFollowUserParameter = new RestClasses.FollowUserClass[1];
            aFollowUserParameter[0] = new RestClasses.FollowUserClass();
            aFollowUserParameter[0].FollowUser = userToFollow;
            aFollowUserParameter[0].SetFollowing = true;

            bool returnValue = await UpdateUserFollowStatusAsync(aFollowUserParameter);

            Logger.Debug("FollowUserAsync -> End.");
            return returnValue;
        }

        /// <summary>
        /// Stores the information that the currently authenticated user
        /// wants to unfollow users in the database. The unfollow and removal of notifications
        /// will be effective immediately.
        /// </summary>
        /// <returns>True if the saving has been written to the database correctly.</returns>
        public async Task<bool> UnfollowUserAsync(Guid userToUnfollow)
        {
            Logger.Debug("UnFollowUserAsync -> Start.");

            //build UnFollowUser structure
            RestClasses.FollowUserClass[] aFollowUserParameter = new RestClasses.FollowUserClass[1];
            aFollowUserParameter[0] = new RestClasses.FollowUserClass();
            aFollowUserParameter[0].FollowUser =userToUnfollow;
            aFollowUserParameter[0].SetFollowing = false;

            bool returnValue = await UpdateUserFollowStatusAsync(aFollowUserParameter);

            Logger.Debug("UnfolloUserAsync -> End.");
            return returnValue;
        }
    }
}
