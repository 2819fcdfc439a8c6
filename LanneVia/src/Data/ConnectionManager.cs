using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using LanneVia.Helpers;
using SQLite;
using Newtonsoft.Json;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using NLog;
using Microsoft.AppCenter.Crashes;
using Plugin.Contacts.Abstractions;
using Plugin.Contacts;
using Xamarin.Essentials;

namespace LanneVia.Data
{
	public partial class ConnectionManager
	{
		/// <summary>
		/// Static, so every instance shares one path and each new instance overwrites it; PathToDb
		/// reports the last path passed to a constructor.
		/// </summary>
		static private string _dbPath;
		/// <summary>
		/// Async connection used for schema creation and for the async queries below.
		/// </summary>
		readonly SQLiteAsyncConnection conn;
		/// <summary>
		/// Second, synchronous connection to the same database file; GetUser reads through it only
		/// while holding CollisionLock.
		/// </summary>
		readonly SQLiteConnection _connSync;
		private string currentTableUpdate;
		
		#region ServerURLS
		/// <summary>
		/// Backend endpoints, one per resource; each method below posts to or gets from the one
		/// matching its request.
		/// </summary>
		string _registerUrl = @"https://quizbackend.example/api/register";
		string _loginUrl = @"https://quizbackend.example/api/login";
		string _questionsUrl = @"https://quizbackend.example/api/questions";
		string _questionAnswerUrl = @"https://quizbackend.example/api/questionanswer";
		string _questionOptionsUrl = @"https://quizbackend.example/api/questionoptions";
		string _questionCommentsUrl = @"https://quizbackend.example/api/questioncomments";
		string _questionConditionsUrl = @"https://quizbackend.example/api/questionconditions";
		string _friendsUrl = @"https://quizbackend.example/api/friends";
		string _newsUrl = @"https://quizbackend.example/api/news";
		string _quotesUrl = @"https://quizbackend.example/api/quotes";
		string _configValuesUrl = @"https://quizbackend.example/api/configvalues";
		string _reportContentUrl = @"https://quizbackend.example/api/reportcontent";
		string _blockUserUrl = @"https://quizbackend.example/api/blockuser";
		string _followerUrl = @"https://quizbackend.example/api/followers";
		string _rankingUrl = @"https://quizbackend.example/api/userranking";
		string _advertsUrl = @"https://quizbackend.example/api/adverts";
		string _pushNotificationConfigUrl = @"https://quizbackend.example/api/pushnotificationconfig";
		string _questionDraftImagesUrl = @"https://quizbackend.example/api/questiondraftimages";
		string _questionDraftsUrl = @"https://quizbackend.example/api/questiondrafts";
		string _pseudonymNamesUrl = @"https://quizbackend.example/api/pseudonymnames";
		string _pseudonymNameCheckUrl = @"https://quizbackend.example/api/pseudonymnamecheck";
		string _userSearchUrl = @"https://quizbackend.example/api/usersearch";
		string _userOptionsUrl = @"https://quizbackend.example/api/useroption";
		string _userPhotoUrl = @"https://quizbackend.example/api/userphoto";
		string _crashReportsUrl = @"https://quizbackend.example/api/crashreports";
		string _quizRoundsUrl = @"https://quizbackend.example/api/quizrounds";
		string _quizPubsUrl = @"https://quizbackend.example/api/quizpubs";
		string _quizRankingUrl = @"https://quizbackend.example/api/quizranking";
		string _quizQuestionsUrl = @"https://quizbackend.example/api/quizquestions";
		string _userDetailsUrl = @"https://quizbackend.example/api/userdetails";
		string _userDetailsSettingsUrl = @"https://quizbackend.example/api/userdetailssettings";
		string _interestsUrl = @"https://quizbackend.example/api/interests";
		string _geodataUrl = @"https://quizbackend.example/api/geodata";
		string _statisticsUrl = @"https://quizbackend.example/api/statistics";
		string _statisticsAccordanceUrl = @"https://quizbackend.example/api/statisticsaccordance";
		string _searchQuestionsUrl = @"https://quizbackend.example/api/questionsearch";
		string _errorReportUrl = @"https://quizbackend.example/api/errorreport";
		string _quizroundsponsors = @"https://quizbackend.example/api/quizroundsponsors";
		string _postAnhRegistrationUrl = @"https://quizbackend.example/api/azurepushhandle";
		string _mediaNewsUrl = @"https://quizbackend.example/api/medianews";
		string _serverStatusUrl = @"https://quizbackend.example/api/serverstatus";
		string _groupsUrl = @"https://quizbackend.example/api/chats";
		string _userEmailRegisterUrl = @"https://quizbackend.example/api/useremailregister";
		string _userEmailConfirmUrl = @"https://quizbackend.example/api/useremailconfirm";
		string _userEmailLoginUrl = @"https://quizbackend.example/api/useremaillogin";
		string _userEmailLoginConfirmUrl = @"https://quizbackend.example/api/useremailloginconfirm";

