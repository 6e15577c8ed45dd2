/*
 * Turns game events into ActLog records. Each public method picks a fixed numeric Code, packs its
 * arguments into the generic slots I0, I1, Si0, Ti0, Ti1, S0 and S1, and passes the record to
 * AddLog, which stamps it and queues it. SendLogProcess sends the queue in batches of at most
 * MaxSendLogCount to G.ActLogServerUrl; a batch that fails, and every queued log when the app
 * goes to the background (PengingLogAllSave), is saved as a file under SaveLogRootDirectoryName
 * and sent again later by SendSaveLog.
 * CreateActLogRequest builds a batch header, and CalcActLogHash computes a lowercase MD5 hex
 * digest for an ActLogRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Common.Logging;
using Newtonsoft.Json;
using UnityEngine;

namespace Britevex
{
    public class ActLogManager : MonoBehaviour
    {
        private const int MaxSendLogCount = 16;
        public const string SaveLogRootDirectoryName = "Logs";
        private const double SendIntervalSecond = 10;
        private const double RetryIntervalSecond = 60;

        private ILog logger;

        private string pendingLogSaveFolderName;
        private bool isEmptySaveLog;
        private readonly List<ActLog> pendingLogs = new List<ActLog>();
        private DateTime lastSentTime = DateTime.UtcNow;
        private DateTime lastFailTime = DateTime.MinValue;
        private DateTime lastSaveLogSentTime = DateTime.UtcNow;

        /// <summary>
        /// The cast keeps the low 32 bits of the tick count as the seed.
        /// </summary>
        private System.Random randomGen = new System.Random((int) DateTime.UtcNow.Ticks);
        /// <summary>
        /// Holds nine entries. CalcActLogHash appends the entry at index Rid % 9 for each log, so
        /// Rid must not be negative or the index falls out of range.
        /// </summary>
        private string[] secretKey = new string[]
        {
            "<secret-key-0>", "<secret-key-1>", "<secret-key-2>", "<secret-key-3>", "<secret-key-4>", "<secret-key-5>", "<secret-key-6>",
            "<secret-key-7>", "<secret-key-8>"
        };

        private void Start()
        {
            // Logs at Debug level only: ActLogger turns Info and above back into act logs.
            logger = new LogSource("ActLogManager");
            pendingLogSaveFolderName = Path.Combine(Application.persistentDataPath, SaveLogRootDirectoryName);
            isEmptySaveLog = !Directory.Exists(pendingLogSaveFolderName) ||
                             Directory.GetFiles(pendingLogSaveFolderName).Length == 0;
            StartCoroutine(SendLogProcess());
        }

        /// <summary>
        /// Saves every queued log, in batches with their hash, for SendSaveLog to send later.
        /// </summary>
        public void PengingLogAllSave()
        {
            while (pendingLogs.Count > 0)
            {
                SaveLog(GameDataJsonSerializer.Serialize(TakePendingLogs(), Formatting.None));
            }
        }

        /// <summary>
        /// Rid is drawn from 0 to int.MaxValue - 1, so CalcActLogHash's key index never goes negative.
        /// </summary>
        private void AddLog(ActLog log)
        {
            log.Rid = randomGen.Next(int.MaxValue);
            log.T = DateTime.UtcNow;
            log.Dev = (byte) (G.IsRelease ? 0 : 1);
            log.Offline = (byte) (Application.internetReachability == NetworkReachability.NotReachable ? 1 : 0);
            pendingLogs.Add(log);
        }

        /// <summary>
        /// Sends the queue once it holds a full batch or SendIntervalSecond has passed, and the
        /// saved batches when the queue is empty; after a failure it waits RetryIntervalSecond.
        /// </summary>
        private IEnumerator SendLogProcess()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);

                var now = DateTime.UtcNow;
                if (Application.internetReachability == NetworkReachability.NotReachable ||
                    (now - lastFailTime).TotalSeconds < RetryIntervalSecond)
                {
                    continue;
                }

                if (pendingLogs.Count >= MaxSendLogCount ||
                    (pendingLogs.Count > 0 && (now - lastSentTime).TotalSeconds >= SendIntervalSecond))
                {
                    yield return StartCoroutine(SendPendingLog());
                }
                else if (!isEmptySaveLog && (now - lastSaveLogSentTime).TotalSeconds >= 1)
                {
                    yield return StartCoroutine(SendSaveLog());
                }
            }
        }

        private IEnumerator SendLogToServer(ActLogRequest actLogRequest, Action<bool> resultCallback, string callFunc)
        {
            var data = Encoding.UTF8.GetBytes(GameDataJsonSerializer.Serialize(actLogRequest, Formatting.None));
            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };

            var www = new WWW(G.ActLogServerUrl, data, headers);
            yield return www;

            var isSuccess = string.IsNullOrEmpty(www.error);
            if (!isSuccess)
            {
                lastFailTime = DateTime.UtcNow;
                logger.DebugFormat("{0} failed: {1}", callFunc, www.error);
            }
            resultCallback(isSuccess);
        }

        private IEnumerator SendPendingLog()
        {
            var req = TakePendingLogs();
            lastSentTime = DateTime.UtcNow;
            yield return StartCoroutine(SendLogToServer(req, isSuccess =>
            {
                if (!isSuccess)
                {
                    SaveLog(GameDataJsonSerializer.Serialize(req, Formatting.None));
                }
            }, "SendPendingLog"));
        }

        /// <summary>
        /// Sends the oldest saved batch as it was saved, and deletes its file once it got through.
        /// </summary>
        private IEnumerator SendSaveLog()
        {
            lastSaveLogSentTime = DateTime.UtcNow;
            var files = Directory.Exists(pendingLogSaveFolderName) ? Directory.GetFiles(pendingLogSaveFolderName) : new string[0];
            if (files.Length == 0)
            {
                isEmptySaveLog = true;
                yield break;
            }

            Array.Sort(files);
            var req = GameDataJsonSerializer.Deserialize<ActLogRequest>(File.ReadAllText(files[0]));
            yield return StartCoroutine(SendLogToServer(req, isSuccess =>
            {
                if (isSuccess)
                {
                    File.Delete(files[0]);
                }
            }, "SendSaveLog"));
        }

        private void SaveLog(string logText)
        {
            Directory.CreateDirectory(pendingLogSaveFolderName);
            File.WriteAllText(Path.Combine(pendingLogSaveFolderName,
                string.Format("{0:D19}_{1}.json", DateTime.UtcNow.Ticks, randomGen.Next())), logText);
            isEmptySaveLog = false;
        }

        /// <summary>
        /// Moves up to MaxSendLogCount queued logs into a new request and signs it.
        /// </summary>
        private ActLogRequest TakePendingLogs()
        {
            var count = Math.Min(MaxSendLogCount, pendingLogs.Count);
            var req = CreateActLogRequest();
            req.Logs.AddRange(pendingLogs.GetRange(0, count));
            pendingLogs.RemoveRange(0, count);
            req.H = CalcActLogHash(req);
            return req;
        }

        private ActLogRequest CreateActLogRequest()
        {
            // H and Logs are left to the caller; Logs starts as the empty list from the
            // ActLogRequest initializer.
            return new ActLogRequest
            {
                Snuid = ExternalServiceManager.GetSnuid(),
                Ver = G.Version
            };
        }

        /// <summary>
        /// Builds "Snuid:Ver" and then, for each log, ":Rid:I0:S0:S1:key", with both strings cut to
        /// 30 characters. It hashes the UTF-8 bytes with MD5 and returns 32 lowercase hex digits.
        /// Example: Snuid "abc", Ver "1.0" and one log with Rid 10, I0 5, S0 "x" and S1 null give
        /// "abc:1.0:10:5:x::" followed by secretKey[1].
        /// </summary>
        private string CalcActLogHash(ActLogRequest req)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(req.Snuid);
            stringBuilder.Append(":");
            stringBuilder.Append(req.Ver);
            for (int i = 0; i < req.Logs.Count; i++)
            {
                ActLog log = req.Logs[i];
                stringBuilder.Append(":");
                stringBuilder.Append(log.Rid.ToString());
                stringBuilder.Append(":");
                stringBuilder.Append(log.I0.ToString());
                stringBuilder.Append(":");
                // A null or empty string adds nothing, but its separators are still written, so
                // each log always contributes the same number of fields.
                stringBuilder.Append(!string.IsNullOrEmpty(log.S0)
                    ? log.S0.Substring(0, Math.Min(30, log.S0.Length))
                    : string.Empty);
                stringBuilder.Append(":");
                stringBuilder.Append(!string.IsNullOrEmpty(log.S1)
                    ? log.S1.Substring(0, Math.Min(30, log.S1.Length))
                    : string.Empty);
                stringBuilder.Append(":");
                stringBuilder.Append(this.secretKey[log.Rid%9]);
            }
            string s = stringBuilder.ToString();
            byte[] hash;
            // The using block disposes the MD5 instance once the 16-byte digest is computed.
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
            StringBuilder hexBuilder = new StringBuilder();
            for (int j = 0; j < hash.Length; j++)
            {
                byte hashByte = hash[j];
                hexBuilder.Append(hashByte.ToString("X2"));
            }
            // "X2" writes uppercase hex pairs, so ToLower makes the final digest lowercase.
            return hexBuilder.ToString().ToLower();
        }

        /// <summary>
        /// Codes 1 to 4 match the Info, Warn, Error and Fatal levels that ActLogger forwards.
        /// </summary>
        public void LogInfo(string messageWithException)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.LogInfo,
                S0 = messageWithException
            });
        }

        public void LogWarn(string messageWithException)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.LogWarn,
                S0 = messageWithException
            });
        }

        public void LogError(string messageWithException)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.LogError,
                S0 = messageWithException
            });
        }

        public void LogFatal(string messageWithException)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.LogFatal,
                S0 = messageWithException
            });
        }

        /// <summary>
        /// Ti0 is 1 for Android and 2 otherwise.
        /// </summary>
        public void PurchaseInit(int itemId, string storeSpecificId, bool isAndroid, string payload)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.PurchaseInit,
                I0 = itemId,
                Ti0 = (isAndroid ? ((byte) 1) : ((byte) 2)),
                S0 = storeSpecificId,
                S1 = payload
            });
        }

        /// <summary>
        /// The byte cast keeps only the low 8 bits of errorCode, so 256 is stored as 0 and -1 as
        /// 255. S1 joins the transaction id and the receipt with "##", and a null part concatenates
        /// as empty.
        /// </summary>
        public void PurchaseProc(int itemId, string storeSpecificId, int errorCode, string transactionId, string receipt)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.PurchaseProc,
                I0 = itemId,
                Ti0 = (byte)errorCode,
                S0 = storeSpecificId,
                S1 = transactionId + "##" + receipt
            });
        }

        /// <summary>
        /// phase and forgedState go into Ti0 and Ti1 unchanged, and S1 is joined with "##" as in
        /// PurchaseProc.
        /// </summary>
        public void PurchaseVal(int itemId, string storeSpecificId, byte phase, byte forgedState, string transactionId,
            string result)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.PurchaseVal,
                I0 = itemId,
                Ti0 = phase,
                Ti1 = forgedState,
                S0 = storeSpecificId,
                S1 = transactionId + "##" + result
            });
        }

        /// <summary>
        /// Ti0 is 1 on success and 2 on failure, so it is never 0 here.
        /// </summary>
        public void PurchaseFin(int itemId, string storeSpecificId, bool isSuccess, byte error, string transactionId)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.PurchaseFin,
                I0 = itemId,
                Ti0 = (isSuccess ? ((byte) 1) : ((byte) 2)),
                Ti1 = error,
                S0 = storeSpecificId,
                S1 = transactionId
            });
        }

        /// <summary>
        /// Ti0 is 1 on an emulator and 0 otherwise; the backup data goes into S0 as given.
        /// </summary>
        public void GameInitialize(int reason, bool isEmulator, string backupData)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.GameInitialize,
                I0 = reason,
                Ti0 = (isEmulator ? ((byte) 1) : ((byte) 0)),
                S0 = backupData
            });
        }

        /// <summary>
        /// Delta and total are stored as strings in S0 and S1, and codes 10, 11 and 12 tell the
        /// three kinds of change apart.
        /// </summary>
        public void CashGemChange(int reason, string delta, string total)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.CashGemChange,
                I0 = reason,
                S0 = delta,
                S1 = total
            });
        }

        public void MyAssetChange(int reason, string delta, string total)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.MyAssetChange,
                I0 = reason,
                S0 = delta,
                S1 = total
            });
        }

        public void ReadyMoneyChange(int reason, string delta, string total)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.ReadyMoneyChange,
                I0 = reason,
                S0 = delta,
                S1 = total
            });
        }

        /// <summary>
        /// The two counts are bytes, so callers must keep them within 0 to 255.
        /// </summary>
        public void BuyFarmland(int id, byte currentFarmlandCount, byte totalEmptyFarmlandCount)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.BuyFarmland,
                I0 = id,
                Ti0 = currentFarmlandCount,
                Ti1 = totalEmptyFarmlandCount
            });
        }

        public void SellFarmland(int id, int level, byte currentFarmlandCount, byte totalEmptyFarmlandCount)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.SellFarmland,
                I0 = id,
                I1 = level,
                Ti0 = currentFarmlandCount,
                Ti1 = totalEmptyFarmlandCount
            });
        }

        /// <summary>
        /// Ti0 is 2 when the upgrade is complete and 1 otherwise.
        /// </summary>
        public void UpgradeFarmland(int id, int toLevel, bool isComplete)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.UpgradeFarmland,
                I0 = id,
                I1 = toLevel,
                Ti0 = (isComplete ? ((byte) 2) : ((byte) 1))
            });
        }

        public void FunctionalItem(int id, int i1)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.FunctionalItem,
                I0 = id,
                I1 = i1
            });
        }

        /// <summary>
        /// Codes 30 to 33 share one layout, with only the buff id in I0.
        /// </summary>
        public void AttachBuff(int id)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.AttachBuff,
                I0 = id
            });
        }

        public void DetachBuff(int id)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.DetachBuff,
                I0 = id
            });
        }

        public void AttachJackpotBuff(int id)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.AttachJackpotBuff,
                I0 = id
            });
        }

        public void DetachJackpotBuff(int id)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.DetachJackpotBuff,
                I0 = id
            });
        }

        public void Achievement(int id)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.Achievement,
                I0 = id
            });
        }

        /// <summary>
        /// Ti0 is 1 when G.IsIOS is true and 2 otherwise.
        /// </summary>
        public void SocialLogin(string playerId, int snuidCount, string snuidHistory)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.SocialLogin,
                Ti0 = (byte) (G.IsIOS ? 1 : 2),
                I0 = snuidCount,
                S0 = playerId,
                S1 = snuidHistory
            });
        }

        public void FacebookLogin(string userId)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.FacebookLogin,
                S0 = userId
            });
        }

        /// <summary>
        /// The enum is stored as its integer value. Seconds are rounded by Mathf.RoundToInt, which
        /// rounds halves to even, so 2.5 is stored as 2 and 3.5 as 4.
        /// </summary>
        public void PlacementLog(PlacementType type, float elapsedSeconds, bool isNoAvailableAd, string log)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.Placement,
                I0 = (int) type,
                I1 = Mathf.RoundToInt(elapsedSeconds),
                Ti0 = (isNoAvailableAd ? ((byte) 1) : ((byte) 0)),
                S0 = log
            });
        }

        /// <summary>
        /// cloudError is 0 when the caller leaves it out.
        /// </summary>
        public void GameDataSave(bool isCloud, byte cloudError = 0)
        {
            this.AddLog(new ActLog
            {
                Code = (short)ActLogCode.GameDataSave,
                Ti0 = (isCloud ? ((byte) 1) : ((byte) 0)),
                Ti1 = cloudError
            });
        }

        /// <summary>
        /// The finished flag goes into Si0 because Ti0 and Ti1 already hold the cloud flag and the
        /// cloud error.
        /// </summary>
        public void GameDataLoad(bool isFinished, bool isCloud, byte cloudError = 0)
        {
            this.AddLog(new ActLog
            {
                Code = 91,
                Si0 = (isFinished ? ((short)1) : ((short) 0)),
                Ti0 = (isCloud ? ((byte)1) : ((byte)0)),
                Ti1 = cloudError
            });
        }
    }
}
