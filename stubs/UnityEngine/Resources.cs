// Stand-in for Unity's Resources, TextAsset and AssetBundle. Files live in Resources/ beside the
// Britevex assembly (AppContext.BaseDirectory): text is Resources/<path>.json|.txt|.bytes; a prefab is a
// blank placeholder whose root carries the components listed, one full type name a line, in
// Resources/<path>.prefab (when the file exists), where "Field=Path" lines set the references those
// components hold (as a prefab's inspector does) and "/Child/Path" lines make blank children in that
// order; any other asset (Sprite, AudioClip, Font...) is a blank placeholder named after the path.
// The same path gives the same asset object. An AssetBundle (from WWW.assetBundle) holds blank assets
// of any name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public sealed class AssetBundle : Object
    {
        public T LoadAsset<T>(string name) where T : Object
        {
            return Resources.Blank(typeof(T), name) as T;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var asset = Load<T>(path);
            return asset == null ? new T[0] : new[] { asset };
        }

        private static Object Load(string path, Type type)
        {
            var key = type.FullName + ":" + path;
            if (cache.TryGetValue(key, out var asset)) return asset;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var text = new[] { ".json", ".txt", ".bytes" }.Select(ext => file + ext).FirstOrDefault(File.Exists);
            bool prefab = type == typeof(GameObject) || (type == typeof(Object) && File.Exists(file + ".prefab"));
            if (type.IsAssignableFrom(typeof(TextAsset)) && text != null) asset = new TextAsset(File.ReadAllBytes(text));
            else if (prefab) asset = new GameObject(null, true) { blank = true, prefabRoot = true };
            else if (type != typeof(TextAsset) && type != typeof(Object)) asset = Blank(type, null);
            if (asset is null) return null;
            asset.name = Path.GetFileName(path);
            cache[key] = asset;
            if (prefab) Fill((GameObject)asset, file + ".prefab");
            return asset;
        }

        internal static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }

        // A line "Full.Type.Name" adds that component; a line "Field=Path" sets the field of that name
        // on the root's components to the asset at Path (a prefab's references to other prefabs or art);
        // a line "/Child/Path" makes those blank children, in the order given (for code that walks them).
        private static void Fill(GameObject prefab, string file)
        {
            var lines = (File.Exists(file) ? File.ReadAllLines(file) : new string[0]).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            foreach (var line in lines.Where(l => l.StartsWith("/")))
            {
                prefab.transform.Find(line.Substring(1));
            }
            foreach (var line in lines.Where(l => !l.Contains("=") && !l.StartsWith("/")))
            {
                var type = typeof(Resources).Assembly.GetType(line);
                if (type == null) Debug.LogError("Unknown component " + line + " in " + file);
                else prefab.AddComponent(type);
            }
            foreach (var pair in lines.Where(l => l.Contains("=")).Select(l => l.Split(new[] { '=' }, 2)))
            {
                var field = prefab.components.Select(c => c.GetType().GetField(pair[0].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    .FirstOrDefault(f => f != null);
                if (field == null) Debug.LogError("Unknown field " + pair[0] + " in " + file);
                else field.SetValue(prefab.components.First(c => field.DeclaringType.IsInstanceOfType(c)), Load(pair[1].Trim(), field.FieldType));
            }
        }
    }
}
