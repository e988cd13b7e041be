// Stand-in for GW.Basic, written from this program's callers: the Result envelopes.
namespace GW.Basic
{
    /// <summary>
    /// Outcome of an operation: whether it succeeded and a message for the user.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// True when the operation succeeded.
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// Message for the user; may be null.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Sets the message and the outcome, and returns this result.
        /// </summary>
        public Result Return(string message, bool successful = false)
        {
            Message = message;
            Successful = successful;
            return this;
        }
    }

    /// <summary>
    /// Result that carries data.
    /// </summary>
    public class Result<T> : Result
    {
        /// <summary>
        /// The data of the result.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Sets the message and the outcome, and returns this result.
        /// </summary>
        public new Result<T> Return(string message, bool successful = false)
        {
            base.Return(message, successful);
            return this;
        }

        /// <summary>
        /// A result with the same outcome and message that carries other data.
        /// </summary>
        public Result<T2> ChangeData<T2>(T2 data)
        {
            return new Result<T2>
            {
                Successful = Successful,
                Message = Message,
                Data = data
            };
        }
    }
}
