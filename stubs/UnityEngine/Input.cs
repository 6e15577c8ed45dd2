// Stand-in for Unity's Input, Touch, Screen, SystemInfo and their enums. Headless there is no pointer
// or touch; the host and tests press keys (and mouse buttons, as KeyCode.Mouse0 + n) with SimulateKeyPress.
using System;
using System.Collections.Generic;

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

        // Presses and releases a key: GetKeyUp(key) is true during the next frame only.
        public static void SimulateKeyPress(KeyCode key) => releaseFrames[key] = Time.frameCount + 1;

        public static bool GetKeyUp(KeyCode key) => releaseFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static Vector3 mousePosition => Vector3.zero;

        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];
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
