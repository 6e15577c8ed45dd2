/*
 * Schedules device reminders from the current farm state. TrySendNotification walks every farmland
 * and converts build progress, customer timers, production and the single active buff into seconds
 * from now. It groups those delays by reminder type and sends them through SendNotification.
 * SendNotification picks the Android or iOS wrapper and mutes sound and vibration for reminders
 * due at night. The Android wrapper forwards each call to a Java notification class through
 * AndroidJavaClass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    public class AndroidLocalNotification
    {
        private static string fullClassName = "com.mogloogames.localnotification.UnityNotificationManager";
        private static string smallIcon = "ic_notification";
        /// <summary>
        /// Default background colour for reminders sent through the short overload.
        /// </summary>
        private static Color color = new Color(0.4f, 0.7529f, 0.2f);

        public static void SendNotification(int id, long delay, string title, string message, int badgeCount, bool isSilent = false)
        {
            // Silent mode turns off sound and vibration only; lights stay on, and no large icon is
            // passed.
            SendNotification(id, delay, title, message, badgeCount, color, !isSilent, !isSilent, true, string.Empty);
        }
        
        public static void SendNotification(int id, long delay, string title, string message, int badgeCount, Color32 bgColor, bool isSound = true, bool isVibrate = true, bool isLights = true, string bigIcon = "")
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(fullClassName))
            if (jc != null)
            {
                // The Java side takes milliseconds, so a 90-second delay becomes 90000.
                long delayTime = delay * 1000;
                // The colour is packed as 0xRRGGBB; for example, r=1, g=2, b=3 gives 65536 + 512 +
                // 3 = 66051, which is 0x010203.
                jc.CallStatic("SetNotification", new object[] { id, delayTime, title, message, message, badgeCount, (isSound ? 1 : 0), (isVibrate ? 1 : 0), (isLights ? 1 : 0), bigIcon, smallIcon, (bgColor.r << 16) + (bgColor.g << 8) + bgColor.b });
            }
        }

        public static void CancelNotification(int id)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(fullClassName))
            if (jc != null)
            {
                jc.CallStatic("CancelNotification", new object[] { id });
            }
        }

        public static void CancelAllNotification()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(fullClassName))
            if (jc != null)
            {
                jc.CallStatic("CancelAllNotification", new object[] { });
            }
        }

        public static void ClearLocalNotification(int id)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(fullClassName))
            if (jc != null)
            {
                jc.CallStatic("ClearLocalNotification", new object[] { id });
            }
        }

        public static void ClearAllNotification()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(fullClassName))
            if (jc != null)
            {
                jc.CallStatic("ClearLocalNotifications", new object[] { });
            }
        }

        public static void ClearBadgeCount()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(fullClassName))
            if (jc != null)
            {
                jc.CallStatic("ClearBadgeCount", new object[] { });
            }
        }
    }

    public class IOSLocalNotification
    {
        public static void SendNotification(long delay, string title, string message, int badgeCount, bool isSilent = false)
        {
            var notification = new UnityEngine.iOS.LocalNotification();
            notification.fireDate = DateTime.Now.AddSeconds(delay);
            notification.alertTitle = title;
            notification.alertBody = message;
            notification.applicationIconBadgeNumber = badgeCount;
            if (!isSilent)
            {
                notification.soundName = UnityEngine.iOS.LocalNotification.defaultSoundName;
            }
            UnityEngine.iOS.NotificationServices.ScheduleLocalNotification(notification);
        }

        public static void CancelAllNotification()
        {
            UnityEngine.iOS.NotificationServices.CancelAllLocalNotifications();
        }

        public static void ClearAllNotification()
        {
            UnityEngine.iOS.NotificationServices.ClearLocalNotifications();
        }

        public static void ClearBadgeCount()
        {
            // iOS has no direct call for the badge: a silent notification shown now with a badge
            // number of -1 clears it.
            var notification = new UnityEngine.iOS.LocalNotification();
            notification.applicationIconBadgeNumber = -1;
            UnityEngine.iOS.NotificationServices.PresentLocalNotificationNow(notification);
        }
    }

    public class LocalNotificationManager
    {
        public enum Type
        {
            BuffExpire,
            DeBuffExpire,
            BuildComplete,
            RegulerCustomerAppear,
            StorageFull,
            Spoil
        }


        public struct Entity
        {
            public Type type;
            public float FireTime;
        }

        /// <summary>
        /// Read once when the type is first used, and used as the title of every reminder that
        /// carries text.
        /// </summary>
        private static string title = Application.productName;


        public void TrySendNotification()
        {
            // Nothing is scheduled during a forced quit.
            if (G.IsForcedQuit) return;

            // Converts a remaining time measured at normal speed into real seconds, for a buff
            // that changes the speed during its remaining applyTime seconds. At scale 2 with time
            // 100 and applyTime 30, the buff does 60 of the work in 30 seconds, so the result is
            // 40 + 30 = 70; time 20 at scale 2 gives 10. Scale 0 stops progress for the buff's
            // duration, so that duration is added.
            var calcTime = new System.Func<float, float, float, float>((time, applyTime, timeScale) =>
            {
                if (timeScale == 1f)
                {
                    return time;
                }
                else if (timeScale == 0f)
                {
                    return time + applyTime;
                }
                else
                {
                    return time > applyTime * timeScale ? ((time - applyTime * timeScale) + applyTime) : (time / timeScale);
                }
            });

            // Collects delays in whole seconds per reminder type, so several farmlands can add to
            // the same type.
            var notifyTable = new Dictionary<Type, List<int>>();
            var addNotifyTable = new System.Action<Type, int>((type, time) =>
            {
                List<int> list;
                if (notifyTable.TryGetValue(type, out list))
                {
                    list.Add(time);
                }
                else
                {
                    notifyTable.Add(type, new List<int>() {time});
                }
            });

            // One buff is read once and applied to every farmland.
            var buff = G.MainContext.GetBuff();
            var now = DateTime.UtcNow;

            var farmlandList = G.MainContext.GetFarmlandList();
            for (int i = 0; i < farmlandList.Count; ++i)
            {
                var farmland = farmlandList[i];
                var farmlandData = farmland.FarmlandData;
                var farmlandLevel = farmland.CurrentLevel;
                var workData = farmland.GetWorkData();


                // build/upgrade
                float buildTime = 0f;
                if (workData.IsBuildOrUpgradeState)
                {
                    int buildSecond = GameCalculator.CalcFarmlandBuildSecond(farmlandData, farmland.BuildLevel);
                    // Seconds left on the current build or upgrade. It stays 0 when nothing is
                    // being built, and it is added in front of the later timers.
                    buildTime = buildSecond - workData.BuildTimeSpanSecond;
                }

                if (buildTime > 0f)
                {
                    addNotifyTable(Type.BuildComplete, Mathf.FloorToInt(buildTime));
                }


                // appear/disappear
                float customerTime = 0f;
                // Customer timing is buildTime plus the appear countdown, scaled only by a
                // CustomerAppearRate buff. The disappear countdown is added when a regular
                // customer is already present. For example, build 60 and appear 100 with no buff
                // or customer gives 160.
                float appearTime = farmland.RemainCustomerAppearSecond;
                if (buff.IsActive && buff.Data.Type == BuffType.CustomerAppearRate)
                {
                    appearTime = calcTime(appearTime, buff.RemainTime, buff.Data.F0);
                }

                if (farmland.GetRegularCustomer().IsAppear)
                {
                    appearTime += farmland.RemainCustomerDisappearSecond;
                }

                customerTime += buildTime;
                customerTime += appearTime;

                if (customerTime > 0f)
                {
                    addNotifyTable(Type.RegulerCustomerAppear, Mathf.FloorToInt(customerTime));
                }


                // storage empty
                float productTime = 0f;
                if (farmland.GetWarehouse().CurrentCount == 0)
                {
                    float productSecond = GameCalculator.CalcProductSecond(farmlandData, farmlandLevel);
                    float remainTime = productSecond - workData.ProductTimeSpanSecond;

                    if (buff.IsActive)
                    {
                        float timeScale = 1f;
                        if (buff.Data.Type == BuffType.Tap)
                        {
                            timeScale = 1f + GameConst.Data.TappingReduceSecond * (1 / buff.Data.F1);
                        }
                        else if (buff.Data.Type == BuffType.ProductSpeed)
                        {
                            timeScale = buff.Data.F0;
                        }

                        remainTime = calcTime(remainTime, buff.RemainTime, timeScale);
                    }

                    productTime += buildTime;
                    productTime += remainTime;
                }


                // storage full
                float fullTime = 0f;
                // Skipped when the warehouse is already full, which leaves fullTime at 0, so no
                // StorageFull reminder is added for this farmland.
                if (farmland.GetWarehouse().IsFull == false)
                {
                    int storageSize = GameCalculator.CalcStorageSize(farmlandData, farmlandLevel);
                    int productAmount = GameCalculator.CalcProductAmount(farmlandData, farmlandLevel);

                    float productSecond = GameCalculator.CalcProductSecond(farmlandData, farmlandLevel);
                    // The time to fill is the rest of the current cycle plus one full cycle for
                    // each further batch needed. With size 10, count 3, amount 2, cycle 60 and 20
                    // seconds elapsed, ceil(7/2) = 4 batches, so the result is 40 + 60 * 3 = 220
                    // seconds.
                    float remainTime = (productSecond - workData.ProductTimeSpanSecond) + (productSecond * ((Mathf.CeilToInt((float)(storageSize - farmland.GetWarehouse().CurrentCount) / productAmount)) - 1));


                    if (buff.IsActive)
                    {
                        float timeScale = 1f;
                        // A Tap buff speeds production by 1 + TappingReduceSecond / F1, and a
                        // ProductSpeed buff uses F0 directly. Any other buff leaves the scale at
                        // 1, for which calcTime returns the time unchanged.
                        if (buff.Data.Type == BuffType.Tap)
                        {
                            timeScale = 1f + GameConst.Data.TappingReduceSecond * (1f / buff.Data.F1);
                        }
                        else if (buff.Data.Type == BuffType.ProductSpeed)
                        {
                            timeScale = buff.Data.F0;
                        }

                        remainTime = calcTime(remainTime, buff.RemainTime, timeScale);
                    }

                    fullTime += buildTime;
                    fullTime += remainTime;
                }

                if (fullTime > 0f)
                {
                    addNotifyTable(Type.StorageFull, Mathf.FloorToInt(fullTime));
                }
            }


            // buff/debuff expire
            if (buff.IsActive && buff.RemainTime > 0f)
            {
                // A positive remaining buff time adds one reminder for the buff's end, labelled by
                // whether it is a debuff.
                addNotifyTable(buff.IsDebuff ? Type.DeBuffExpire : Type.BuffExpire, Mathf.FloorToInt(buff.RemainTime));
            }


            // send notification
            foreach (var pair in notifyTable)
            {
                var type = pair.Key;
                var list = pair.Value;

                string platformString = string.Empty;
                if (G.IsAndroid)
                {
                    platformString = "AOS";
                }
                else if (G.IsIOS)
                {
                    platformString = "IOS";
                }

                // Platforms other than Android and iOS get no platform string, so every type is
                // skipped there.
                if (string.IsNullOrEmpty(platformString))
                {
                    continue;
                }

                // The message key combines the platform and the type name, for example
                // #sb(Notification AOS StorageFull).
                var message = G.StringBag.Translate(string.Format("#sb(Notification {0} {1})", platformString, type.ToString()));

                switch (type)
                {
                    // BuffExpire, DeBuffExpire, RegulerCustomerAppear and Spoil collect delays but
                    // schedule nothing here, so only StorageFull and BuildComplete reminders are
                    // sent.
                    case Type.BuffExpire:
                    case Type.DeBuffExpire:
                    case Type.RegulerCustomerAppear:
                    case Type.Spoil:
                        break;

                    case Type.StorageFull:
                        // Delays are sorted ascending and all share the type's id. Each gets badge
                        // i + 1, and only the latest one carries text. For delays [300, 120], the
                        // code sends 120 s with empty text and badge 1, then 300 s with the title,
                        // message and badge 2.
                        list.Sort();

                        for (int i = 0; i < list.Count; i++)
                        {
                            bool isLast = i == (list.Count - 1);
                            if (isLast)
                            {
                                SendNotification((int) type, list[i], title, message, i + 1);
                            }
                            else
                            {
                                SendNotification((int) type, list[i], string.Empty, string.Empty, i + 1);
                            }
                        }

                        break;

                    default:
                        // Each BuildComplete delay is sent with badge count 0 and the shared type
                        // id.
                        foreach (var second in list)
                        {
                            SendNotification((int) type, second, title, message);
                        }

                        break;
                }
            }
        }

        public void SendNotification(int id, long delay, string title, string message, int badgeCount = 0)
        {
            // Uses local time so the quiet-hours check follows the device clock.
            DateTime expireTime = DateTime.Now.AddSeconds(delay);

            // Hours 22 to 23 and 0 to 8 count as night, so a reminder due at 08:59 is silent and
            // one due at 09:00 is not. At 21:30, a 3600 s delay lands at 22:30, which is silent.
            bool isSilentMode = expireTime.Hour >= 22 || expireTime.Hour <= 8;

            if (G.IsAndroid)
            {
                // The reminder type doubles as the Android notification id, and the badge count is
                // passed along with it.
                AndroidLocalNotification.SendNotification(id, delay, title, message, badgeCount, isSilentMode);
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.SendNotification(delay, title, message, badgeCount, isSilentMode);
            }
        }

        public void CancelAllNotification()
        {
            if (G.IsAndroid)
            {
                AndroidLocalNotification.CancelAllNotification();
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.CancelAllNotification();
            }
        }

        public void ClearAllNotification()
        {
            if (G.IsAndroid)
            {
                AndroidLocalNotification.ClearAllNotification();
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.ClearAllNotification();
            }
        }

        public void ClearBadgeCount()
        {
            if (G.IsAndroid)
            {
                AndroidLocalNotification.ClearBadgeCount();
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.ClearBadgeCount();
            }
        }
    }
}
