/*
 * Asynchronous store of QuestionModel questions, which are added in bulk or cleared, and of
 * QuestionResult answers, which are saved singly and read all at once, per object, or per object
 * and commission.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IQuestionDatabase
    {
        Task<List<QuestionModel>> GetItemsAsync();
        Task<List<QuestionResult>> GetResultsAsync(string ObjectId);
        Task<List<QuestionResult>> GetResultsAsync();
        Task<List<QuestionResult>> GetItemsAsync(string ObjectId, string CommissionID);
        Task<bool> AddItemsAsync(List<QuestionModel> items);
        Task<bool> DeleteAll();
        Task<int> SaveResultAsync(QuestionResult result);
    }
}