		#endregion ServerURLS	

		private const string  RestUrl = "https://quizbackend.example/api/";

		private NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Static, so reads through any instance's synchronous connection are serialized against
		/// each other.
		/// </summary>
		private static readonly object CollisionLock = new object();

		/// <summary>
		/// Construction blocks until all tables exist, so any method can query right after the
		/// constructor returns; sqlite-net creates missing tables and keeps existing ones and their
		/// rows.
		/// </summary>
		public ConnectionManager(string path)
		{
			_dbPath = path;

			conn = new SQLiteAsyncConnection(_dbPath);
			
			// Tables are created in batches of four types per call; Wait() blocks the calling
			// thread until each batch finishes.
			conn.CreateTablesAsync<User, Questions, QuestionOptions, QuizRoundSponsors>().Wait();
			conn.CreateTablesAsync<QuestionComments, News, LastDownload, Quotes>().Wait();
			conn.CreateTablesAsync<ConfigValues, Contacts, QuestionConditions, MediaNews>().Wait();
			conn.CreateTablesAsync<UserRanking, QuestionDraftImages, UserOptions, ReadedNews>().Wait();
			conn.CreateTablesAsync<QuizRounds, QuizPubs, QuizRanking, QuestionAnswers>().Wait();
			conn.CreateTablesAsync<QuizQuestions, Interests, QuestionCommentsLastOpened, QuestionsSearch>().Wait();
			
			// Opened only after the schema exists, so synchronous reads never see a missing table.
			_connSync = new SQLiteConnection(_dbPath);
		}

		public string PathToDb()
		{
			return _dbPath;
		}

		/// <summary>
		/// Clears the local copy of the signed-in user's data table by table and resets the
		/// matching Settings retrieval timestamps to MinDate, so the next download of each resource
		/// fetches everything again. The steps run one after another and the method returns true
		/// once the last one completes.
		/// </summary>
		public async Task<bool> Logoff()
		{
			Logger.Debug(@"ConnectionManager -> Logoff user.");

			await ExecuteDBOperation("User", "DELETE FROM user");
			// User rows arrive from the friends endpoint (see RetrieveUserAsync), so clearing the
			// user table also resets the friends timestamp.
			Settings.LastRetrievalFriends = Settings.MinDate;

			await ExecuteDBOperation("Questions", "DELETE FROM questions");

			await ExecuteDBOperation("QuestionConditions", "DELETE FROM questionconditions");
			// Questions and their conditions share the questions timestamp, so both tables are
			// cleared before it is reset.
			Settings.LastRetrievalQuestions = Settings.MinDate;

			await ExecuteDBOperation("QuestionOptions", "DELETE FROM questionoptions");
			Settings.LastRetrievalQuestionOptions = Settings.MinDate;

			await ExecuteDBOperation("QuestionAnswers", "DELETE FROM questionanswers");
			Settings.LastRetrievalQuestionAnswers = Settings.MinDate;

			await ExecuteDBOperation("QuestionComments", "DELETE FROM questioncomments");
			// Comments and their last-opened markers have no timestamp of their own to reset.
			await ExecuteDBOperation("QuestionCommentsLastOpened", "DELETE FROM questionscommentslastopened");
			
			await ExecuteDBOperation("News", "DELETE FROM news");
			Settings.LastRetrievalNews = Settings.MinDate;
			await ExecuteDBOperation("ReadedNews", "DELETE FROM readednews");			

			await ExecuteDBOperation("LastDownload", "DELETE FROM lastdownload");
			

			Settings.LastRetrievalContacts = Settings.MinDate;
			await ExecuteDBOperation("Contacts", "DELETE FROM contacts");

			Settings.LastRetrievalUserRanking = Settings.MinDate;
			await ExecuteDBOperation("UserRanking", "DELETE FROM userranking");


			Settings.LastRetrievalConfigValues = Settings.MinDate;
			// The first argument is a label and need not equal the table name, as with the label
			// here for the configvalues table.
			await ExecuteDBOperation("Configuration", "DELETE FROM configvalues");

			Settings.LastRetrievalQuestionDraftImages = Settings.MinDate;
			await ExecuteDBOperation("QuestionDraftImages", "DELETE FROM questiondraftimages");


			Settings.LastRetrievalQuizPubs = Settings.MinDate;
			await ExecuteDBOperation("QuizPubs", "DELETE FROM quizpubs");

			Settings.LastRetrievalQuizRounds = Settings.MinDate;
			await ExecuteDBOperation("QuizRounds", "DELETE FROM quizrounds");

			Settings.LastRetrievalQuizRankings = Settings.MinDate;
			await ExecuteDBOperation("QuizRanking", "DELETE FROM quizranking");

			Settings.LastRetrievalQuizRoundSponsors = Settings.MinDate;
			await ExecuteDBOperation("QuizRoundSponsors", "DELETE FROM quizroundsponsors");

			Settings.LastRetrievalMediaNews = Settings.MinDate;
			await ExecuteDBOperation("MediaNews", "DELETE FROM medianews");

			Logger.Debug(@"ConnectionManager -> Finished Logoff.");
			return true;
		}

