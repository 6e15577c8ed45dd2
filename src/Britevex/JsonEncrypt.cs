/*
 * Converts a value of type T to and from four forms: JSON text, raw BSON bytes, Base64-encoded
 * BSON, and a Base64 string whose BSON payload is XOR-masked. JSON goes through
 * GameDataJsonSerializer. The BSON paths build a JsonSerializer from its DefaultSettings, so both
 * formats share the same settings. In the masked form, the key comes from a seed that is stored in
 * the string's first four bytes. Each form can only be read back by its matching From method.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Bson;
using System;

namespace Britevex
{
/// <summary>
/// json myncrypt 관련 유틸리티 
/// </summary>
public class JsonEncrypt<T> {

    /// <summary>
    /// 파일에 저장되어 있는(User::LoadFile) 클래스의 내용을 json 으로 변환 한다 
    /// </summary>
    public static string ToJson(T saveData)
    {
        return GameDataJsonSerializer.Serialize(saveData);
    }

    public static T FromJson(string data)
    {
        return GameDataJsonSerializer.Deserialize<T>(data);
    }

    /// <summary>
    /// 파일에 저장되어 있는(User::.LoadFile) 클래스의 내용을 BsonArray 형태로 변환 한다 
    /// </summary>
    public static byte[] ToBsonArray(T saveData)
    {
        byte[] ret = null;
        using (MemoryStream ms = new MemoryStream())
        {
            using (BsonWriter bsonWriter = new BsonWriter(ms))
            {
                var jsonSerializer = JsonSerializer.Create(GameDataJsonSerializer.DefaultSettings);
                jsonSerializer.Serialize(bsonWriter, saveData);
            } // using (BsonWriter bsonWriter = new BsonWriter(ms))
            // ToArray runs only after the BsonWriter block has ended, so the copied bytes hold the
            // whole finished document.
            ret = ms.ToArray();
        }
        return ret;
    }

    /// <summary>
    /// BsonArray 형태인 것을 파일에 저장되어 있는(User::LoadFile) 클래스 내용으로 변환해 준다  
    /// </summary>
    public static T FromBsonArray(byte[] data)
    {
        T ret = default(T);
        using (MemoryStream ms = new MemoryStream(data))
        {
            using (BsonReader bsonReader = new BsonReader(ms))
            {
                var jsonSerializer = JsonSerializer.Create(GameDataJsonSerializer.DefaultSettings);
                ret = jsonSerializer.Deserialize<T>(bsonReader);
            }
        }
        return ret;
    }

    public static string ToBson(T saveData)
    {
        return Convert.ToBase64String( ToBsonArray(saveData) );
    }

    public static T FromBson(string data)
    {
        return FromBsonArray(Convert.FromBase64String(data));
    }

    public static string ToXorEncrypt(T saveData)
    {
        try 
        {
            byte[] baseData = ToBsonArray( saveData );
            // The tick count is the key seed and may be negative; it travels with the data, so
            // decoding needs no shared secret.
            int time = System.Environment.TickCount;
            XorRand xorRand = new XorRand(time);
            uint xorKey = xorRand.GetUInt();

            byte[] encData = new byte[baseData.Length + 4];
            // The seed is stored little-endian: a time of 0x01020304 becomes the header bytes 04
            // 03 02 01.
            encData[0] = (byte)(time & 0xFF);
            encData[1] = (byte)((time & 0xFF00) >> 8);
            encData[2] = (byte)((time & 0xFF0000) >> 16);
            encData[3] = (byte)((time & 0xFF000000) >> 24);
            // The payload is written after the 4-byte header, masked with the key derived from the
            // seed.
            XorCipher.Encrypt(encData, 4, baseData, 0, baseData.Length, xorKey);
            
            return Convert.ToBase64String(encData);
        }
        catch(System.Exception e)
        {
            Debug.LogError("VersionInfo Save failed : " + e.ToString());
            // Any exception is logged and turned into a null result rather than thrown.
            return null;
        }
    }

    public static T FromXorEncrypt(string encData)
    {
        try 
        {
            byte[] storedBuf = Convert.FromBase64String(encData);
            // The shift into the top byte can set the sign bit, so a negative tick count comes
            // back unchanged.
            int time = storedBuf[0] + (storedBuf[1] << 8) + (storedBuf[2] << 16) + (storedBuf[3] << 24);
            XorRand xorRand = new XorRand(time);
            uint xorKey = xorRand.GetUInt();

            // Input shorter than four bytes makes this length negative; the exception is caught
            // and default(T) is returned.
            byte[] baseData = new byte[storedBuf.Length - 4];
            // The same call decodes, reading from offset 4 with the key rebuilt from the stored
            // seed.
            XorCipher.Encrypt(baseData, 0, storedBuf, 4, baseData.Length, xorKey);
            
            return FromBsonArray(baseData);
        }
        catch(System.Exception e)
        {
            Debug.LogError("VersionInfo Load failed : " + e.ToString());
            return default(T);
        }
    }
}
}
