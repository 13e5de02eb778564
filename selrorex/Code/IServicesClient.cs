/*
 * Declares the asynchronous contract for a client of a REST service: list fetches for commissions
 * and their objects, elements, customers, questions, stores and settings; lookups by ID; posts of
 * objects, elements, questions, photos and files; existence checks; and message retrieval and
 * status updates. Every post, send and check returns only a bool, so callers learn success or
 * failure but no detail.
 */
using selrorex.Models;
using selrorex.Models.Request;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Code
{
    public interface IServicesClient
    {
        /// <summary>
        /// Typed as a RestSharp response and settable, so both implementations and callers depend
        /// on RestSharp here.
        /// </summary>
        RestSharp.IRestResponse LastResponse { get; set; }
        Task<bool> CheckConnectionAsync(string MethodName);

        Task<List<CommissionObject>> GetCommisionObjectAsync();
        Task<List<ObjectElement>> GetCommisionObjectElementAsync();
        Task<List<Commission>> GetCommissionAsync();
        Task<List<Customer>> GetCustomersAsync();
        Task<List<QuestionModel>> GetQuestionAsync();
        Task<List<Store>> GetStoreAsync();
        Task<UserLogin> login(UserLogin u);
        Task<List<SettingModel>> GetSettings();

        Task<bool> PostObjectElement(List<ObjectElementRequest> elements);
        Task<bool> PostObject(CommissionObjectRequest commissionObject);
        /// <summary>
        /// List overload of PostObject; the argument type decides whether one request or many is
        /// sent.
        /// </summary>
        Task<bool> PostObject(List<CommissionObjectRequest> objects);

        Task<bool> PostQuestion(List<QuestionRequest> questions);
        /// <summary>
        /// Takes a path string alongside the photo request.
        /// </summary>
        Task<bool> PostPhoto(PhotoRequest photo, string path);

        Task<List<CommissionObjectWithName>> FindObjectsAsync(string searchText);
        Task<CommissionObject> GetObjectByIdAsync(string CommissionObjectID);
        Task<Commission> GetCommissionByIdAsync(string CommissionObjectID);
        Task<Customer> GetCustomerByIdAsync(string CustomerID );
        Task<List<ObjectElement>> GetElementByIdAsync(string CommissionObjectID);
        Task<List<QuestionModel>> GetQuestionByIdAsync(string CommissionObjectID);

        Task<bool> SendFile(SendFileRequest file);
        Task<bool> CheckCommisionObject(string ObjectID);
        Task<bool> CheckPhoto(string photoID);

        Task<List<CommissionReason>> GetCommissionReasonsAsync(string CommissionID);
        Task<List<CommissionProduct>> GetCommissionProductAsync(string CommissionID);
        Task<List<CommissionRefusal>> GetCommissionRefusalAsync(string CommissionID);
        Task<List<Message>> GetMessagesAsync(DateTime LastDate);
        Task<bool> PostMessageStatusAsync(Message message);
    }
}
