/*
 * HTTP verbs available to Facebook requests here: only GET, POST and DELETE.
 */
namespace Facebook.Unity {
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
