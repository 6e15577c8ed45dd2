/*
 * Result of an access-token refresh, exposing the new AccessToken on top of the IResult data.
 */
namespace Facebook.Unity
{
    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }
}
