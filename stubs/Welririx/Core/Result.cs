// Stand-in for the Welririx framework (the host): the result of an operation.
namespace Welririx.Core
{
    using System;

    public enum ResultSeverity
    {
        Debug,
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// A code, a severity and a description. A warning or an error is a failure; adding two results
    /// keeps the more severe one, the later one when both are as severe.
    /// </summary>
    public class Result
    {
        private const long NoDataFoundCode = 100;

        public static Result Success { get { return new Result(0, ResultSeverity.Information, "Success"); } }
        public static Result NoDataFound { get { return new Result(NoDataFoundCode, ResultSeverity.Information, "No data found"); } }

        public Result(long code, ResultSeverity severity, string description) : this(null, code, severity, description)
        {
        }

        public Result(long code, ResultSeverity severity, Exception e) : this(null, code, severity, e.Message, e)
        {
        }

        public Result(object source, long code, ResultSeverity severity, string description, Exception e = null)
        {
            this.Source = source;
            this.Code = code;
            this.Severity = severity;
            this.Description = description;
            this.Exception = e;
        }

        public object Source { get; private set; }
        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Description { get; private set; }
        public Exception Exception { get; private set; }

        public bool IsSuccess { get { return this.Severity < ResultSeverity.Warning; } }
        public bool HasFailed { get { return !this.IsSuccess; } }
        public bool IsNoDataFound { get { return this.Code == NoDataFoundCode && this.IsSuccess; } }

        public static Result operator +(Result first, Result second)
        {
            return second.Severity >= first.Severity ? second : first;
        }

        public override string ToString()
        {
            var text = string.Format("{0} {1}: {2}", this.Severity, this.Code, this.Description);
            if (this.Source != null) text = "[" + this.Source + "] " + text;
            if (this.Exception != null && this.Exception.Message != this.Description) text += " (" + this.Exception.Message + ")";
            return text;
        }
    }
}
