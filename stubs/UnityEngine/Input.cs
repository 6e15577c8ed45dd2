// Stand-in for Unity's Input, Touch, Screen, SystemInfo and their enums. Headless there is no pointer
// or touch screen; the host and tests press keys (and mouse buttons, as KeyCode.Mouse0 + n) with
// SimulateKeyPress, and put touches on the next frame with SimulateTouch: touchCount and touches give
// that frame's touches, mousePosition the position of the first of them while a touch is down.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Mouse0 = 323
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> releaseFrames = new Dictionary<KeyCode, int>();
        private static readonly List<KeyValuePair<int, Touch>> frameTouches = new List<KeyValuePair<int, Touch>>();

        // Presses and releases a key: GetKeyUp(key) is true during the next frame only.
        public static void SimulateKeyPress(KeyCode key) => releaseFrames[key] = Time.frameCount + 1;

        public static bool GetKeyUp(KeyCode key) => releaseFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // Adds one touch to the next frame only.
        public static void SimulateTouch(Vector2 position, TouchPhase phase, Vector2 deltaPosition = default(Vector2))
        {
            frameTouches.RemoveAll(t => t.Key <= Time.frameCount);
            frameTouches.Add(new KeyValuePair<int, Touch>(Time.frameCount + 1, new Touch { position = position, phase = phase, deltaPosition = deltaPosition }));
        }

        public static Vector3 mousePosition => touchCount > 0 ? (Vector3)touches[0].position : Vector3.zero;

        public static int touchCount => touches.Length;

        public static Touch[] touches => frameTouches.Where(t => t.Key == Time.frameCount).Select(t => t.Value).ToArray();
    }

    public static class Screen
    {
        public static int width => 720;
        public static int height => 1280;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum DeviceType
    {
        Handheld = 1
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Headless";
        public static string deviceName => "headless";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static DeviceType deviceType => DeviceType.Handheld;
    }
}
