/*
 * Handles app-wide concerns from one MonoBehaviour. It routes Unity log messages to a
 * Common.Logging logger, caps the frame rate and keeps the screen awake. Every frame it flushes
 * G's loggers and raises an escape event when Escape is released on Android or in the Windows
 * editor. On pause it queues local notifications and, in GameScene, saves state and pending logs;
 * on resume it clears notifications and reloads that state.
 */
using System;
using Common.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Britevex
{
    public class ApplicationComponent : MonoBehaviour
    {
        static readonly ILog logger = LogManager.GetLogger("Application");

        /// <summary>
        /// Read on each access by scene name and compared with the active scene's build index, so
        /// saving and loading happen only in the game scene.
        /// </summary>
        static int gameSceneIndex { get { return SceneManager.GetSceneByName("GameScene").buildIndex; } }

        protected void OnEnable()
        {
            // Paired with the removal in OnDisable, so enabling again does not register the
            // handler twice.
            Application.logMessageReceived += HandleLog;
        }

        protected void OnDisable()
        {
            Application.logMessageReceived -= HandleLog;
        }

        void Start()
        {
            Application.targetFrameRate = 30;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        void Update()
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (!G.IsForcedQuit && Input.GetKeyUp(KeyCode.Escape))
                {
                    G.GameEventSystem.TriggerEvent(new GeClickedEscape());
                }
            }

            if (G.UnityLogger != null)
            {
                G.UnityLogger.Flush();
            }

            if (G.FileLogger != null)
            {
                G.FileLogger.Flush();
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus) // App -> Background?
            {
                G.LocalNotificationManager.ClearBadgeCount();

                G.LocalNotificationManager.TrySendNotification();

                if (SceneManager.GetActiveScene().buildIndex == gameSceneIndex)
                {
                    G.MainContext.Save();
                    G.ActLogManager.PengingLogAllSave();
                }
            }
            else // App -> Foreground?
            {
                // Returning to the foreground cancels scheduled notifications and removes
                // delivered ones before state is reloaded.
                G.LocalNotificationManager.CancelAllNotification();
                G.LocalNotificationManager.ClearAllNotification();
                G.LocalNotificationManager.ClearBadgeCount();

                if (SceneManager.GetActiveScene().buildIndex == gameSceneIndex)
                {
                    G.MainContext.Load(false);
                }
            }
        }

        void OnApplicationQuit()
        {
            if (G.FileLogger != null)
            {
                G.FileLogger.Detach();
            }
        }

        void HandleLog(string logString, string stackTrace, LogType type)
        {
            // Forwarding is skipped while G.UnityLogger reports IsInLogging. Exceptions that
            // GameConst.Data.IsHandledException accepts are not logged as fatal.
            if (G.UnityLogger == null || !G.UnityLogger.IsInLogging)
            {
                switch (type)
                {
                    case LogType.Log:
                        logger.Debug(logString);
                        break;
                    case LogType.Warning:
                        logger.Warn(logString + "\n" + stackTrace);
                        break;
                    case LogType.Assert:
                    case LogType.Error:
                        logger.Error(logString + "\n" + stackTrace);
                        break;
                    case LogType.Exception:
                        if (GameConst.Data.IsHandledException(logString)) break;
                        logger.Fatal(logString + "\n" + stackTrace);
                        break;
                }
            }

            // Every exception, whether handled or forwarded or not, overwrites G.ForcedQuitMessage
            // with its text and stack trace.
            if (type == LogType.Exception)
            {
                G.ForcedQuitMessage = string.Format("{0} {1}", logString, stackTrace);
            }
        }

        public bool AvailableInternet()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
