/*
 * The game's face over FacebookManager (G.Fm). Connecting and disconnecting keep
 * IsConnectFacebook and FacebookUserId in MainContext; a save bound to another Facebook account
 * shows as IsNotMatchFacebookId. It keeps my name, the friends' score list and the profile
 * sprites, raising GeMyNameLoaded, GeFriendScoreLoaded and GeProfilePhotoLoaded as they arrive.
 * A successful share pays the share reward from GameConst (the asset share only once).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    public static class FacebookHelper
    {
        /// <summary>
        /// These two lists are the read and publish permissions handed to G.Fm.TryConnect on every
        /// connect.
        /// </summary>
        private static readonly List<string> readPermission = new List<string> { "public_profile", "user_friends" };
        private static readonly List<string> publishPermission = new List<string> { "publish_actions" };
        /// <summary>
        /// Keyed by user id and holding the default sprite until a photo replaces it. Disconnecting
        /// leaves it as it is.
        /// </summary>
        private static readonly Dictionary<string, Sprite> profileSpriteTable = new Dictionary<string, Sprite>();

        /// <summary>
        /// Both the live session and the saved flag must hold, so after TryDisconnect this is false
        /// even if a session remains.
        /// </summary>
        public static bool IsConnected
        {
            get { return G.Fm.IsConnected && G.MainContext.IsConnectFacebook; }
        }

        /// <summary>
        /// An empty saved id never counts as a mismatch, because TryConnect adopts the current id
        /// in that case.
        /// </summary>
        public static bool IsNotMatchFacebookId
        {
            get
            {
                return G.Fm.IsConnected && !string.IsNullOrEmpty(G.MainContext.FacebookUserId) &&
                       G.MainContext.FacebookUserId != G.Fm.UserId;
            }
        }

        public static string MyId
        {
            get { return G.Fm.UserId; }
        }

        public static string MyName { get; private set; }

        /// <summary>
        /// Replaced whole by TryLoadFriendScore and TryDisconnect rather than changed in place, so
        /// a caller holding the old list keeps the old entries.
        /// </summary>
        public static List<User> FriendList { get; private set; } = new List<User>();

        /// <summary>
        /// My place in the friends' score list, 0 when I am not in it.
        /// </summary>
        public static long GetMyRank()
        {
            // The rank comes from the user's Rank field, not from the position in the list.
            var me = FriendList.Find(u => u.Id == MyId);
            return me == null ? 0 : me.Rank;
        }

        public static User GetUser(long rank)
        {
            // Ranks start at 1. With three friends, GetUser(1) gives FriendList[0], while
            // GetUser(0) and GetUser(4) give User.Empty.
            return rank >= 1 && rank <= FriendList.Count ? FriendList[(int)rank - 1] : User.Empty;
        }

        /// <summary>
        /// Gives the default sprite until the picture arrives; GeProfilePhotoLoaded tells when it has.
        /// </summary>
        public static Sprite GetProfileSprite(string userId)
        {
            Sprite sprite;
            // An empty id gets the default sprite and is not cached.
            if (string.IsNullOrEmpty(userId))
                return GetDefaultProfileSprite();
            if (profileSpriteTable.TryGetValue(userId, out sprite))
                return sprite;

            // The placeholder is stored before the load starts, so a second call for the same id
            // returns it and starts no second load.
            sprite = GetDefaultProfileSprite();
            profileSpriteTable[userId] = sprite;
            G.Fm.TryLoadProfileTexture(userId, (id, texture) =>
            {
                // The sprite covers the whole texture with a centred pivot, and it replaces the
                // placeholder for later calls.
                var loaded = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                profileSpriteTable[id] = loaded;
                G.GameEventSystem.TriggerEvent(new GeProfilePhotoLoaded { UserId = id, Sprite = loaded });
            });
            // The photo may have arrived already, before the caller could hear GeProfilePhotoLoaded.
            return profileSpriteTable[userId];
        }

        public static Sprite GetDefaultProfileSprite()
        {
            return G.ResourceManager.LoadSprite("Ui/Common/DefaultProfile");
        }

        public static void TryConnect(Action onConnect, Action<string> onError)
        {
            G.Fm.TryConnect(readPermission, publishPermission, () =>
            {
                var userId = G.Fm.UserId;
                G.MainContext.IsConnectFacebook = true;
                // Only the first connection binds the save to an account. Connecting later with
                // another account keeps the old id, which IsNotMatchFacebookId then reports.
                if (string.IsNullOrEmpty(G.MainContext.FacebookUserId))
                {
                    G.MainContext.FacebookUserId = userId;
                }
                G.MainContext.Save();
                G.ActLogManager.FacebookLogin(userId);

                // The name arrives through its own callback, so onConnect may run before MyName is
                // set. Listen for GeMyNameLoaded instead.
                G.Fm.TryLoadName(userId, name =>
                {
                    MyName = name;
                    G.GameEventSystem.TriggerEvent(new GeMyNameLoaded { Name = name });
                });

                if (onConnect != null) onConnect();
            }, onError);
        }

        public static void TryDisconnect(Action onDisconnect, Action<string> onError = null)
        {
            // FacebookUserId is left in the save, so the save stays bound to the account it was
            // bound to before.
            G.Fm.TryDisconnect(() =>
            {
                G.MainContext.IsConnectFacebook = false;
                G.MainContext.Save();
                MyName = null;
                FriendList = new List<User>();

                if (onDisconnect != null) onDisconnect();
            }, onError);
        }

        public static void TryInviteFriends()
        {
            G.Fm.TryInviteFriends(G.StringBag.Translate("#sb(InviteFriendsMessage)"), G.StringBag.Translate("#sb(InviteFriendsTitle)"));
        }

        public static void TryLoadFriendScore()
        {
            // On failure FriendList keeps its previous contents and only the event reports
            // IsSuccess false.
            G.Fm.TryLoadFriendScore(GameConst.Data.MaxFriendScoreSearchCount, list =>
            {
                FriendList = list;
                G.GameEventSystem.TriggerEvent(new GeFriendScoreLoaded { IsSuccess = true });
            }, error => G.GameEventSystem.TriggerEvent(new GeFriendScoreLoaded { IsSuccess = false }));
        }

        public static void TryUpdateMyScore()
        {
            G.Fm.TryUpdateScore(G.MainContext.GetScoreToInt(), null);
        }

        /// <summary>
        /// Shares a random text of the type with a link to the store page, connecting first when
        /// needed; onResult tells whether the share went through.
        /// </summary>
        public static void TryShare(SNSShareType type, Action<bool> onResult)
        {
            // With no share text for the type, onResult gets false at once and no connection is
            // attempted.
            var data = SNSShareData.Table.PickRandom(type);
            if (data == null)
            {
                onResult(false);
                return;
            }

            // The link is the Apple store page on iOS and the Google store page on every other
            // platform. An empty photo url becomes a null Uri.
            Action share = () => G.Fm.TryShare(ToUri(G.IsIOS ? GameConst.Data.AppleAppStoreUrl : GameConst.Data.GoogleAppStoreUrl),
                G.StringBag.Translate(data.Title), G.StringBag.Translate(data.Desc), ToUri(data.PhotoUrl), isSuccess =>
                {
                    if (isSuccess)
                    {
                        PayShareReward(type);
                    }
                    onResult(isSuccess);
                });

            // When not connected, the share runs as TryConnect's onConnect, and a connect error
            // reports false.
            if (IsConnected)
                share();
            else
                TryConnect(share, error => onResult(false));
        }

        private static void PayShareReward(SNSShareType type)
        {
            int gem;
            // The gem reward needs a positive table entry for the type. The first Asset share pays
            // it and sets the flag, and later Asset shares pay nothing.
            if (!(type == SNSShareType.Asset && G.MainContext.IsAssetShareRewarded) &&
                GameConst.Data.SNSShareRewardGemCountTable.TryGetValue(type, out gem) && gem > 0)
            {
                G.MainContext.IncGem(gem, false, MoneyChangeReason.SNSShare);
            }
            // The flag is set even when no gems were paid, so an Asset share can be rewarded only
            // before its first success.
            if (type == SNSShareType.Asset)
            {
                G.MainContext.IsAssetShareRewarded = true;
            }
            // The share counters and the achievement rise on every successful share, whether or
            // not gems were paid.
            G.MainContext.IncTotalSnsShare();
            G.MainContext.IncAchievementValue(AchievementType.SNSShare);
            G.MainContext.Save();
        }

        private static Uri ToUri(string url)
        {
            // An empty or null url gives null. A string that is not an absolute URI makes new Uri
            // throw.
            return string.IsNullOrEmpty(url) ? null : new Uri(url);
        }
    }
}
