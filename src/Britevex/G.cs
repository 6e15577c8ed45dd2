/*
 * Holds the game-wide registry that every other script reaches through G. Its static constructor
 * runs on the first access to any member. It attaches the loggers and builds the plain service
 * objects. It then puts each MonoBehaviour service on its own child GameObject under a persistent
 * "BaseSystem" object. Short aliases (Ac, Esm, Im, Fm, Um, Rm) read and write the same backing
 * fields as the full-name properties, and the build flags forward to BuildConfig. The constructor
 * creates Unity objects, so the first touch of G has to happen where Unity allows object creation.
 */
using System;
using UnityEngine;
using Common.Logging;
using System.Diagnostics;

namespace Britevex {
    public static class G {
        public static string Version {
            get {
                return Application.version;
            }
        }

        #region ForcedQuit
        /// <summary>
        /// True whenever ForcedQuitMessage is non-empty; setting the message to null or an empty
        /// string turns it off again.
        /// </summary>
        public static bool IsForcedQuit {
            get {
                return !string.IsNullOrEmpty(ForcedQuitMessage);
            }
        }
        public static string ForcedQuitMessage {
            get;
            set;
        }
        #endregion

        #region SceneObject
        /// <summary>
        /// Changed only through SetActiveScene; it stays null until a scene registers itself.
        /// </summary>
        public static SceneObject ActiveSceneObject {
            get;
            private set;
        }

        public static void SetActiveScene(SceneObject so) {
            ActiveSceneObject = so;
        }
        /// <summary>
        /// Reads through ActiveSceneObject, so it throws NullReferenceException until
        /// SetActiveScene has been called with a scene object.
        /// </summary>
        public static UiManager UiManager {
            get {
                return ActiveSceneObject.UiManager;
            }
        }
        #endregion

        #region Service
        public static string GooglePlay_ProjectId = "YOUR_GOOGLE_PLAY_PROJECT_ID";
        public static string GooglePlay_ProjectNumber = "YOUR_GOOGLE_PLAY_PROJECT_NUMBER";
        public static string GooglePlay_PushServiceApiKey = "YOUR_PUSH_SERVICE_API_KEY";

        public static string RankingServerUrl = "http://ranking.example";
        public static string VersionInfoUrl = "http://version.example/api/version";
        public static string ActLogServerUrl = "http://actlog.example/api/actlog";
        #endregion

		#region Billing
		public static string BillingServerValidateReceiptUri = "http://billing.example/api/receipt";
		public static string BillingServerTouchUri = "http://billing.example/api/touch";
		#endregion
        #region Logging
        /// <summary>
        /// These readonly fields are assigned once, in the static constructor, and never change
        /// afterwards.
        /// </summary>
        private static readonly ActLogManager actLogManager;
        public static ActLogManager ActLogManager {
            get {
                return actLogManager;
            }
        }

        private static readonly UnityDebugLogger unityLogger;
        public static UnityDebugLogger UnityLogger {
            get {
                return unityLogger;
            }
        }

        /// <summary>
        /// Stays null in release builds because the constructor creates the file logger only when
        /// IsRelease is false.
        /// </summary>
        private static readonly WinFileLogger fileLogger;
        public static WinFileLogger FileLogger {
            get {
                return fileLogger;
            }
        }

        private static readonly ActLogger actLogger;
        public static ActLogger ActLogger {
            get {
                return actLogger;
            }
        }
        #endregion

        #region System
        private static readonly ILog logger;

        /// <summary>
        /// Plain objects created by the static constructor rather than components, so they do not
        /// depend on any GameObject.
        /// </summary>
        private static readonly LocalStorage localStorage;
        public static LocalStorage LocalStorage {
            get {
                return localStorage;
            }
        }

        private static readonly ConfigSystem configSystem;
        public static ConfigSystem ConfigSystem {
            get {
                return configSystem;
            }
        }

        private static readonly StringBag stringBag;
        public static StringBag StringBag {
            get {
                return stringBag;
            }
        }

        private static readonly MainContext mainContext;
        public static MainContext MainContext {
            get {
                return mainContext;
            }
        }