		#region Set user
		/// <summary>
		/// Returns the cached Settings.CurrentUser, or on a miss looks up Settings.UserGUID
		/// synchronously in the local database and caches the result. A null result leaves the
		/// cache empty, so the next call looks again. Unlike the async variant this never contacts
		/// the server.
		/// </summary>
		public User GetCurrentUser()
		{
			User ret = Settings.CurrentUser;
			if (ret == null)
			{
				ret = GetUser(Settings.UserGUID, false);
				Settings.CurrentUser = ret;
			}
			return ret;
		}


		/// <summary>
		/// Same caching as GetCurrentUser, but the lookup goes through GetUserAsync and can
		/// therefore end with a server request.
		/// </summary>
		public async Task<User> GetCurrentUserAsync()
		{
			User ret = Settings.CurrentUser;
			if (ret == null)
			{
				User t = await GetUserAsync(Settings.UserGUID, false);
				Settings.CurrentUser = t;
				ret = t;
			}
			return ret;
		}

		public User GetUser(Guid userID, bool SearchOnlyUserTable)
		{
			User u;

			if (userID != Guid.Empty)
			{
				try
				{
					// The shared sync connection is only read inside the static lock, serializing
					// GetUser calls across threads and instances.
					lock (CollisionLock)
					{
						u = _connSync.Table<User>().FirstOrDefault(us => us.UserID == userID);
					}
				}
				catch (Exception ex)
				{
					u = null;
					LanneVia.Helpers.General.TrackException("Error GetUser from local DB", ex);
				}

				if (u == null && !SearchOnlyUserTable)
				{
					Logger.Debug("User '" + userID.ToString() + "' was not found in user table.");
					QuestionComments qc;

					try
					{
						lock (CollisionLock)
						{
							qc = _connSync.Table<QuestionComments>().FirstOrDefault(c => c.UserID == userID);
						}
					}
					catch (Exception ex)
					{
						qc = null;
						LanneVia.Helpers.General.TrackException("Error GetQuestionComment for GetUser in local DB.", ex);
					}

					if (qc != null)
					{
						u = new User() { Name = qc.UserName, Picture = qc.UserImageUrl, UserID = userID, isFriend = false, isBlocked = false };
						Logger.Debug("User '" + userID.ToString() + "' (" + u.DisplayName + ") was found in comment table.");
					}
					else
					{
						Logger.Debug("User '" + userID.ToString() + "' was also not found in comment table. No user data returned.");
					}
				}
			}
			else
			{
				u = null;
				Logger.Debug(string.Format("User ID is not set yet ({0}). No need to search in database for this user.", userID));
			}

			return u;
		}

