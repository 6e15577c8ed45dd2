using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfUserDialog : UiDialog
    {
        private TextLocalizer netWorthText;
        private TextLocalizer portpolioText;
        private TextLocalizer maxLevelText;
        private TextLocalizer achieveMaxLevelText;
        private TextLocalizer totalSaleText;
        private TextLocalizer totalTappingText;
        private TextLocalizer totalJackpotText;
        private TextLocalizer guestVisitsText;
        private Button shareButton;
        private TextLocalizer shareRewardGemText;
        private GameObject shareReward;
        private Button languagesButton;
        private TextLocalizer languagesText;
        private Button soundButton;
        private TextLocalizer soundText;
        private Button saveButton;
        private Button loadButton;
        private Button signInOutButton;
        private TextLocalizer signInOutText;
        private Button gameResetButton;
        private Button helpButton;
        private Button officialPageButton;

        protected override void Awake()
        {
            base.Awake();

            {
                var closeButton = transform.Find("CloseButton").GetComponent<Button>();
                closeButton.onClick.AddListener(OnClickCloseButton);
            }

            {
                shareButton = transform.Find("Report/ShareButton").GetComponent<Button>();
                shareButton.onClick.AddListener(OnClickShareButton);
            }

            netWorthText = transform.Find("Report/NetWorthText").GetComponent<TextLocalizer>();
            portpolioText = transform.Find("Report/PortpolioText").GetComponent<TextLocalizer>();
            maxLevelText = transform.Find("Report/MaxLevelText").GetComponent<TextLocalizer>();
            achieveMaxLevelText = transform.Find("Report/AchieveMaxLevelText").GetComponent<TextLocalizer>();
            totalSaleText = transform.Find("Report/TotalSaleText").GetComponent<TextLocalizer>();
            totalTappingText = transform.Find("Report/TotalTappingText").GetComponent<TextLocalizer>();
            totalJackpotText = transform.Find("Report/TotalJackpotText").GetComponent<TextLocalizer>();
            guestVisitsText = transform.Find("Report/GuestVisitsText").GetComponent<TextLocalizer>();
            shareReward = transform.Find("Report/ShareReward").gameObject;
            shareRewardGemText = transform.Find("Report/ShareReward/Gem").GetComponent<TextLocalizer>();

            {
                languagesButton = transform.Find("Config/LanguagesButton").GetComponent<Button>();
                languagesButton.onClick.AddListener(OnClickLanguagesButton);
                languagesText = languagesButton.transform.Find("Text").GetComponent<TextLocalizer>();
            }

            {
                soundButton = transform.Find("Config/SoundButton").GetComponent<Button>();
                soundButton.onClick.AddListener(OnClickSoundButton);
                soundText = soundButton.transform.Find("Text").GetComponent<TextLocalizer>();
            }

            {
                saveButton = transform.Find("Config/SaveButton").GetComponent<Button>();
                saveButton.onClick.AddListener(OnClickSaveButton);
            }

            {
                loadButton = transform.Find("Config/LoadButton").GetComponent<Button>();
                loadButton.onClick.AddListener(OnClickLoadButton);
            }

            {
                signInOutButton = transform.Find("Config/SignInOutButton").GetComponent<Button>();
                signInOutButton.onClick.AddListener(OnClickSignInOutButton);
                signInOutButton.gameObject.SetActive(G.IsAndroid);
                signInOutText = signInOutButton.transform.Find("Text").GetComponent<TextLocalizer>();
            }

            {
                gameResetButton = transform.Find("Config/GameResetButton").GetComponent<Button>();
                gameResetButton.onClick.AddListener(OnClickGameResetButton);
            }

            {
                helpButton = transform.Find("Config/HelpButton").GetComponent<Button>();
                helpButton.onClick.AddListener(OnClickHelpButton);
            }

            {
                officialPageButton = transform.Find("Config/OfficialPageButton").GetComponent<Button>();
                officialPageButton.onClick.AddListener(OnClickOfficialPageButton);
            }

            // version.
            {
                var versionText = transform.Find("VersionText").GetComponent<TextLocalizer>();
                versionText.Text = string.Format("Ver. {0}{1}", G.Version, G.IsRelease ? string.Empty : " Dev");
            }
        }

        private void OnEnable()
        {
            G.SocialManager.OnConnect += UpdateSignInOutText;
            G.SocialManager.OnDisconnect += UpdateSignInOutText;
        }

        private void OnDisable()
        {
            G.SocialManager.OnConnect -= UpdateSignInOutText;
            G.SocialManager.OnDisconnect -= UpdateSignInOutText;
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickShareButton()
        {
            // share.
            {
                var handler = UiDialogAction<bool>.Create(this, null, isSuccess =>
                {
                    if(isSuccess)
                    {
                        UpdateShareReward();
                    }
                });
                FacebookHelper.TryShare(SNSShareType.Asset, isSuccess => handler.Call(isSuccess));

                G.UiManager.HideModalAll();
            }

            // play button.
            {
                TweenHelper.PlayClick(shareButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickLanguagesButton()
        {
            G.UiManager.ShowModalPrefabByName("LanguageDialog", UiManager.ModalOption.BlackCurtain);

            // play button.
            {
                TweenHelper.PlayClick(languagesButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickSoundButton()
        {
            G.MainContext.IsMute = !G.MainContext.IsMute;
            G.SoundManager.SetVolume(G.MainContext.IsMute ? 0.0f : 1.0f);
            UpdateSoundText();

            // play button.
            {
                TweenHelper.PlayClick(soundButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickSaveButton()
        {
            {
                if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
                {
                    return;
                }
            }

            G.MainContext.CloudSave();

            // play button.
            {
                TweenHelper.PlayClick(saveButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickLoadButton()
        {
            {
                if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
                {
                    return;
                }
            }

            IfConfirmDialog.ShowConfirmDialog(
                "#sb(Warning)",
                "#sb(LoadMsg)",
                "#sb(OK)",
                () =>
                {
                    G.MainContext.CloudLoad();
                });

            // play button.
            {
                TweenHelper.PlayClick(loadButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickSignInOutButton()
        {
            {
                if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
                {
                    return;
                }
            }

            if (G.SocialManager.IsConnected)
            {
                G.SocialManager.TryDisconnect(isSuccess =>
                {
                    if(isSuccess)
                    {
                        G.GameEventSystem.TriggerEvent(new GeGameCenterConnectChanged() { IsLogin = false });
                    }
                });
            }
            else
            {
                G.SocialManager.TryConnect(isSuccess =>
                {
                    if (isSuccess)
                    {
                        G.GameEventSystem.TriggerEvent(new GeGameCenterConnectChanged() { IsLogin = true });
                    }
                });
            }

            // play button.
            {
                TweenHelper.PlayClick(signInOutButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickGameResetButton()
        {
            G.UiManager.ShowModalPrefabByName("GameResetDialog", UiManager.ModalOption.BlackCurtain);

            // play button.
            {
                TweenHelper.PlayClick(gameResetButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickHelpButton()
        {
            G.UiManager.ShowModalPrefabByName("HelpDialog", UiManager.ModalOption.BlackCurtain);

            // play button.
            {
                TweenHelper.PlayClick(helpButton);
                G.SoundManager.Play("button");
            }
        }

        private void OnClickOfficialPageButton()
        {
            if(G.IsAndroid)
            {
                if(IsInstalledFacebookApp())
                {
                    Application.OpenURL(GameConst.Data.FacebookPageAppUrl);
                }
                else
                {
                    Application.OpenURL(GameConst.Data.FacebookPageUrl);
                }
            }
            else
            {
                Application.OpenURL(GameConst.Data.FacebookPageUrl);
            }
        }

        private bool IsInstalledFacebookApp()
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            using (AndroidJavaClass javaClass = new AndroidJavaClass("com.mogloogames.util.Util"))
            {
                if (javaClass == null)
                {
                    return false;
                }
                return javaClass.CallStatic<bool>("IsInstalled", GameConst.Data.FacebookPackageName);
            }
#else
            return false;
#endif
        }

        private void UpdateSoundText()
        {
            soundText.Text = G.MainContext.IsMute ? "#sb(OFF)" : "#sb(ON)";
        }

        private void UpdateSignInOutText()
        {
            signInOutText.Text = G.SocialManager.IsConnected ? "#sb(SignOut)" : "#sb(SignIn)";
        }

        private void UpdateShareReward()
        {
            int gem;
            GameConst.Data.SNSShareRewardGemCountTable.TryGetValue(SNSShareType.Asset, out gem);
            shareRewardGemText.Text = gem.ToString();

            shareReward.SetActive(!G.MainContext.IsAssetShareRewarded);
        }

        private string GetLanguageText()
        {
            switch (G.MainContext.Language)
            {
                case Language.English: { return "English"; }
                case Language.Korean: { return "한국어"; }
                case Language.German: { return "Deutsch"; }
                case Language.Spanish: { return "Español"; }
                case Language.French: { return "Français"; }
                case Language.Italian: { return "Italiano"; }
                case Language.Dutch: { return "Nederlands"; }
                case Language.Portuguese: { return "Português"; }
                case Language.Turkish: { return "Türkçe"; }
                case Language.Indonesian: { return "Bahasa Indonesia"; }
                case Language.Russian: { return "Русский"; }
                case Language.ChineseSimplified: { return "中文简体"; }
                case Language.ChineseTraditional: { return "中文繁體"; }
                case Language.Japanese: { return "日本語"; }
                case Language.Arabic: { return "العربية"; }
                case Language.Thai: { return "ภาษาไทย"; }
                default: { return "Unknown"; }
            }
        }

        public void Setup()
        {
            // report.
            {
                netWorthText.Text = G.MainContext.GetMyAssetToString();

                int portpolio = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.FramlandBuild));
                portpolioText.Text = string.Format("{0:N0}", portpolio);

                int maxLevel = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.FramlandLevel));
                maxLevelText.Text = G.StringBag.TranslateFormat("#sb(Level_d)", maxLevel);

                int achevieMaxLevel = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.MaxLevel));
                achieveMaxLevelText.Text = string.Format("{0:N0}", achevieMaxLevel);

                int totalSale = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.Sell));
                totalSaleText.Text = string.Format("{0:N0}", totalSale);

                int totalTapping = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.Tap));
                totalTappingText.Text = string.Format("{0:N0}", totalTapping);

                int totalJackpot = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.Jackpot));
                totalJackpotText.Text = string.Format("{0:N0}", totalJackpot);

                int guestVisits = decimal.ToInt32(G.MainContext.GetAchievementValue(AchievementType.CustomerAppear));
                guestVisitsText.Text = string.Format("{0:N0}", guestVisits);
            }

            languagesText.Text = GetLanguageText();
            UpdateSoundText();
            UpdateSignInOutText();
            UpdateShareReward();
        }
    }
}