        private static readonly ResourceManager resourceManager;
        public static ResourceManager ResourceManager {
            get {
                return resourceManager;
            }
        }
        #endregion

        #region Manager
        private static readonly LocalNotificationManager localNotificationManager;
        public static LocalNotificationManager LocalNotificationManager {
            get {
                return localNotificationManager;
            }
        }

        private static readonly SocialManager socialManager;
        public static SocialManager SocialManager {
            get {
                return socialManager;
            }
        }

        private static readonly GameEventSystem gameEventSystem;
        public static GameEventSystem GameEventSystem {
            get {
                return gameEventSystem;
            }
        }

        private static readonly SoundManager soundManager;
        public static SoundManager SoundManager {
            get {
                return soundManager;
            }
        }
        #endregion

        #region ApplicationComponent and its singleon instances
        /// <summary>
        /// Unlike the readonly services, these fields have public setters: the constructor fills
        /// them, but any caller may replace them later.
        /// </summary>
        private static ApplicationComponent applicationComponent;
        public static ApplicationComponent ApplicationComponent {
            get {
                return applicationComponent;
            }
            set {
                applicationComponent = value;
            }
        }
        /// <summary>
        /// Shares applicationComponent with ApplicationComponent, so setting either one changes
        /// both.
        /// </summary>
        public static ApplicationComponent Ac {
            get {
                return applicationComponent;
            }
            set {
                applicationComponent = value;
            }
        } 

        private static ExternalServiceManager externalServiceManager;
        public static ExternalServiceManager ExternalServiceManager {
            get {
                return externalServiceManager;
            }
            set {
                externalServiceManager = value;
            }
        }
        /// <summary>
        /// Alias of ExternalServiceManager that uses the same field.
        /// </summary>
        public static ExternalServiceManager Esm {
            get {
                return externalServiceManager;
            }
            set {
                externalServiceManager = value;
            }
        }

        private static AppsFlyerTrackerCallbacks appsFlyerTrackerCallbacks;
        public static AppsFlyerTrackerCallbacks AppsFlyerTrackerCallbacks {
            get {
                return appsFlyerTrackerCallbacks;
            }
            set {
                appsFlyerTrackerCallbacks = value;
            }
        }

		private static IapManager iapManager;
		public static IapManager IapManager {
			get {
				return iapManager;
			}
			set {
				iapManager = value;
			}
		}
		/// <summary>
		/// Alias of IapManager that uses the same field.
		/// </summary>
		public static IapManager Im {
			get {
				return iapManager;
			}
			set {
				iapManager = value;
			}
        }
        
        private static FacebookManager facebookManager;
        public static FacebookManager FacebookManager {
            get {
                return facebookManager;
            }
            set {
                facebookManager = value;
            }
        }
        /// <summary>
        /// Alias of FacebookManager that uses the same field; FacebookManager reaches G.Ac and
        /// G.IsIOS the same way.
        /// </summary>
        public static FacebookManager Fm {
            get {
                return facebookManager;
            }
            set {
                facebookManager = value;
            }
		}

		private static UpdateManager updateManager;
		public static UpdateManager UpdateManager {
			get {
				return updateManager;
			}
			set {
				updateManager = value;
			}
		}
		/// <summary>
		/// Alias of UpdateManager that uses the same field.
		/// </summary>
		public static UpdateManager Um {
			get {
				return updateManager;
			}
			set {
				updateManager = value;
			}
		}

        private static RankingManager rankingManager;
        public static RankingManager RankingManager {
            get {
                return rankingManager;
            }
            set {
                rankingManager = value;
            }
        }
        /// <summary>
        /// Alias of RankingManager that uses the same field.
        /// </summary>
        public static RankingManager Rm {
            get {
                return rankingManager;
            }
            set {
                rankingManager = value;
            }
        }
        #endregion

