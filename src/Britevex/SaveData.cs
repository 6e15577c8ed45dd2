/*
 * Carries the persisted game state as one serializable object and converts it to and from four
 * forms: JSON text, raw BSON bytes, Base64 BSON text, and a XOR-masked Base64 form. The masked
 * form puts a four-byte seed before the masked BSON, and decoding regenerates the same key from
 * that seed, so ToXorEncrypt and FromXorEncrypt must stay paired. The BSON paths build their
 * serializer from GameDataJsonSerializer.DefaultSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using UnityEngine;

namespace Britevex
{
    [Serializable]
    public class SaveData
    {
        public int Version { get; set; }
        public long SaveTime { get; set; }
        public decimal CashGem { get; set; }
        public decimal MyAsset { get; set; }
        public decimal ReadyMoney { get; set; }
        public long FreeGemAdWatchTime { get; set; }
        public BuffSaveData BuffSaveData { get; set; }
        public BuffSaveData JackpotBuffSaveData { get; set; }
        public int UnlockEmptyFarmlandCount { get; set; }
        public int PurchaseEmptyFarmlandCount { get; set; }
        public int LastFarmlandPage { get; set; }
        public List<FarmlandSaveData> FarmlandList { get; set; }
        public AdCustomerSaveData AdCustomerSaveData { get; set; }
        public RefundCustomerSaveData RefundCustomerSaveData { get; set; }
        public EventCustomerSaveData EventCustomerSaveData { get; set; }
        public long CustomerDisappearTime { get; set; }
        public Dictionary<AchievementType, decimal> AchievementValueTable { get; set; }
        public List<int> CompleteAchievementiIdList { get; set; }
        public Dictionary<League.T, LeaguePromotionRewardState> LeaguePromotionRewardStateTable { get; set; }
        public List<string> UsedTagList { get; set; }
        public long NoAdChanceAvailableTime { get; set; }
        public string CountryCode { get; set; }
        public long Rank { get; set; }
        public long RankRewardGiveTime { get; set; }
        public long GlobalRank { get; set; }
        public long RankingButtonUpdateIconShowTime { get; set; }
        public long ReviewPageShowTime { get; set; }
        public int ReviewPageShowMyAssetDigit { get; set; }
        public bool IsMute { get; set; }
        public bool IsConnectFacebook { get; set; }
        public string FacebookUserId { get; set; }
        public string GPGSUserIdHash { get; set; }
        public List<string> SnuidHistory { get; set; }
        public bool IsAssetShareRewarded { get; set; }
        public int TutorialIndex { get; set; }
        public int TotalFreeGem { get; set; }
        public decimal TotalGemUse { get; set; }
        public int TotalAdFreeGem { get; set; }
        public int TotalAdConstruction { get; set; }
        public int TotalAdDamageBreak { get; set; }
        public int TotalAdDebuffReduce { get; set; }
        public int TotalAdDebuffContinue { get; set; }
        public int TotalAdLuckyVideo { get; set; }
        public int TotalAdCleaner { get; set; }
        public int MaxFarmlandCount { get; set; }
        public int MaxFarmlandLevel { get; set; }
        public int TotalSnsShare { get; set; }
        public int TotalFarmlandSellCount { get; set; }

        public static string ToJson(SaveData saveData)
        {
            return GameDataJsonSerializer.Serialize(saveData);
        }

        public static SaveData FromJson(string data)
        {
            return GameDataJsonSerializer.Deserialize<SaveData>(data);
        }

        public static byte[] ToBsonArray(SaveData saveData)
        {
            byte[] bsonArray = null;
            using (MemoryStream bsonStream = new MemoryStream())
            {
                using (BsonWriter bsonWriter = new BsonWriter(bsonStream))
                {
                    JsonSerializer jsonSerializer = JsonSerializer.Create(GameDataJsonSerializer.DefaultSettings);
                    jsonSerializer.Serialize(bsonWriter, saveData);
                }
                // The inner using disposes the BsonWriter before ToArray, so every written byte is
                // flushed into the stream first. MemoryStream.ToArray still returns the contents
                // even after the stream is closed.
                bsonArray = bsonStream.ToArray();
            }
            return bsonArray;
        }

        public static SaveData FromBsonArray(byte[] data)
        {
            SaveData saveData = null;
            using (MemoryStream bsonStream = new MemoryStream(data))
            {
                using (BsonReader bsonReader = new BsonReader(bsonStream))
                {
                    JsonSerializer jsonSerializer = JsonSerializer.Create(GameDataJsonSerializer.DefaultSettings);
                    saveData = jsonSerializer.Deserialize<SaveData>(bsonReader);
                }
            }
            return saveData;
        }

        /// <summary>
        /// Base64 lets the binary BSON travel as a string; FromBson reverses both steps.
        /// </summary>
        public static string ToBson(SaveData saveData)
        {
            return Convert.ToBase64String(ToBsonArray(saveData));
        }

        public static SaveData FromBson(string data)
        {
            return FromBsonArray(Convert.FromBase64String(data));
        }

        public static string ToXorEncrypt(SaveData saveData)
        {
            try
            {
                byte[] bsonArray = ToBsonArray(saveData);
                // The seed comes from Environment.TickCount, so saves made at different moments
                // get different keys. It is stored unmasked in the first four bytes so the reader
                // can rebuild the key.
                int seed = Environment.TickCount;
                XorRand rand = new XorRand(seed);
                uint key = rand.GetUInt();

                byte[] encArray = new byte[bsonArray.Length + 4];
                // The seed is written least significant byte first: byte 0 holds bits 0 to 7 and
                // byte 3 holds bits 24 to 31.
                encArray[0] = (byte)(seed & 0x000000FF);
                encArray[1] = (byte)((seed & 0x0000FF00) >> 8);
                encArray[2] = (byte)((seed & 0x00FF0000) >> 16);
                encArray[3] = (byte)((seed & 0xFF000000) >> 24);

                // The XOR pass reads the BSON from offset 0 and writes after the four header
                // bytes, so the output is exactly four bytes longer than the BSON.
                XorCipher.Encrypt(encArray, 4, bsonArray, 0, bsonArray.Length, key);
                return Convert.ToBase64String(encArray);
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as null, so callers have to check the result.
                Debug.LogError("SaveData Save failed : " + e);
                return null;
            }
        }

        public static SaveData FromXorEncrypt(string encData)
        {
            try
            {
                byte[] encArray = Convert.FromBase64String(encData);
                // Reassembles the seed in the byte order it was written, so XorRand yields the
                // same key. A negative seed also round-trips, because the top byte shifted by 24
                // lands back in the sign bit.
                int seed = encArray[0] + (encArray[1] << 8) + (encArray[2] << 16) + (encArray[3] << 24);
                XorRand rand = new XorRand(seed);
                uint key = rand.GetUInt();

                byte[] bsonArray = new byte[encArray.Length - 4];
                // XOR undoes itself, so the same Encrypt routine with the same key restores the
                // BSON, this time reading after the header and writing from offset 0.
                XorCipher.Encrypt(bsonArray, 0, encArray, 4, bsonArray.Length, key);
                return FromBsonArray(bsonArray);
            }
            catch (Exception e)
            {
                // Bad Base64, input shorter than the four-byte header, or BSON that fails to
                // deserialize all end here with a logged error and a null result.
                Debug.LogError("SaveData Load failed : " + e);
                return null;
            }
        }
    }
}
