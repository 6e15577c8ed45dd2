// Stand-in for Unity's art, rendering and media types (Sprite, Font, Texture, Material, Shader, AudioClip,
// Camera, Canvas, ParticleSystem, Animation, AudioSource, AudioListener, SpriteRenderer, TextAnchor).
// Headless they are blank placeholders and data holders: particles are never alive, animations end at once.
using System;
using System.Collections;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class Sprite : Object
    {
        public Rect textureRect { get; set; }
        /// <summary>
        /// Texture and pivot are ignored here; Unity builds the sprite from that region of the
        /// texture around the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { textureRect = rect };
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here; Unity returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Shader shader) { }
        public Texture mainTexture { get; set; }
        public void SetFloat(string name, float value) { }
    }

    public class Font : Object
    {
        // Never raised headless: no font texture is ever rebuilt.
        public static event Action<Font> textureRebuilt { add { } remove { } }
        public bool dynamic { get; set; }
        public Material material { get; set; }
    }

    public class AudioClip : Object
    {
    }

    public class Camera : Behaviour
    {
        // Scenes carry no tags: the first enabled camera of the loaded scenes is the main one.
        public static Camera main => System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.SelectMany(Runner.roots.ToArray(), r => r.GetComponentsInChildren<Camera>()), c => c.enabled);
        /// <summary>
        /// Returns the position unchanged; Unity maps screen pixels through the camera's projection
        /// into world space.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration { get; set; }
        }

        public MainModule main => default(MainModule);
        public void Play(bool withChildren = true) { }
        public void Clear(bool withChildren = true) { }
        public bool IsAlive(bool withChildren = true) => false;
    }

    public class AnimationState
    {
        public float speed { get; set; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public bool Play() => true;
        public void Stop() { }
        public bool isPlaying => false;
        public IEnumerator GetEnumerator() => new AnimationState[0].GetEnumerator();
    }

    public class AudioSource : Behaviour
    {
        private bool paused;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; paused = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { isPlaying = paused = false; }
        public void Pause() { paused = isPlaying; isPlaying = false; }
        public void UnPause() { isPlaying |= paused; paused = false; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }
}
