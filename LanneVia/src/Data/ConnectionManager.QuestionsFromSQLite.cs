/*
 * Loads questions from the local SQLite table that are visible to the current user, appends quiz
 * rounds converted into question objects, and returns the merged list sorted. The database query
 * chooses open or answered questions by their time window and answer flags. It then removes hidden
 * questions, quiz-round rows, other teams' questions and chats, as the flags request. Quiz rounds
 * are fetched by a separate call and appended afterwards, so the sort always covers both sources.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Each flag narrows or widens the query or picks the sort, and all of them have defaults.
        /// With every default, open and answered questions and quiz rounds are returned, but chats
        /// are not, sorted newest start date first.
        /// </summary>
        public async Task<List<Questions>> GetAllQuestionsFromSQLite(
            bool includeUnansweredQuestions = true, bool includeAnsweredQuestions = true, Guid alwaysIncludeThisQuestion = new Guid(), 
            bool onlyFromMyTeam = false, bool includeChats = false, bool includeQuizRounds = true, bool orderByPopularity = false, bool orderByPriority = false)
        {
            // The hide list is loaded before the query because the predicate tests each question
            // ID against it.
            List<Guid> questionsToHide = await GetQuestionsToHideAsync();
            // A question passes if it is open, or answered, or matches alwaysIncludeThisQuestion.
            // Open means not answered by this user and now between StartDate and EndDate. When
            // answered questions are also wanted, an open question also needs ShowAnswer. Answered
            // means ShowAnswer is set and either this user answered or EndDate has passed. Even
            // the forced ID must still pass the hide, quiz-round, team and chat tests. Types
            // without "Chat" always pass, but "Support-Chat" and "Group-Chat" never do.
            var questions = await conn.Table<Questions>().Where(q =>

                (
                 (
                    includeUnansweredQuestions
                    && q.AnsweredByCurrentUser == null

                    // Unanswered questions should only be included, if ANSWER interval is active.

                    // ANSWER interval
                    && (q.ShowAnswer || !includeAnsweredQuestions)
                    && DateTime.UtcNow >= q.StartDate
                    && DateTime.UtcNow <= q.EndDate
                    )

                 || 
                 (
                    (
                        includeAnsweredQuestions
                        && q.ShowAnswer
                        && (
                            q.AnsweredByCurrentUser != null
                            || q.EndDate <= DateTime.UtcNow
                        )
                    )
                   || q.ID == alwaysIncludeThisQuestion
                 )
                )

                && !questionsToHide.Contains(q.ID)
                && q.QuizRoundID == null
                && (!onlyFromMyTeam || q.FromMyTeam)
                && ((includeChats && q.QuestionType != "Support-Chat" && q.QuestionType != "Group-Chat") || (!q.QuestionType.Contains("Chat")))

            ).ToListAsync();

            Logger.Debug($"Retrieved {questions.Count} questions from local db.");

            // Stays null when quiz rounds are not requested, and the null check below then skips
            // the merge.
            List<QuizRounds> tableQuizRounds;
            // The result view's rounds are used when answered questions are wanted, and the
            // inbox's rounds otherwise.
            if (includeQuizRounds)
            {
                // looping quiz rounds and transforming them in a question and add them to the list of questions
                if (includeAnsweredQuestions)
                    tableQuizRounds = await GetAllQuizRoundsForResultViewAsync();
                else
                    tableQuizRounds = await GetAllQuizRoundsForInboxAsync(false);
            }
            else
                tableQuizRounds = null;

            if (tableQuizRounds == null)
            {
                if (includeQuizRounds) // only log this if user should have seen quizzes
                    Logger.Debug("No quizrounds found. Returned table was null.");
            }
            else if(tableQuizRounds.Count == 0)
                Logger.Debug("0 quizrounds found.");
            else
            {
                Logger.Debug($"Found {tableQuizRounds.Count} quizzes to be added to Question List.");
                foreach (QuizRounds quizRound in tableQuizRounds)
                {
                    // Quiz rounds become Questions objects, so the sorts below can treat them like
                    // questions from the table.
                    Questions question = CreateQuestionFromQuizRound(quizRound);
                    questions.Add(question);
                    Logger.Debug("Added quiz to open question list before sorting. " +
                        $"Quiz: '{question.ID}'. Quiz round: '{question.QuizRoundID}'." +
                        $"Need Promo code: {quizRound.NeedPromoCode}. Priority: {question.Priority}. " +
                        $"End Date: {question.EndDate}");
                }
            }

            // The team view overrides both ordering flags. Answered questions come first (true
            // sorts before false in descending order), then OpenForAnswerInt and StartDate
            // descending, then question text ascending.
            if (onlyFromMyTeam)
            {
                questions = questions.OrderByDescending(q => q.AnsweredByCurrentUser != null).ThenByDescending(q => q.OpenForAnswerInt).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
            }
            else if (orderByPopularity)
            {
                // Popularity is the primary key here, and priority is added as the second key only
                // when requested.
                if (orderByPriority)
                {
                    if (includeAnsweredQuestions)
                        questions = questions.OrderByDescending(q => q.Popularity).ThenByDescending(q => q.Priority).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    else
                        questions = questions.OrderByDescending(q => q.Popularity).ThenByDescending(q => q.Priority).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                }
                else
                {
                    if (includeAnsweredQuestions)
                        questions = questions.OrderByDescending(q => q.Popularity).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    else
                        questions = questions.OrderByDescending(q => q.Popularity).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                }
            }
            else
            {
                // Without popularity, priority leads when requested. Otherwise the list is ordered
                // by StartDate, newest first, with question text breaking ties alphabetically.
                if (orderByPriority)
                {
                    if (includeAnsweredQuestions)
                        questions = questions.OrderByDescending(q => q.Priority).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    else
                        questions = questions.OrderByDescending(q => q.Priority).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                }
                else
                {
                    // the new order in which questions are shown
                    if (includeAnsweredQuestions)
                        questions = questions.OrderByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    else
                        questions = questions.OrderByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                }
            }
            // The list is a new one built by ToList after sorting, so adding to it does not change
            // the table.
            return questions;
        }
    }
}