		/// <summary>
		/// Default lookup: user table, then comment table, then server.
		/// </summary>
		public async Task<User> GetUserAsync(Guid userID)
		{
			return await GetUserAsync(userID, false);
		}

		/// <summary>
		/// Async counterpart of GetUser without the error catching; exceptions from the database
		/// reach the caller. The server fallback runs whenever both local steps found nothing, and
		/// that includes the case where SearchOnlyUserTable is true, in which case only the comment
		/// step is skipped. A user fetched from the server is returned but not stored here.
		/// </summary>
		public async Task<User> GetUserAsync(Guid userID, bool SearchOnlyUserTable)
		{
			if (userID == Guid.Empty)
			{
				return null;
			}

			User u = await conn.Table<User>().Where(us => us.UserID == userID).FirstOrDefaultAsync();

			if (u == null)
			{
				if (!SearchOnlyUserTable)
				{
					QuestionComments qc = await conn.Table<QuestionComments>().Where(c => c.UserID == userID).FirstOrDefaultAsync();
					if (qc != null)
					{
						u = new User() { Name = qc.UserName, Picture = qc.UserImageUrl, UserID = userID, isFriend = false, isBlocked = false };
					}
				}
			}

			if (u == null)
			{
				Logger.Debug("UserID '" + userID.ToString() + "' not found in local storage. Retrieving from server...");
				u = await RetrieveUserAsync(userID);
			}

			return u;
		}

