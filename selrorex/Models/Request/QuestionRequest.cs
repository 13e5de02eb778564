/*
 * Request body sending one answer with the question, commission, object and element IDs it belongs
 * to; the object element ID is a string.
 */
namespace selrorex.Models.Request
{
    public class QuestionRequest
    {
        public string QuestionID { get; set; }
        public string CommissionID { get; set; }
        public string CommissionQuestionID { get; set; }
        public string CommissionObjectID { get; set; }
        public string CommissionObjectElementID { get; set; }
        public int ElementID { get; set; }
        public string Answer { get; set; }
    }
}
