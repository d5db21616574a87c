// Stand-in for UnityEngine.Application, Screen, SystemInfo and Debug (to standard output), the RuntimePlatform,
// SystemLanguage and NetworkReachability enums, and the SerializeField, HideInInspector and RequireComponent
// attributes. The device is an Android phone of 1080x1920 at 320 dpi, in English, online; the build is a release
// (not a development) build.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28,
        Russian = 30, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static string saveFolder = Path.Combine(Directory.GetCurrentDirectory(), "save");

        // The folder of the PlayerPrefs file (default ./save under the working directory).
        public static void SetPersistentDataPath(string path)
        {
            saveFolder = path;
            PlayerPrefs.Forget();
        }

        public static string persistentDataPath { get { return saveFolder; } }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>
        /// Fixed answers: the platform is always Android, mobile and not the editor, whatever
        /// machine runs the code, unlike Unity, which reports where the player actually runs.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isMobilePlatform { get { return true; } }

        public static bool isEditor { get { return false; } }

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static string version { get { return "1.0"; } }

        /// <summary>
        /// Only stored: the frame step in Time stays 1/60 s whatever is set here, while Unity uses
        /// this value to cap the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        /// <summary>
        /// Only writes a log line; Unity opens the URL in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }

        /// <summary>
        /// Only writes a log line and the program keeps running, while Unity closes the player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); }

        // Answers at once with the device's advertising id.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            // The callback runs before this method returns, with tracking always reported as
            // enabled and no error.
            delegateMethod(SystemInfo.deviceUniqueIdentifier, true, null);
            return true;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        public static float dpi { get { return 320f; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen argument is ignored; only the two sizes are stored.
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset() { SetResolution(1080, 1920, true); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Android phone"; } }

        /// <summary>
        /// The same fixed string on every run, where Unity gives an identifier of the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "a1b2c3d4-0000-4000-8000-000000000001"; } }

        public static int systemMemorySize { get { return 4096; } }

        public static int graphicsMemorySize { get { return 1024; } }

        public static string processorType { get { return "ARM64"; } }

        public static int processorCount { get { return 8; } }

        public static int processorFrequency { get { return 2000; } }

        public static bool supportsShadows { get { return true; } }
    }

    public static class Debug
    {
        static string Text(object message) { return message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture); }

        public static void Log(object message) { Console.WriteLine(Text(message)); }

        /// <summary>
        /// The context object is dropped; only the message is printed.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }

        public static void LogFormat(string format, params object[] args) { Log(string.Format(CultureInfo.InvariantCulture, format, args)); }

        public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }

        public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }

        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }

        public static bool isDebugBuild { get { return false; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
            : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}
