/*
 * A player shown in the friend and ranking lists. User.Empty stands for "nobody" (an empty Id) and
 * is what IsEmpty recognises, together with null.
 */
namespace Britevex
{
    public class User
    {
        public static readonly User Empty = new User { Id = string.Empty, Name = string.Empty };

        public string Id { get; set; }
        public string Name { get; set; }
        public long Score { get; set; }
        public long Rank { get; set; }

        public static bool IsEmpty(User user)
        {
            return user == null || string.IsNullOrEmpty(user.Id);
        }
    }
}
