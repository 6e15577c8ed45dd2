/*
 * Wraps the Facebook SDK for Unity so the game can sign a player in, post and read friend scores,
 * fetch names and profile pictures, share links and send invites. Start initialises or activates
 * the SDK and, on iOS only, starts a coroutine that works through queued profile-picture requests
 * one at a time. TryConnect runs a read-permission login and then a publish-permission login, and
 * IsConnecting stops a second login or a disconnect from starting while one is pending. Every
 * Graph call needs a logged-in player and reports failures through onError. Failures also pass
 * through TryProcessError, which logs the player out on an OAuthException.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Common.Logging;
using Facebook.Unity;
using UnityEngine;
using System.Linq;
using DorteRia.PlayHop;

namespace Britevex {
    public class FacebookManager : MonoBehaviour {
        /// <summary>
        /// Assigned in Start, so it is null until Unity has called Start on this component; every
        /// method below logs through it.
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Pending iOS profile-picture requests: TryLoadProfileTexture fills it on iOS and
        /// TryLoadProfileTextureCoroutine dequeues one at a time, so each request waits for the
        /// previous download to finish.
        /// </summary>
        private Queue<LoadProfileTextureCtx> loadProfileTextureCtxQueue = new Queue<LoadProfileTextureCtx>(); 

        public bool IsConnected {
            get {
                return FB.IsLoggedIn;
            }
		}
		/// <summary>
		/// True only from the moment a LogInWith... call is issued until its callback runs; the
		/// callback clears it before doing anything else, so onConnect and onError always see it
		/// false.
		/// </summary>
		public bool IsConnecting { get; private set; }

        public string UserId {
            get {
                // Empty rather than null when there is no access token, so it can be put straight
                // into log messages.
                return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : string.Empty;
            }
        }
		#region Imple for MonoBehaviour
		void Start() {
            logger = new LogSource("Facebook");
            // When the SDK is already initialised only ActivateApp is needed; otherwise Init runs
            // first and ActivateApp waits for its callback.
            if (FB.IsInitialized) {
                FB.ActivateApp();
            } else {
                FB.Init(delegate() {
                    if (FB.IsInitialized) {
                        FB.ActivateApp();
                    } else {
                        logger.Error("Failed to Initialize the SDK");
                    }
				});
			}

			// The queue consumer exists only on iOS; on other platforms TryLoadProfileTexture
			// calls the Graph API directly and never enqueues.
			if (G.IsIOS)
				StartCoroutine (TryLoadProfileTextureCoroutine ());
        }
		#endregion

		/// <summary>
		/// Returns true once the login chain has been started, not when it finishes: onConnect
		/// arrives later from an SDK callback. A false return means a guard failed, and onError has
		/// already been called synchronously.
		/// </summary>
		public bool TryConnect(List<string> readPermission, List<string> publishPermission, Action onConnect, Action<string> onError = null) {
            if (!FB.IsInitialized) {
                if (onError != null) onError("FB is not initialized");
                return false;
            }

            if (!G.Ac.AvailableInternet()) {
                if (onError != null) onError("FB is not internet connected");
                return false;
            }

            if (IsConnecting) {
                if (onError != null) onError("FB is connecting");
                return false;
            }

            // Skips the dialog when the current token already holds every requested read
            // permission; with an empty list All is true, so an already logged-in player goes
            // straight on.
            Action<Action> LogInWithPermission = onLogin => {
                if (FB.IsLoggedIn) {
                    if (readPermission.All(rp => AccessToken.CurrentAccessToken.Permissions.Contains(rp))) {
                    	onLogin();
                    	return;
                    }
                }
                
                IsConnecting = true;
                FB.LogInWithReadPermissions(readPermission, rResult => {
                    IsConnecting = false;
                    if (rResult.Cancelled) {
                        // Cancelling calls neither onConnect nor onError. IsConnecting is already
                        // false here, so TryDisconnect passes its guard and logs out any
                        // half-finished session, but it still returns early when offline.
                        TryDisconnect(null, null);
                    } else if (!string.IsNullOrEmpty(rResult.Error)) {
                        if (onError != null) onError(rResult.Error);
                        // onError runs before TryProcessError, so the caller is told of the error
                        // before a possible logout for an OAuthException.
                        if (!TryProcessError(rResult)) {
                            logger.ErrorFormat("TryConnect {0} {1} id:{2}", rResult.Error, rResult.RawResult, UserId);
                        }
                    } else {
                        onLogin();
                    }
				});
            };
            // Same pattern as the read step, but for publish permissions; it only runs after the
            // read step has succeeded or been skipped.
            Action<Action> LogInWithPublishPermissions = onLogin => {
                if (FB.IsLoggedIn) {
                    if (publishPermission.All(pp => AccessToken.CurrentAccessToken.Permissions.Contains(pp))) {
                        onLogin();
                        return;
                    }
                }
                IsConnecting = true;
                FB.LogInWithPublishPermissions(publishPermission, pResult => {
                    IsConnecting = false;
                    if (pResult.Cancelled) {
                        TryDisconnect(null, null);
                    } else if (!string.IsNullOrEmpty(pResult.Error)) {
                        if (onError != null) onError(pResult.Error);
                        if (!TryProcessError(pResult)) {
                            logger.ErrorFormat("TryConnect {0} {1} (id:{2})", pResult.Error, pResult.RawResult, UserId);
                        }
                    } else {
                        onLogin();
                    }
                });
            };

            // Read permissions come first and publish permissions second. For example, if the
            // token already has every read permission but lacks one publish permission, the first
            // step calls straight through and only the publish dialog opens.
            LogInWithPermission(() => LogInWithPublishPermissions(() => {
                var token = Facebook.Unity.AccessToken.CurrentAccessToken;
                logger.Info(token.UserId);
                // Logs every permission the final token holds, which shows what the player
                // actually granted.
                foreach (var perm in token.Permissions) {
                    logger.Info(perm);
                }

                if (onConnect != null) onConnect();
            }));

            return true;
        }
        /// <summary>
        /// Uses the same guards in the same order as TryConnect. It returns true and calls
        /// onDisconnect only when a session was actually logged out, and returns false without a
        /// callback when already logged out.
        /// </summary>
        public bool TryDisconnect(Action onDisconnect, Action<string> onError = null) {
            if (!FB.IsInitialized) {
                if (onError != null) onError("FB is not initialized");
                return false;
            }

            if (!G.Ac.AvailableInternet()) {
                if (onError != null) onError("FB is not internet connected");
                return false;
            }

            if (IsConnecting) {
                if (onError != null) onError("FB is connecting");
                return false;
            }

            if (FB.IsLoggedIn) {
                TryLogOut();
                if (onDisconnect != null) onDisconnect();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fetches the Graph object for userId and reads its "name" field; the as cast yields null
        /// when the field is missing or not a string, and that null is passed to onLoad.
        /// </summary>
        public void TryLoadName(string userId, Action<string> onLoad, Action<string> onError = null) {
            if (!FB.IsLoggedIn) {
                if (onError != null) onError("Not login");
                logger.ErrorFormat("TryLoadName Not login (id:{0})", userId);
                return;
            }

            FB.API("/" + userId, HttpMethod.GET, result => {
                if (result.Cancelled) {
                    if (onError != null) onError("User Cancelled");
                    logger.Info("TryLoadName User Cancelled");
                } else if (!string.IsNullOrEmpty(result.Error)) {
                    if (onError != null) onError(result.Error);
                    // TryProcessError returns true only after handling an OAuthException by
                    // logging out, and in that case the error log is skipped.
                    if (!TryProcessError(result)) {
                        logger.ErrorFormat("TryLoadName {0} {1} (id:{2})", result.Error, result.RawResult, userId);
                    }
                } else {
                    var name = result.ResultDictionary["name"] as string;
                    if (onLoad != null) onLoad(name);
                    logger.InfoFormat("TryLoadName Success (id:{0}, name:{1})", userId, name);
                }
            });
        }

        /// <summary>
        /// Posts the current player's score as a decimal string, for example 1500 becomes "1500";
        /// onUpdate runs only when the result has neither a cancel nor an error.
        /// </summary>
        public void TryUpdateScore(int score, Action onUpdate, Action<string> onError = null) {
            if (!FB.IsLoggedIn) {
                if (onError != null) onError("Not login");
                logger.Error("TryUpdateScore Not login");
                return;
            }

            FB.API("/me/scores", HttpMethod.POST, result => {
                if (result.Cancelled) {
                    if (onError != null) onError("User Cancelled");
                    logger.Info("TryUpdateScore User Cancelled");
                } else if (!string.IsNullOrEmpty(result.Error)) {
                    if (onError != null) onError(result.Error);
                    if (!TryProcessError(result)) {
                        logger.ErrorFormat("TryUpdateScore {0} {1} (score:{2})", result.Error, result.RawResult, score.ToString());
                    }
                } else {
                    if (onUpdate != null) onUpdate();
                    logger.Info("TryUpdateScore Success");
                }
            }, new Dictionary<string, string>() {
                    { "score", score.ToString() }
                });
        }
        /// <summary>
        /// Deletes the current player's score with the same result handling as TryUpdateScore.
        /// </summary>
        public void TryDeleteScore(Action onDelete, Action<string> onError = null) {
            if (!FB.IsLoggedIn) {
                if (onError != null) onError("Not login");
                logger.Error("TryDeleteScore Not login");
                return;
            }

            FB.API("/me/scores", HttpMethod.DELETE, result => {
                if (result.Cancelled) {
                    if (onError != null) onError("User Cancelled");
                    logger.Info("TryDeleteScore User Cancelled");
                } else if (!string.IsNullOrEmpty(result.Error)) {
                    if (onError != null) onError(result.Error);
                    if (!TryProcessError(result)) {
                        logger.ErrorFormat("TryDeleteScore {0} {1}", result.Error, result.RawResult);
                    }
                } else {
                    if (onDelete != null) onDelete();
                    logger.Info("TryDeleteScore Success");
                }
            });
        }
        /// <summary>
        /// count is put into the field expansion of the query, so count 10 requests
        /// "/app/scores?fields=score,user.limit(10)".
        /// </summary>
        public void TryLoadFriendScore(int count, Action<List<User>> onLoad, Action<string> onError = null) {
            if (!FB.IsLoggedIn) {
                if (onError != null) onError("Not login");
                logger.Error("TryLoadFriendScore Not login");
                return;
            }

            FB.API(string.Format("/app/scores?fields=score,user.limit({0})", count), HttpMethod.GET, result => {
                if (result.Cancelled) {
                    if (onError != null) onError("User Cancelled");
                    logger.Info("TryLoadFriendScore User Cancelled");
                } else if (!string.IsNullOrEmpty(result.Error)) {
                    if (onError != null) onError(result.Error);
                    if (!TryProcessError(result)) {
                        logger.ErrorFormat("TryLoadFriendScore {0} {1}", result.Error, result.RawResult);
                    }
                } else {
                    var list = new List<User>();
                    // Each entry of the "data" list is expected to be a dictionary holding "score"
                    // and a nested "user" dictionary with "id" and "name".
                    foreach (Dictionary<string, object> item in result.ResultDictionary["data"] as List<object>) {
                        // The score is unboxed as a long, and zero scores are dropped before a
                        // rank is assigned, so they never take up a place.
                        var score = (long)item["score"];
                        if (score == 0)
                            continue;
                        var data = item["user"] as Dictionary<string, object>;
                        list.Add(new User() {
                            Id = data["id"] as string,
                            Name = data["name"] as string,
                            Score = score,
                            Rank = list.Count + 1
                        });
                        logger.InfoFormat("TryLoadFriendScore (name:{0}, score:{1})", list[list.Count - 1].Name, score);
                    }
                    if (onLoad != null) onLoad(list);
                    logger.InfoFormat("TryLoadFriendScore Success (count : {0})", list.Count);

                }
            });
        }

        /// <summary>
        /// On iOS this only queues the request, and the callbacks fire later from the coroutine;
        /// when the queue was empty, the request can wait up to a second before it is picked up.
        /// </summary>
        public void TryLoadProfileTexture(string userId, Action<string, Texture2D> onLoad = null, Action<string> onError = null) {
            if (!FB.IsLoggedIn) {
                if (onError != null) onError("Not login");
                logger.ErrorFormat("TryLoadProfileTexture Not login (id:{0})", userId);
                return;
            }

            if (G.IsIOS) {
                loadProfileTextureCtxQueue.Enqueue(new LoadProfileTextureCtx {
                    UserId = userId, OnLoad = onLoad, OnError = onError
                });
            } else {
                var queryString = string.Format("/{0}/picture", userId);
                FB.API(queryString, HttpMethod.GET, result => {
                    if (result.Cancelled) {
                        if (onError != null) onError("User Cancelled");
                        logger.Info("TryLoadProfileTexture User Cancelled");
                    } else if (!string.IsNullOrEmpty(result.Error) || result.Texture == null) {
                        if (onError != null) onError(result.Error);
                        if (!TryProcessError(result)) {
                            logger.ErrorFormat("TryLoadProfileTexture {0} {1} (id:{2})", result.Error ?? string.Empty, result.RawResult, userId);
                        }
                    } else {
                        if (onLoad != null) onLoad(userId, result.Texture);
                        logger.DebugFormat("TryLoadProfileTexture Success (id:{0})", userId);
                    }
                });
            }
        }

        /// <summary>
        /// Carries one queued request through TryLoadProfileTexture(ctx); Url is not set by the
        /// caller but filled in from the Graph response.
        /// </summary>
        struct LoadProfileTextureCtx {
            public string UserId {
                get; 
                set;
            }

            public string Url {
                get; 
                set;
            }

            public Action<string, Texture2D> OnLoad {
                get; 
                set;
            }

            public Action<string> OnError {
                get; 
                set;
            }
        }


        IEnumerator TryLoadProfileTexture(LoadProfileTextureCtx ctx) {
            if (string.IsNullOrEmpty(ctx.UserId))
                yield break;

            // Set on every callback path, including cancel and error, so the wait loop below
            // always ends once the SDK answers.
            bool isReceived = false;

            var queryString = string.Format("/{0}/picture?redirect=false", ctx.UserId);
            FB.API(queryString, HttpMethod.GET, result => {
                if (result.Cancelled) {
                    if (ctx.OnError != null) ctx.OnError("User Cancelled");
                    logger.Info("TryLoadProfileTexture User Cancelled");
                } else if (!string.IsNullOrEmpty(result.Error)) {
                    if (ctx.OnError != null) ctx.OnError(result.Error);
                    if (!TryProcessError(result)) {
                        logger.ErrorFormat("LoadProfileTexture {0} {1}", result.Error, result.RawResult);
                    }
                } else {
                    // With redirect=false the response holds the image URL under data.url instead
                    // of the image itself.
                    var dict = result.ResultDictionary["data"] as Dictionary<string, object>;
                    // ctx is a parameter captured by this lambda, so the lambda and the iterator
                    // share one variable and the Url written here is the one read after the wait,
                    // even though the struct is a value type.
                    ctx.Url = dict["url"] as string;
                    if (string.IsNullOrEmpty(ctx.Url)) {
                        logger.ErrorFormat("TryLoadProfileTexture Url is null ({0})", ctx.UserId);
                    }
                }

				isReceived = true;
            });

			while (!isReceived)
				yield return null;

            // Stops after a cancel, an error or an empty URL; the first two were already reported
            // through OnError, while an empty URL is only logged.
            if (string.IsNullOrEmpty(ctx.Url))
                yield break;

            var www = new WWW(ctx.Url);
            // The download is polled once per frame until WWW reports it is done.
            while (!www.isDone)
                yield return null;

            if (www.error != null) {
                if (ctx.OnError != null) ctx.OnError(www.error);
                logger.ErrorFormat("TryLoadProfileTexture {0} (id:{1} url:{2})", www.error, ctx.UserId, ctx.Url);
            } else {
                if (ctx.OnLoad != null) ctx.OnLoad(ctx.UserId, www.texture);
                logger.DebugFormat("TryLoadProfileTexture Success (id:{0})", ctx.UserId);
            }
            www.Dispose();
		}
		/// <summary>
		/// Runs for the lifetime of this component. Yielding the nested IEnumerator makes Unity run
		/// it to the end before the loop continues, so downloads never overlap, and an idle queue
		/// is checked once per second.
		/// </summary>
		IEnumerator TryLoadProfileTextureCoroutine() {
			while (true) {
				if (loadProfileTextureCtxQueue.Count > 0) {
					yield return TryLoadProfileTexture (loadProfileTextureCtxQueue.Dequeue ());
				} else {
					yield return new WaitForSeconds(1);
				}
			}
		}

        /// <summary>
        /// onResult gets false when not logged in, on cancel or on error, and true otherwise,
        /// whether or not a PostId came back.
        /// </summary>
        public void TryShare(System.Uri url = null, string title = "", string description = "", System.Uri photoUrl = null, Action<bool> onResult = null) {
            if (!FB.IsLoggedIn) {
                if (onResult != null) onResult(false);
                logger.Error("TryShare Not login");
                return;
            }

            FB.ShareLink(url, title, description, photoUrl, result => {
                            var success = true;

                if (result.Cancelled) {
                    success = false;
                    logger.Info("TryShare Cancel");
                } else if (!string.IsNullOrEmpty(result.Error)) {
                    success = false;
                    if (!TryProcessError(result)) {
                        logger.ErrorFormat("TryShare Error: {0} {1}", result.Error, result.RawResult);
                    }
                } else if (!string.IsNullOrEmpty(result.PostId)) {
                    logger.InfoFormat("TryShare Post (id:{0})", result.PostId);
                } else {
                    logger.Info("TryShare Success");
                    logger.InfoFormat("TryShare {0}", result.RawResult);
				}

                if (onResult != null) onResult(success);
            });
        }
        public void TryInviteFriends(string message, string title, int? maxRecipients = null, Action onInvite = null, Action<string> onError = null) {
            if (!FB.IsLoggedIn) {
                if (onError != null) onError("Not login");
                logger.Error("TryInviteFriends Not login");
                return;
            }

            // Passes "app_non_users" as the recipient filter; a null maxRecipients leaves the
            // recipient count unlimited.
            FB.AppRequest(message, null, new List<object>() { "app_non_users" }, null, maxRecipients, null, title, result => {
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error)) {
                    var error = result.Cancelled ? "Cancel" : result.Error;
                    if (onError != null) onError(error);
                    logger.ErrorFormat("TryInviteFriends {0}", error);
                    return;
                }
                if (onInvite != null) onInvite();
                logger.Info("TryInviteFriends Success");
            });
        }
        /// <summary>
        /// Does nothing when not logged in, so repeated calls are harmless.
        /// </summary>
        public void TryLogOut() {
            if (!FB.IsLoggedIn)
                return;

            logger.Info("TryLogOut Success");
            FB.LogOut();
        }

        /// <summary>
        /// Returns true only when the response has an "error" dictionary whose "type" is exactly
        /// "OAuthException". It then logs out, so later calls fail their login check instead of
        /// reusing the rejected token.
        /// </summary>
        private bool TryProcessError(IResult result) {
            if (result.ResultDictionary != null && result.ResultDictionary.ContainsKey("error")) {
                var dict = result.ResultDictionary["error"] as Dictionary<string, object>;
                if (dict != null && dict.ContainsKey("type")) {
                    var type = dict["type"] as string;
                    if (!string.IsNullOrEmpty(type) && string.Equals(type, "OAuthException")) {
                        FB.LogOut();
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
