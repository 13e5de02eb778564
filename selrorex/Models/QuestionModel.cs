/*
 * SQLite row describing a question set for a commission: its text, display order, type, mandatory
 * flag, element ID, answer list, and three flags for all, partial or no mounting.
 */
using SQLite;

namespace selrorex.Models
{
    public class QuestionModel
    {
        [PrimaryKey]
        public string CommissionQuestionID { get; set; }
        public int CommissionID { get; set; }
        public string Question { get; set; }
        public int QuestionOrder { get; set; }
        public bool ShowIfAllMounted { get; set; }
        public bool ShowIfPartialMounted { get; set; }
        public bool ShowIfNotMounted { get; set; }
        public int ElementID { get; set; }
        public int QuestionType { get; set; }
        public bool IsMandatory { get; set; }
        public string AnswerList { get; set; }

    }
}
