/*
 * Tracks, per question, when its comments were last downloaded from the server and when the user
 * last read it, using one LastDownload row keyed by the question ID. SetQuestionDate creates or
 * updates that row, and the getters return Settings.MinDate whenever no row can be read, so
 * callers treat such a question as never downloaded or never read. The synchronous getters use
 * _connSync under CollisionLock, while the async path uses conn. The two delete methods prune
 * LastDownload rows and stored comments older than a given day with raw SQL through
 * ExecuteDBOperation.
 */
using System;
using System.Threading.Tasks;

using LanneVia.Helpers;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Passing null for either timestamp leaves that field unchanged, while a new row starts
        /// both fields at Settings.MinDate. The result is true in every case, including when the
        /// write throws, because failures are only reported through General.TrackException.
        /// </summary>
        public async Task<bool> SetQuestionDate(Guid questionID, DateTime? lastDownloadCommentsFromServer, DateTime? lastRead = null)
        {
            try
            {
                bool insert;

                // A null here, whether the row is missing or the lookup failed, leads to an insert
                // instead of an update.
                LastDownload aLastDownload = await GetLastDownloadRecordAsync(questionID);

                if (aLastDownload == null)
                {
                    // record does not exist yet, so we need to create a new one.
                    aLastDownload = new LastDownload();

                    aLastDownload.QuestionID = questionID;

                    // set timestamps to least possible date, so they will be set properly afterwards
                    aLastDownload.LastCommentsDownloadFromServer = Settings.MinDate;
                    aLastDownload.LastRead = Settings.MinDate;

                    // remember that new record needs to be inserted
                    insert = true;
                }
                else
                {
                    // existing record needs to be updated
                    insert = false;
                }

                // Only supplied values overwrite, so a call with just lastRead keeps the stored
                // download time.
                if (lastDownloadCommentsFromServer.HasValue)
                {
                    aLastDownload.LastCommentsDownloadFromServer = lastDownloadCommentsFromServer.Value;
                }

                if (lastRead.HasValue)
                {
                    aLastDownload.LastRead = lastRead.Value;
                }

                // add record into DB or update the existing one
                if (insert)
                {
                    await conn.InsertAsync(aLastDownload);
                }
                else
                {
                    await conn.UpdateAsync(aLastDownload);
                }
            }

            catch (Exception ex)
            {
                General.TrackException("Can't write LastDownload into local DB", ex);
            }
            return true;
        }

        public async Task DeleteLastDownloadsBefore(DateTime dateTime)
        {
            string tableName = "LastDownload";
            // Only the date part of dateTime is formatted, so the cutoff is the start of that day
            // and the time of day is ignored.
            string theStatement = $"DELETE FROM LastDownload WHERE [LastCommentsDownloadFromServer] < date('{dateTime.Date.ToString("yyyy-MM-dd")}')";
            bool result = await ExecuteDBOperation(tableName, theStatement);
            Logger.Debug("Deleted LastDownloads before " + dateTime.Date.ToString("yyyy-MM-dd") + ": " + result.ToString());
        }

        public async Task DeleteCommentsBefore(DateTime dateTime)
        {
            string tableName = "QuestionComments";
            // Uses the same start-of-day cutoff as DeleteLastDownloadsBefore, applied to each
            // comment's CreationDate.
            string theStatement = "DELETE FROM questioncomments WHERE [CreationDate] < date('" + dateTime.Date.ToString("yyyy-MM-dd") + "')";
            bool result = await ExecuteDBOperation(tableName, theStatement);
            Logger.Debug("Deleted comments before " + dateTime.Date.ToString("yyyy-MM-dd") + ": " + result.ToString());
        }

        /// <summary>
        /// Returns Settings.MinDate when no row is found, so a comment download for this question
        /// starts from the earliest possible time.
        /// </summary>
        public DateTime GetLastDownloadCommentsFromServer(Guid questionID)
        {
            LastDownload TheLastDownload = GetLastDownloadRecord(questionID);

            if (TheLastDownload == null)
            {
                return Settings.MinDate;
            }
            else
            {
                DateTime theDate = TheLastDownload.LastCommentsDownloadFromServer;

                return theDate;
            }
        }

        /// <summary>
        /// Returns Settings.MinDate for a question with no row, so any comment compares as newer
        /// than the last read.
        /// </summary>
        public DateTime GetLastReadByUser(Guid questionID)
        {
            LastDownload TheLastDownload = GetLastDownloadRecord(questionID);

            if (TheLastDownload == null)
            {
                return Settings.MinDate;
            }
            else
            {
                DateTime theDate = TheLastDownload.LastRead;

                return theDate;
            }
        }

        private LastDownload GetLastDownloadRecord(Guid questionID)
        {
            LastDownload retVal;

            try
            {
                // Serializes this synchronous lookup on the shared _connSync with other users of
                // CollisionLock.
                lock (CollisionLock)
                {
                    retVal = _connSync.Find<LastDownload>(questionID);
                }
            }
            catch (InvalidOperationException IOEx)
            {
                // record not found -> no comments have been downloaded for this question yet.
                retVal = null;
                // Every exception is turned into a null result, so callers see a failed lookup the
                // same way as a question with no row.
                Logger.Debug(string.Format("Comments for question {0} have probably never been download yet: {1}", questionID, IOEx.Message));
                Logger.Debug(IOEx.Message);
                Logger.Debug(IOEx.StackTrace);
            }
            catch (Exception ex)
            {
                // we should return MinDate here, so that the comments for the question are downloaded
                // successfully.
                retVal = null;
                Logger.Debug(string.Format("Error getting LastDownload record for question {0}: {1}", questionID, ex.Message));
                Logger.Debug(ex.Message);
                Logger.Debug(ex.StackTrace);
            }

            return retVal;
        }

        /// <summary>
        /// Async counterpart used by SetQuestionDate; it runs on conn without CollisionLock and
        /// maps every exception to null in the same way.
        /// </summary>
        private async Task<LastDownload> GetLastDownloadRecordAsync(Guid questionID)
        {
            LastDownload retVal;
            try
            {
                retVal = await conn.FindAsync<LastDownload>(questionID);
            }
            catch (InvalidOperationException IOEx)
            {
                // record not found -> no comments have been downloaded for this question yet.
                retVal = null;
                Logger.Debug(string.Format("Comments for question {0} have probably never been download yet: {1}", questionID, IOEx.Message));
                Logger.Debug(IOEx.Message);
                Logger.Debug(IOEx.StackTrace);
            }
            catch (Exception ex)
            {
                retVal = null;
                Logger.Debug(string.Format("Error getting LastDownload record for question {0}: {1}", questionID, ex.Message));
                Logger.Debug(ex.Message);
                Logger.Debug(ex.StackTrace);
            }

            return retVal;
        }
    }
}