        #region Build
        /// <summary>
        /// Each build flag simply returns the matching BuildConfig value.
        /// </summary>
        public static bool IsAndroid {
            get {
                return BuildConfig.IsAndroid;
            }
        }
        public static bool IsIOS {
            get {
                return BuildConfig.IsIOS;
            }

        }
        public static bool IsWindows {
            get {
                return BuildConfig.IsWindows;
            }
        }
        public static bool IsEditor {
            get {
                return BuildConfig.IsEditor;
            }
        }
        public static bool IsLocal {
            get {
                return BuildConfig.IsLocal;
            }
        }
        public static bool IsRelease {
            get {
                return BuildConfig.IsRelease;
            }
        }
        public static bool IsDebug {
            get {
                return BuildConfig.IsDebug;
            }
        }
        public static bool IsAppSolid {
            get {
                return BuildConfig.IsAppSolid;
            }
        }
        #endregion

        #region Static Constructor
        /// <summary>
        /// Loggers are attached first so that everything created afterwards can log. The Unity
        /// console logger is always attached, and the file logger only outside release builds.
        /// </summary>
        static G() {
            unityLogger = new UnityDebugLogger(Common.Logging.LogLevel.All, false);
            unityLogger.Attach();

            if (!IsRelease) {
                // Builds a file name of the form sm_{UTC time as yyyyMMddHHmmss}_{process id}.txt
                // under DataPath; the process id keeps two runs in the same second apart.
                var path = string.Format("{0}/sm_{1}_{2}.txt",
                    DataPath, DateTime.UtcNow.ToString("yyyyMMddHHmmss"), Process.GetCurrentProcess().Id);
                fileLogger = new WinFileLogger(path, Common.Logging.LogLevel.All);
                fileLogger.Attach();
            }

            actLogger = new ActLogger();
            actLogger.Attach();

            logger = new LogSource("G");

            localStorage = new LocalStorage();

            configSystem = new ConfigSystem();

            stringBag = new StringBag();

            mainContext = new MainContext(new LogSource("MainContext"));

            gameEventSystem = new GameEventSystem();

            resourceManager = new ResourceManager();

            localNotificationManager = new LocalNotificationManager();

            // Reuses an existing object named "BaseSystem" if one is present. Only a newly created
            // one is marked DontDestroyOnLoad here, which keeps the services alive across scene
            // loads.
            var baseSystem = GameObject.Find("BaseSystem");
            if (baseSystem == null) {
                baseSystem = new GameObject("BaseSystem");
                UnityEngine.Object.DontDestroyOnLoad(baseSystem);
            }

            // The order matters. Unity runs Awake inside AddComponent, so a component that reads G
            // from Awake sees only the fields assigned on earlier lines, and Start runs later,
            // when all of them are set.
            actLogManager = AddBaseSystem<ActLogManager>("ActLogManager", baseSystem);
            soundManager = AddBaseSystem<SoundManager>("SoundManager", baseSystem);
            applicationComponent = AddBaseSystem<ApplicationComponent>("ApplicationComponent", baseSystem);
			iapManager = AddBaseSystem<IapManager>("IapManager", baseSystem);
            externalServiceManager = AddBaseSystem<ExternalServiceManager>("ExternalServiceManager", baseSystem);
            appsFlyerTrackerCallbacks = AddBaseSystem<AppsFlyerTrackerCallbacks>("AppsFlyerTrackerCallbacks", baseSystem);
            socialManager = AddBaseSystem<SocialManager>("SocialManager", baseSystem);
            facebookManager = AddBaseSystem<FacebookManager>("FacebookManager", baseSystem);
			updateManager = AddBaseSystem<UpdateManager>("UpdateManager", baseSystem);
            rankingManager = AddBaseSystem<RankingManager>("RankingManager", baseSystem);

            // Every font texture rebuild raises a GeFontTextureRebuilt event through
            // gameEventSystem. The handler is never removed, so it lasts as long as the app.
            Font.textureRebuilt += font => gameEventSystem.TriggerEvent(new GeFontTextureRebuilt());
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Creates a new child object every time it is called. With a null parent the object stays
        /// at the scene root.
        /// </summary>
        private static T AddBaseSystem<T>(string name, GameObject parent) where T: Component {
            var go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Unity's persistent data folder; the debug log files are written here.
        /// </summary>
        public static string DataPath {
            get {
                return Application.persistentDataPath;
            }
        }
        #endregion
    }
}
