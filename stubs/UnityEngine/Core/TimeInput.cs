// Stand-in for UnityEngine.Time (fixed 1/60 s frames; timeScale scales game time only) and Input, Touch,
// TouchPhase, KeyCode (the touches and keys the host sets for one frame; the first touch doubles as the mouse).
using System;

namespace UnityEngine
{
    public static class Time
    {
        const double Step = 1.0 / 60.0;
        internal static double gameTime, levelLoadTime;
        static int frames;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime { get { return (float)(Step * timeScale); } }

        public static float unscaledDeltaTime { get { return (float)Step; } }

        public static float time { get { return (float)gameTime; } }

        public static float unscaledTime { get { return (float)(frames * Step); } }

        /// <summary>
        /// Counts frames times 1/60 s, so it moves only when frames advance; Unity measures real
        /// clock time, so waiting between frames does not show here.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)(frames * Step); } }

        public static float timeSinceLevelLoad { get { return (float)(gameTime - levelLoadTime); } }

        public static int frameCount { get { return frames; } }

        internal static void Advance()
        {
            frames++;
            gameTime += Step * timeScale;
        }

        internal static void Reset()
        {
            frames = 0;
            gameTime = 0;
            levelLoadTime = 0;
            timeScale = 1f;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }

    public static class Input
    {
        static Touch[] held = new Touch[0];
        static KeyCode[] keys = new KeyCode[0];
        static Vector3 mouse;

        // What is held during the next frame only.
        public static void SetFrame(Touch[] touches, KeyCode[] keysDown)
        {
            held = touches ?? new Touch[0];
            keys = keysDown ?? new KeyCode[0];
            if (held.Length > 0) mouse = new Vector3(held[0].position.x, held[0].position.y, 0f);
        }

        internal static void EndFrame()
        {
            held = new Touch[0];
            keys = new KeyCode[0];
        }

        public static Touch[] touches { get { return (Touch[])held.Clone(); } }

        public static int touchCount { get { return held.Length; } }

        public static bool GetKeyDown(KeyCode key) { return Array.IndexOf(keys, key) >= 0; }

        public static Vector3 mousePosition { get { return mouse; } }

        public static bool GetMouseButtonDown(int button) { return MousePhase(button, TouchPhase.Began); }

        public static bool GetMouseButtonUp(int button) { return MousePhase(button, TouchPhase.Ended) || MousePhase(button, TouchPhase.Canceled); }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && held.Length > 0 && held[0].phase != TouchPhase.Ended && held[0].phase != TouchPhase.Canceled;
        }

        static bool MousePhase(int button, TouchPhase phase) { return button == 0 && held.Length > 0 && held[0].phase == phase; }
    }
}