		/// <summary>
		/// Asks the friends endpoint for one user by TargetUserID and expects a JSON list back. A
		/// user is returned only when the list has exactly one entry: an empty response, an
		/// unparsable body, a JSON null, or a list of 0 or 2 entries all yield null.
		/// </summary>
		public async Task<User> RetrieveUserAsync(Guid targetUserID)
		{
			User user = null;

			Dictionary<string, string> pd = new Dictionary<string, string>();
			pd.Add("TargetUserID", targetUserID.ToString());

			var content = await RestService.GetJSON(_friendsUrl, pd);
			if (string.IsNullOrEmpty(content))
			{
				Logger.Debug(string.Format("Null returned when trying to retrieve user data for user '{0}' from server.", targetUserID));
				return user;
			}
			
			try
			{
				List<User> us;

				us = JsonConvert.DeserializeObject<List<User>>(content);
				if (us == null)
				{
					Logger.Debug("No data returned from server for user '" + targetUserID.ToString() + "'.");
				}
				else
				{
					Logger.Debug(string.Format("{0} users returned from server for user id '{1}'.", us.Count.ToString(), targetUserID));
					// For example, a body with two user objects logs "2 users returned" and still
					// returns null.
					if (us.Count == 1)
					{
						user = us[0];
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Debug(@"Exception while GetUserAsync");
				Logger.Debug(ex.Message);
				Logger.Debug(ex.StackTrace);
			}
			return user;
		}
		#endregion Set user

		#region LoadBasicData

		public async Task<int> CountAllUsersAsync()
		{
			return await conn.Table<User>().CountAsync();
		}
		#endregion LoadBasicData

		#region Register and Login
		/// <summary>
		/// Posts an empty registration object and returns the new user ID, or Guid.Empty when
		/// offline or the server answers with a failure status. The returned ID is not saved to
		/// Settings here, only the password hash is; exceptions from the request or parsing are not
		/// caught.
		/// </summary>
		public async Task<Guid> RegisterUserAnonymous()
		{
			Logger.Debug(@"RegisterUserAnonymous -> Start");

			RestClasses.RegisterNewUser user = new RestClasses.RegisterNewUser();

			Guid newUserID;

			bool online = await ConnectivityCheck.CheckIfOnline();
			Logger.Debug(string.Format("RegisterUserAnonymous online: {0}", online));
			if (online)
			{
				Logger.Debug(@"RegisterUserAnonymous postJSON");
				HttpResponseMessage result = await RestService.PostJSON(_registerUrl, user);
				if (result.IsSuccessStatusCode)
				{
					string userResult = await result.Content.ReadAsStringAsync();

					// The body is a JSON string of the form "<id>#<hash>": deserializing removes
					// the JSON quoting, and splitting on '#' gives the ID at index 0 and the hash
					// at index 1.
					var resultSplit = JsonConvert.DeserializeObject<string>(userResult).Split(@"#".ToCharArray());
					newUserID = new Guid(resultSplit[0]);
					Settings.PasswordHash = resultSplit[1];

					General.TrackEvent("User registered anonymous successfully. New User ID: '" + newUserID.ToString() + "'.");
				}
				else
				{
					newUserID = Guid.Empty;
				}

				Logger.Debug(string.Format("RegisterUserAnonymous postJSON IsSuccessStatusCode: {0}", result.IsSuccessStatusCode));
				Logger.Debug(string.Format("RegisterUserAnonymous userId: " + newUserID.ToString()));
			}
			else
			{
				newUserID = Guid.Empty;
			}

			Logger.Debug(@"RegisterUserAnonymous -> End");

			return newUserID;
		}

		/// <summary>
		/// Requests email registration with an optional newsletter flag. Returns "" on success, the
		/// server's JSON-decoded error text on a failure status, or a fixed German retry message if
		/// anything throws, so callers test for an empty string.
		/// </summary>
		public async Task<string> RegisterEmail(string email, bool subscribeNewsletter)
		{
			Logger.Debug(@"RegisterEmail -> Start");
			string returnValue = "";

			try
			{
				Dictionary<string, string> regd = new Dictionary<string, string>();
				regd.Add("Email", email);
				regd.Add("SubscribeNewsletter", subscribeNewsletter.ToString());
				Logger.Debug("RegisterEmail postJSON. Email: '" + email + "'.");

				HttpResponseMessage result = await RestService.PostJSON(_userEmailRegisterUrl, regd);
				if (result.IsSuccessStatusCode)
				{
					General.TrackEvent("Email registered successfully");
				}
				else
				{
					returnValue = await result.Content.ReadAsStringAsync();
					returnValue = JsonConvert.DeserializeObject<string>(returnValue);
					General.TrackEvent("Error register '" + email + "'. Server returned status code '" + result.StatusCode.ToString() + "': '" + returnValue + "'.");
				}

				Logger.Debug(string.Format("RegisterEmail postJSON IsSuccessStatusCode: {0}", result.IsSuccessStatusCode));
			}
			catch (Exception ex)
			{
				General.TrackException("Catched exception in RegisterEmail", ex);
				returnValue = "Es hat nicht geklappt. Versuche es noch einmal.";
			}

			Logger.Debug(@"RegisterEmail -> End");
			return returnValue;
		}

		/// <summary>
		/// Sends the code from the registration email; it changes no local state and reports
		/// success the same way as RegisterEmail.
		/// </summary>
		public async Task<string> ConfirmEmail(string code)
		{
			Logger.Debug(@"ConfirmEmail -> Start");
			string returnValue = "";

			try
			{
				Dictionary<string, string> regd = new Dictionary<string, string>();
				regd.Add("Code", code);
				Logger.Debug("ConfirmEmail postJSON.");

				HttpResponseMessage result = await RestService.PostJSON(_userEmailConfirmUrl, regd);
				if (result.IsSuccessStatusCode)
				{
					General.TrackEvent("Code confirmed successfully.");
				}
				else
				{
					returnValue = await result.Content.ReadAsStringAsync();
					returnValue = JsonConvert.DeserializeObject<string>(returnValue);
					General.TrackEvent("Error confirm. Server returned status code '" + result.StatusCode.ToString() + "': '" + returnValue + "'.");
				}

				Logger.Debug(string.Format("ConfirmEmail postJSON IsSuccessStatusCode: {0}", result.IsSuccessStatusCode));
			}
			catch (Exception ex)
			{
				General.TrackException("Catched exception in ConfirmEmail", ex);
				returnValue = "Es hat nicht geklappt. Versuche es noch einmal.";
			}

			Logger.Debug(@"ConfirmEmail -> End");
			return returnValue;
		}

		/// <summary>
		/// Asks the server to send a login code to the address; success is again signalled by an
		/// empty string.
		/// </summary>
		public async Task<string> EmailLogin(string email)
		{
			Logger.Debug(@"EmailLogin -> Start");
			string returnValue = "";

			try
			{
				Dictionary<string, string> regd = new Dictionary<string, string>();
				regd.Add("Email", email);
				Logger.Debug("EmailLogin postJSON. Email: '" + email + "'.");

				HttpResponseMessage result = await RestService.PostJSON(_userEmailLoginUrl, regd);
				if (result.IsSuccessStatusCode)
				{
					General.TrackEvent("Email login successfully");
				}
				else
				{
					returnValue = await result.Content.ReadAsStringAsync();
					returnValue = JsonConvert.DeserializeObject<string>(returnValue);
					General.TrackEvent("Error login '" + email + "'. Server returned status code '" + result.StatusCode.ToString() + "': '" + returnValue + "'.");
				}

				Logger.Debug(string.Format("EmailLogin postJSON IsSuccessStatusCode: {0}", result.IsSuccessStatusCode));
			}
			catch (Exception ex)
			{
				General.TrackException("Catched exception in EmailLogin", ex);
				returnValue = "Es hat nicht geklappt. Versuche es noch einmal.";
			}

			Logger.Debug(@"EmailLogin -> End");
			return returnValue;
		}

		/// <summary>
		/// Exchanges the emailed login code for credentials. On success the body
		/// "&lt;id&gt;#&lt;hash&gt;" is stored as Settings.UserGUID and PasswordHash, and then a
		/// server login runs for that ID. If parsing or the login throws, the retry message is
		/// returned even though the settings may already have been updated.
		/// </summary>
		public async Task<string> ConfirmEmailLogin(string code)
		{
			Logger.Debug(@"ConfirmEmailLogin -> Start");
			string returnValue = "";

			try
			{
				Dictionary<string, string> regd = new Dictionary<string, string>();
				regd.Add("Code", code);
				Logger.Debug("ConfirmEmailLogin postJSON.");

				HttpResponseMessage result = await RestService.PostJSON(_userEmailLoginConfirmUrl, regd);
				if (result.IsSuccessStatusCode)
				{
					string content = await result.Content.ReadAsStringAsync();
					content = JsonConvert.DeserializeObject<string>(content);

					string[] login = content.Split(@"#".ToCharArray());

					Settings.UserGUID = new Guid(login[0]);
					Settings.PasswordHash = login[1];

					General.TrackEvent("ConfirmEmailLogin returned user '" + login[0] + "' saved.");

					// Runs through the app-wide App.dbConnectionManager instance, and the returned
					// ID is discarded; LoginUser overwrites PasswordHash again when it succeeds.
					await App.dbConnectionManager.LoginUser(Settings.UserGUID);

					General.TrackEvent("Code confirmed successfully.");
				}
				else
				{
					returnValue = await result.Content.ReadAsStringAsync();
					returnValue = JsonConvert.DeserializeObject<string>(returnValue);
					General.TrackEvent("Error confirm. Server returned status code '" + result.StatusCode.ToString() + "': '" + returnValue + "'.");
				}

				Logger.Debug(string.Format("ConfirmEmailLogin postJSON IsSuccessStatusCode: {0}", result.IsSuccessStatusCode));
			}
			catch (Exception ex)
			{
				General.TrackException("Catched exception in ConfirmEmailLogin", ex);
				returnValue = "Es hat nicht geklappt. Versuche es noch einmal.";
			}

			Logger.Debug(@"ConfirmEmailLogin -> End");
			return returnValue;
		}

		/// <summary>
		/// Logs in on the server with device and app details as HTTP headers and returns the
		/// resulting user ID. A "Login" marker in Settings.OngoingDownloads keeps a second call
		/// from contacting the server while one is running; that call skips straight to the
		/// fallback. Whenever no ID comes back, a supplied currentUserID is returned instead,
		/// otherwise Guid.Empty.
		/// </summary>
		public async Task<Guid> LoginUser(Guid? currentUserID = null)
		{
			Logger.Debug(string.Format(@"LoginUser -> Start [{0:O}].", DateTime.Now));

			Guid newUserID;

			if (Settings.OngoingDownloads.Contains("Login"))
			{
				newUserID = Guid.Empty;

				Logger.Debug("Running Login is already ongoing. Skipping now.");
				General.TrackEvent("Skip Login because it is already ongoing");
			}
			else
			{
				// The marker is added before any request, so overlapping calls see it and skip.
				Settings.OngoingDownloads.Add("Login");

				Logger.Debug(currentUserID == null ? "Current user ID is not supplied." : "Supplied Current User ID is '" + currentUserID.ToString() + "'.");

				string userResult;
				try
				{
					HttpClient client = RestService.GetClient();

					Logger.Debug(@"Adding UserID");
					// The headers go onto the client returned by RestService.GetClient; with no ID
					// supplied an empty UserID header is sent.
					client.DefaultRequestHeaders.Add("UserID", currentUserID == null ? string.Empty : currentUserID.ToString());

					// Platform and DeviceID are added only when the client does not already carry
					// them.
					if (!client.DefaultRequestHeaders.Contains("Platform"))
					{
						Logger.Debug(string.Format("Adding Platform '{0}'.", CrossDeviceInfo.Current.Platform));
						client.DefaultRequestHeaders.Add("Platform", CrossDeviceInfo.Current.Platform.ToString());
					}

					Logger.Debug("Adding Version '" + CrossDeviceInfo.Current.Version + "'.");
					client.DefaultRequestHeaders.Add("Version", CrossDeviceInfo.Current.Version);
					
					if (!client.DefaultRequestHeaders.Contains("DeviceID"))
					{
						Logger.Debug("Adding DeviceID '" + CrossDeviceInfo.Current.Id + "'.");
						client.DefaultRequestHeaders.Add("DeviceID", CrossDeviceInfo.Current.Id);
					}

					// The PushEnabled header reports whether the platform notifications service
					// says the device is registered for notifications.
					client.DefaultRequestHeaders.Add("PushEnabled", DependencyService.Get<LanneVia.Helpers.INotificationsService>().registeredForNotifications().ToString());

					Logger.Debug("Adding AppVersion '" + Settings.CurrentAppVersion + "'.");
					client.DefaultRequestHeaders.Add("AppVersion", Settings.CurrentAppVersion);

					Logger.Debug("Adding Model '" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model + "'.");
					client.DefaultRequestHeaders.Add("Model", Plugin.DeviceInfo.CrossDeviceInfo.Current.Model);

					Logger.Debug("Get JSON from '" + _loginUrl + "'.");
					userResult = await RestService.GetJSON(client, _loginUrl);
					Logger.Debug(@"Called login on server.");

					if (userResult == null)
					{
						Logger.Debug("Login Result is NULL.");
					}
					else if (string.IsNullOrWhiteSpace(userResult))
					{
						Logger.Debug("Login Result is empty.");
					}
					else
					{
						Logger.Debug("Result has " + userResult.Length.ToString() + " characters.");
					}
				}
				catch (Exception ex)
				{
					General.TrackException("Error on login user.", ex);
					userResult = null;
				}

				// A null result from a caught exception and an empty body are handled the same
				// way: no ID.
				if (string.IsNullOrEmpty(userResult))
				{
					Logger.Debug("No data returned. User ID not found.");
					newUserID = Guid.Empty;
					General.TrackEvent("Login returned no data. UserID not found.");
				}
				else
				{
					// Success means the dictionary has no ErrorCode key, or ErrorCode is "0"; for
					// example {"UserID":…, "CurrentUserHash":…} succeeds, while {"ErrorCode":"3"}
					// leaves the ID empty. A success then also needs the UserID and
					// CurrentUserHash keys.
					Dictionary<string, string> loginResultDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(userResult);

					if (loginResultDict != null && (loginResultDict.ContainsKey("ErrorCode") == false || loginResultDict["ErrorCode"] == "0"))
					{
						newUserID = new Guid(loginResultDict["UserID"]);


						Settings.PasswordHash = loginResultDict["CurrentUserHash"];
						Logger.Debug(string.Format("UserID set to '{0}'. Password hash has {1} characters.", newUserID.ToString(), Settings.PasswordHash.Length));
						General.TrackEvent("Login was successfull.");
					}
					else
					{
						if (loginResultDict.ContainsKey("ErrorCode"))
						{
							Logger.Debug("Could not set user id. Error code: '" + loginResultDict["ErrorCode"] + "'.");
							newUserID = Guid.Empty;
							General.TrackEvent("Could not set user id. Error code: '" + loginResultDict["ErrorCode"] + "'.");
						}
						else
						{
							Logger.Debug("Could not set user id. No Error code found.");
							newUserID = Guid.Empty;
							General.TrackEvent("Login was not succesfull. No error code found.");
						}
					}
				}

				// Recorded after every attempt that reached this point, whether or not it
				// succeeded, but not for skipped calls.
				Settings.LastLoginOnServer = DateTime.UtcNow;

				// Clearing the marker lets the next login proceed.
				Settings.OngoingDownloads.Remove("Login");
			}

			// Keeps a previously known user signed in locally when the server gives no ID,
			// including when the call was skipped.
			if (newUserID == Guid.Empty)
			{
				Logger.Debug("UserID is empty. See whether an existing ID was supplied.");
				if (currentUserID == null)
				{
					Logger.Debug("Current user ID is not supplied. Keep empty UserID");
				}
				else
				{
					Logger.Debug("Keep supplied User ID '" + currentUserID.ToString() + "' even though login was not successfull..");
					newUserID = currentUserID.Value;
				}
			}

			Logger.Debug(@"LoginUser -> End (" + newUserID.ToString() + ").");

			return newUserID;
		}

		#endregion Register and Login


		/// <summary>
		/// Downloads questions changed since the last successful retrieval and replaces the local
		/// rows. If a download is already marked as running, it polls every 500 ms until that one
		/// ends and then returns false without downloading itself. It returns true only when the
		/// replacement reports an update, and only then does the questions timestamp move forward.
		/// </summary>
		public async Task<bool> RetrieveAllQuestionsAsync()
		{
			Logger.Debug(@"RetrieveAllQuestionsAsync -> Start.");
			bool updated;

			if (Settings.OngoingDownloads.Contains("Questions"))
			{
				updated = false;
				Logger.Debug("Downloading questions is already ongoing. Wait.");
				while (Settings.OngoingDownloads.Contains("Questions"))
				{
					await Task.Delay(500);
				}
			}
			else
			{
				DateTime lastRetrieval;

				// A known timestamp is moved back one day so the window overlaps the previous
				// download; MinValue is sent unchanged because subtracting a day from it would
				// throw ArgumentOutOfRangeException.
				if (Settings.LastRetrievalQuestions > DateTime.MinValue)
				{
					lastRetrieval = Settings.LastRetrievalQuestions.AddDays(-1);
				}
				else
				{
					lastRetrieval = Settings.LastRetrievalQuestions;
				}


				Dictionary<string, string> pd = new Dictionary<string, string>();
				// The "s" format gives yyyy-MM-ddTHH:mm:ss with no zone suffix; the stored value
				// comes from DateTime.UtcNow.
				pd.Add("LastRetrieval", lastRetrieval.ToString("s"));

				// The extra parameter is sent only for a positive value; zero or less leaves it
				// out.
				if (Settings.AddRetrievalDays > 0)
				{
					Logger.Debug(string.Format("Adding AddRetrievalDays: {0}.", Settings.AddRetrievalDays));
					pd.Add("AddRetrievalDays", Settings.AddRetrievalDays.ToString());
				}

				// The marker is set just before the request, so concurrent callers wait in the
				// polling loop above.
				Settings.OngoingDownloads.Add("Questions");

				var content = await RestService.GetJSON(_questionsUrl, pd);
				if (!string.IsNullOrEmpty(content))
				{
					try
					{
						IEnumerable<Questions> questionsDownloaded = JsonConvert.DeserializeObject<IEnumerable<Questions>>(content);
						if (questionsDownloaded != null)
						{
							Logger.Debug(string.Format("Retrieved {0} questions from server.", questionsDownloaded.Count()));
							// Replace all questions
							updated = await ReplaceTableRows("questions", true, questionsDownloaded);

							if (updated)
							{
								// Stored as UTC so the next request's window starts from this
								// successful download, minus the one-day overlap.
								Settings.LastRetrievalQuestions = DateTime.UtcNow;
							}
						}
						else
						{
							Logger.Debug("No questions returned from server. Nothing to do.");
							updated = false;
						}
					}
					catch(Exception ex)
					{
						updated = false;
						General.TrackException("Error retrieving and processing downloaded Question", ex);
					}

				}
				else
				{
					updated = false;
				}

				// Removing the marker ends any caller's polling loop above.
				Settings.OngoingDownloads.Remove("Questions");
			}

			Logger.Debug(@"RetrieveAllQuestionsAsync -> End [" + updated.ToString() + "].");

			return updated;
		}


	}
}
