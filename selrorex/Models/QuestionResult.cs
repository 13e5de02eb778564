/*
 * SQLite row holding an answer to a commission question for one object element, keyed by
 * QuestionID.
 */
using SQLite;
using System;

namespace selrorex.Models
{
    /// <summary>
    /// Copies the question text, type, mandatory flag and answer list next to the answer, and
    /// records IsAnswered separately from Answer.
    /// </summary>
    public class QuestionResult
    {
        [PrimaryKey]
        public string QuestionID { get; set; }
        public string CommissionID { get; set; }
        public string CommissionQuestionID { get; set; }
        public string CommissionObjectID { get; set; }
        public int CommissionObjectElementID { get; set; }
        public int ElementID { get; set; }
        public string Answer { get; set; }
        public Boolean IsAnswered { get; set; }
        public string Question { get; set; }
        public int QuestionType { get; set; }
        public bool IsMandatory { get; set; }
        public string AnswerList { get; set; }

        


    }
}
