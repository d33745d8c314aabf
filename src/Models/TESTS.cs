namespace ABLEWeb.Models
{
    /// <summary>
    /// The questions document of a test: true/false questions for the quick quiz and the
    /// questions of the digital test.
    /// </summary>
    public class CourseTestQuestions
    {
        public IEnumerable<ConfidenceTestQuestion> ConfidenceTestQuestions { get; set; }
        public IEnumerable<DigitalTestQuestion> DigitalTestQuestions { get; set; }
    }

    /// <summary>
    /// A true/false quick quiz question with the explanation shown after answering.
    /// </summary>
    public class ConfidenceTestQuestion
    {
        public string Question { get; set; }
        public string Explanation { get; set; }
        public bool Answer { get; set; }
    }

    /// <summary>
    /// View Model - Quick Quiz.
    /// </summary>
    public class ConfidenceTestViewModel
    {
        public List<ConfidenceTestViewModelField> Fields { get; }

        public ConfidenceTestViewModel(List<ConfidenceTestViewModelField> fields)
        {
            Fields = fields;
        }
    }

    /// <summary>
    /// A quick quiz question with the user's answer; null until answered.
    /// </summary>
    public class ConfidenceTestViewModelField
    {
        public ConfidenceTestQuestion CorrespondingQuestion { get; }
        public bool? Value { get; set; }
        public bool Correct => Value == CorrespondingQuestion.Answer;

        public ConfidenceTestViewModelField(ConfidenceTestQuestion question)
        {
            CorrespondingQuestion = question;
        }
    }

    /// <summary>
    /// A digital test question; single choice questions are answered True or False.
    /// </summary>
    public class DigitalTestQuestion
    {
        public string Text { get; set; }
        public DigitalTestQuestionType Type { get; set; }
        public IEnumerable<string>? Options { get; set; }
    }

    /// <summary>
    /// A digital test question with the user's answer: an option's text, or True/False.
    /// </summary>
    public class DigitalTestFormViewModelField
    {
        public DigitalTestQuestion CorrespondingQuestion { get; }
        public string? Value { get; set; }

        public DigitalTestFormViewModelField(DigitalTestQuestion question)
        {
            CorrespondingQuestion = question;
        }
    }

    /// <summary>
    /// The marked result of one digital test attempt.
    /// </summary>
    public class DigitalTestResult
    {
        public string Course { get; set; }
        public string Module { get; set; }
        public string CourseName { get; set; }
        public int Score { get; set; }
        public bool Passed { get; set; }
        public bool IsCpd { get; set; }
        public DateTime SubmitTime { get; set; }
    }

    /// <summary>
    /// Data Transfer Object (DTO) - Digital Test Attempt (to ABLE (v3/v4) Services): the answers
    /// in question order.
    /// </summary>
    public class DigitalTestResultSubmissionDto
    {
        /// <summary>  
        /// Course code.  
        /// </summary>  
        /// <value>The course code.</value>  
        public string CourseCode { get; set; }

        /// <summary>  
        /// Module code.  
        /// </summary>  
        /// <value>The module code.</value>  
        public string ModuleCode { get; set; }

        /// <summary>  
        /// Role name the attempt is made in.  
        /// </summary>  
        /// <value>The role name.</value>  
        public string Role { get; set; }

        /// <summary>  
        /// Answers, in question order.  
        /// </summary>  
        /// <value>The answers.</value>  
        public List<string> Answers { get; set; }
    }

    /// <summary>
    /// Data Transfer Object (DTO) - Digital Test Attempt Success (Reply from ABLE (v3/v4) Services).
    /// </summary>
    public class DigitalTestResultSubmissionSuccessDto
    {
        /// <summary>  
        /// Marked results, the attempt's first.  
        /// </summary>  
        /// <value>The results.</value>  
        public IEnumerable<DigitalTestResult> Results { get; set; }
    }
}
