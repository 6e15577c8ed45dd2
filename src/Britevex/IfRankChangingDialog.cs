/*
 * Shows the player and a friend side by side with names and profile photos, and offers a share
 * button that shows its gem reward. SetUser fills both sides and decides whether sharing is
 * allowed. Profile photos that arrive later replace the sprites through the photo-loaded event. A
 * successful share stores the reward time and closes the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Britevex
{
    public class IfRankChangingDialog : UiDialog
    {
        private string myId;
        private Image myImage;
        private TextLocalizer myName;

        private string friendId;
        private Image friendImage;
        private TextLocalizer friendName;

        private Button shareButton;
        private DateTime utcRewardTime;

        protected override void Awake()
        {
            base.Awake();

            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);
            
            var gemText = transform.Find("ShareButton/GemImage/Text").GetComponent<TextLocalizer>();
            // If the table has no entry for this share type, the label reads "+0".
            int gemCount = 0;
            GameConst.Data.SNSShareRewardGemCountTable.TryGetValue(SNSShareType.RankOvertake
                , out gemCount);
            gemText.Text = string.Format("+{0}", gemCount);

            shareButton = transform.Find("ShareButton").GetComponent<Button>();
            shareButton.onClick.AddListener(OnClickShareButton);

            myName = transform.Find("User/NameText").GetComponent<TextLocalizer>();
            myImage = transform.Find("User/ProfileImage").GetComponent<Image>();

            friendName = transform.Find("Friend/NameText").GetComponent<TextLocalizer>();
            friendImage = transform.Find("Friend/ProfileImage").GetComponent<Image>();
        }

        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeProfilePhotoLoaded), OnGeProfilePhotoLoaded);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeProfilePhotoLoaded), OnGeProfilePhotoLoaded);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickShareButton()
        {
            // Both callbacks act only when the share succeeded: the first stores the reward time,
            // the second hides the dialog.
            var action = UiDialogAction<bool>.Create(
                this,
                (isSuccess) => {
                    if (isSuccess)
                        G.MainContext.RankRewardGiveTime = utcRewardTime.Ticks;
                },
                (isSuccess) => {
                    if (isSuccess)
                        Hide();
                }
            );
            
            FacebookHelper.TryShare(SNSShareType.RankOvertake, isSuccess =>
            {
                action.Call(isSuccess);
            });
        }

        private void OnGeProfilePhotoLoaded(GameEvent arg)
        {
            var e = arg as GeProfilePhotoLoaded;
            // Events for any other user id are ignored; a late photo replaces the sprite set in
            // SetUser.
            if (e.UserId == myId) {
                myImage.sprite = FacebookHelper.GetProfileSprite(e.UserId);
            } else if (e.UserId == friendId) {
                friendImage.sprite = FacebookHelper.GetProfileSprite(e.UserId);
            }
        }

        public void SetUser(User me, User friend)
        {
            myId = me.Id;
            myName.Text = me.Name;
            myImage.sprite = FacebookHelper.GetProfileSprite(myId);

            friendId = friend.Id;
            friendName.Text = friend.Name;
            friendImage.sprite = FacebookHelper.GetProfileSprite(friendId);

            utcRewardTime = DateTime.UtcNow;
            // Compares midnight today (UTC) with the stored ticks. A reward stored at 10:00 today
            // is later than today's midnight, so the button is disabled. Tomorrow's midnight is
            // later than the stored value, so the button is enabled again, which allows one reward
            // per UTC day.
            shareButton.interactable = utcRewardTime.Date.Ticks > G.MainContext.RankRewardGiveTime;
        }
        
    }
}
