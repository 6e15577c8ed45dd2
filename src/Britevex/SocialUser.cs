/*
 * One leaderboard row loaded from the social service: the score and the profile of its player.
 */
using UnityEngine.SocialPlatforms;

namespace Britevex
{
    public class SocialUser
    {
        public IScore Score { get; set; }
        public IUserProfile Profile { get; set; }
    }
}
