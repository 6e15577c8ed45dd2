/*
 * App-link result: the link URL, its target URL, a ref string and extra key-value data.
 */
namespace Facebook.Unity {
    using System.Collections.Generic;

    public interface IAppLinkResult : IResult {
        string Url { get; }

        string TargetUrl { get; }

        string Ref { get; }

        IDictionary<string, object> Extras { get; }
    }
}
