/*
 * Reads JSON text assets through Unity's Resources.Load, decodes their bytes as UTF-8 and passes
 * the text to GameDataJsonSerializer, either to create a new object or to fill an existing one.
 * Errors never propagate: missing assets, null results and exceptions are caught, logged, and
 * turned into a null return or a plain return.
 */
using System;
using System.Text;
using UnityEngine;

namespace Britevex
{
    public static class GameDataJsonHelper
    {
        /// <summary>
        /// Returns null in each of its three failure cases, so callers check the result instead of
        /// catching exceptions.
        /// </summary>
        public static T Load<T>(string path) where T : class
        {
            try
            {
                var textAsset = (Resources.Load(path) as TextAsset);
                if (textAsset == null)
                {
                    Debug.LogErrorFormat("GameDataJsonHelper.Load<T> TextAsset is null. type={0}", typeof(T).Name);
                    return null;
                }

                var target = GameDataJsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(textAsset.bytes));
                if (target == null)
                {
                    Debug.LogErrorFormat("GameDataJsonHelper.Load<T> Deserialize returns null. type={0}", typeof(T).Name);
                    return null;
                }

                return target;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GameDataJsonHelper.Load<T> Exception throws. type={0} e={1}", typeof(T).Name, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// With isOptional true, a missing asset or an exception is not logged, and a successful
        /// load is logged instead. With isOptional false, only failures are logged.
        /// </summary>
        public static void LoadToExist<T>(string path, T target, bool isOptional) where T : class
        {
            try
            {
                var textAsset = (Resources.Load(path) as TextAsset);
                if (textAsset == null)
                {
                    if (!isOptional)
                    {
                        Debug.LogErrorFormat("GameDataJsonHelper.LoadToExist<T> TextAsset is null. type={0}", typeof(T).Name);
                    }
                    return;
                }

                GameDataJsonSerializer.Populate(Encoding.UTF8.GetString(textAsset.bytes), target);
                if (isOptional)
                {
                    Debug.LogFormat("GameDataJsonHelper.LoadToExist<T> {0} loaded. type={1}", path, typeof(T).Name);
                }
            }
            catch (Exception e)
            {
                if (!isOptional)
                {
                    Debug.LogErrorFormat("GameDataJsonHelper.LoadToExist<T> Exception throws. type={0} e={1}", typeof(T).Name, e.ToString());
                }
            }
        }
    }
}
