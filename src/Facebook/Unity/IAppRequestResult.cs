/*
 * App request result: the request ID and the recipients it was sent to.
 */
namespace Facebook.Unity {
    using System.Collections.Generic;

    public interface IAppRequestResult : IResult {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }
}
