/*
 * Stores a question catalogue and builds, for each commission object, the list of questionnaire
 * results to be answered. GetItemsAsync(ObjectId, CommissionID) first looks for stored results for
 * the object. If there are none, it combines the catalogue with the object's ObjectElement rows to
 * create element-level results, adds order-level questions for the commission, and persists
 * everything through SaveResultsAsync. Every call goes through db, which asks the shared
 * ISqLiteDatabase for its current connection each time. Loading a new catalogue with AddItemsAsync
 * also clears stored results, so the next call regenerates them.
 */
using selrorex.Models;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public class QuestionDatabase : IQuestionDatabase
    {
        ISqLiteDatabase _sql;
        /// <summary>
        /// Re-read on every access, so queries follow whichever connection ISqLiteDatabase
        /// currently exposes; that connection is null until it has been opened.
        /// </summary>
        public SQLiteAsyncConnection db => _sql.Database;

        public QuestionDatabase(ISqLiteDatabase sqLiteDatabase)
        {
            _sql = sqLiteDatabase;
		}

        public async Task<List<QuestionModel>> GetItemsAsync()
        {
            return await db.Table<QuestionModel>().ToListAsync();
        }
        public async Task<List<QuestionResult>> GetResultsAsync(string ObjectId)
        {
            return await db.Table<QuestionResult>().Where(r => r.CommissionObjectID == ObjectId).ToListAsync();
        }
        public async Task<List<QuestionResult>> GetResultsAsync()
        {
            return await db.Table<QuestionResult>().ToListAsync();
        }
        /// <summary>
        /// Stored results for the object are returned as they are, so a questionnaire is generated
        /// once and later calls get the saved answers back instead of a rebuilt list.
        /// </summary>
        public async Task<List<QuestionResult>> GetItemsAsync(string ObjectId, string CommissionID)
        {
            var results = await GetResultsAsync(ObjectId);

            if (results?.Count > 0)
            {
                return results;
            }

            // An empty CommissionID only logs a warning; generation continues, and the order-level
            // pass then matches questions with CommissionID 0.
            if (CommissionID == "")
            {
                Serilog.Log.Warning("Próba generowania ankiety bezpośrednio z ankiety ObjectID = " + ObjectId);
            }

            var questions = await GetItemsAsync();

            try
            {
                var CommissionIDInt = 0;
                
                // Element-level pass: for each element of the object, catalogue questions with the
                // same ElementID are taken in QuestionOrder and kept if they fit the element's
                // mounting state.
                var objectElements = await db.Table<ObjectElement>().Where(o => o.CommissionObjectID == ObjectId).ToListAsync();
                // Zdanie dla elementów
                results = new List<QuestionResult>();

                foreach (var item in objectElements)
                {
                    foreach (var question in questions.FindAll(q => q.ElementID == item.ElementID).OrderBy(o => o.QuestionOrder))
                    {
                        // A question passes if one of its set flags matches the element's state,
                        // or if none of the flags is set. Example: with QTY 5, QtyMounted 3 passes
                        // only ShowIfPartialMounted (5 > 3 and 3 > 0), QtyMounted 5 passes
                        // ShowIfAllMounted, and QtyMounted 0 passes ShowIfNotMounted.
                        if (question.ShowIfAllMounted && item.QTY == item.QtyMounted || question.ShowIfPartialMounted && item.QTY > item.QtyMounted & item.QtyMounted > 0 || question.ShowIfNotMounted && item.QtyMounted == 0 || !question.ShowIfAllMounted & !question.ShowIfNotMounted & !question.ShowIfPartialMounted)
                        {

                            // The ID joins the commission, object and question IDs with
                            // underscores, so 12, A7 and 3 give 12_A7_3; SaveResultAsync uses it
                            // to choose between insert and update.
                            var result = new QuestionResult
                            {
                                QuestionID = item.CommissionId + "_" + item.CommissionObjectID + "_" + question.CommissionQuestionID,
                                CommissionID = item.CommissionId,
                                CommissionObjectID = item.CommissionObjectID,
                                CommissionObjectElementID = item.CommissionObjectElementID,
                                CommissionQuestionID = question.CommissionQuestionID,
                                Question = question.Question,
                                ElementID = question.ElementID,
                                IsAnswered = false,
                                Answer = string.Empty,
                                AnswerList = question.AnswerList,
                                IsMandatory = question.IsMandatory,
                                QuestionType = question.QuestionType
                            };
                            results.Add(result);
                        }

                    }
                }

                // Order-level pass: TryParse leaves 0 for an empty or non-numeric CommissionID.
                // Questions with ElementID 0 and that numeric CommissionID are added without any
                // mounting check, in QuestionOrder.
                int.TryParse(CommissionID, out CommissionIDInt);
                // Zdanie dla zlecenia
                foreach (var question in questions.FindAll(q => q.ElementID == 0 & q.CommissionID == CommissionIDInt ).OrderBy(o => o.QuestionOrder))
                {
                    // Order-level results take CommissionID and ObjectId from the arguments and
                    // use CommissionObjectElementID 0, since there is no element row.
                    var result = new QuestionResult
                    {
                        QuestionID = CommissionID + "_" + ObjectId + "_" + question.CommissionQuestionID,
                        CommissionID = CommissionID,
                        CommissionObjectID = ObjectId,
                        CommissionObjectElementID = 0,
                        CommissionQuestionID = question.CommissionQuestionID,
                        Question = question.Question,
                        ElementID = question.ElementID,
                        IsAnswered = false,
                        Answer = string.Empty,
                        AnswerList = question.AnswerList,
                        IsMandatory = question.IsMandatory,
                        QuestionType = question.QuestionType

                    };
                    results.Add(result);
                }
            }

            catch (System.Exception e) 
            {
                // Errors are logged and swallowed; any results built before the failure are still
                // saved and returned.
                Serilog.Log.Error(e, "QuestionDB generowanie ankiety");
            }
            
            // Nothing is written when no question applied, so an object without results is
            // generated again on the next call.
            if (results?.Count > 0) { 
                Serilog.Log.Debug("Question wygenerowano {Question} pytań dla Obiektu {ObjectID}", results.Count, ObjectId);
                await SaveResultsAsync(results);
            }

            return results;
        }


        public async Task<bool> AddItemsAsync(List<QuestionModel> items)
        {
            // Both the catalogue and all stored results are cleared before inserting, so saved
            // answers are discarded with every catalogue load.
            await DeleteAll();

            try
            {
                // Inserted in one transaction; a failure is only logged, the method still returns
                // true, and both tables stay empty.
                await db.InsertAllAsync(items, true);
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error(e, "QuestionDB.InsertAll");
            }


            return true;
        }

        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<QuestionModel>();
            await db.DeleteAllAsync<QuestionResult>();

            return true;
        }

        /// <summary>
        /// Upsert by QuestionID: inserts when no row has that ID and updates otherwise, returning
        /// the affected row count.
        /// </summary>
        public async Task<int> SaveResultAsync(QuestionResult result)
        {
            if (await db.Table<QuestionResult>().Where(r => r.QuestionID == result.QuestionID).FirstOrDefaultAsync() == null)
            {
                return await db.InsertAsync(result);
            }

            return await db.UpdateAsync(result);
        }

        public async Task SaveResultsAsync(List<QuestionResult> results)
        {
            foreach (var result in results)
            {
                // Any count other than 1 is logged for that result, and the loop goes on with the
                // rest.
                if (await SaveResultAsync(result) != 1)
                {
                    Serilog.Log.Warning("QuestionDB.{Source} problem z zapisem ID={QuestionID}", "SaveResultsAsync", result.QuestionID);
                }

            }
        }



    }




}
