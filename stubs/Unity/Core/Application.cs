// Stand-in for the engine's Application, Screen, Time, Debug and QualitySettings (UnityEngine),
// written from the calls the project makes.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static bool quitRequested;

        public static string productName { get; private set; } = "Program";
        public static string companyName { get; private set; } = "Company";
        public static string version { get; private set; } = "1.0.0";
        /// <summary>
        /// Fixed, as are isEditor, isPlaying and platform; Unity reports the real engine version,
        /// whether it runs in the Editor or Play mode, and the actual platform.
        /// </summary>
        public static string unityVersion => "2022.3.0f1";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; private set; } = true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static string dataPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productName + "_Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// On Windows, Unity's player puts this under AppData's LocalLow folder, not the Local
        /// folder that LocalApplicationData names.
        /// </summary>
        public static string persistentDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, productName);
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), companyName, productName);

        /// <summary>The last address given to OpenURL (the host has no browser; it logs it).</summary>
        public static string lastOpenedURL { get; private set; }

        public static event Action quitting;
        public static event Action<bool> focusChanged;

        /// <summary>Host set-up: the player settings a build carries.</summary>
        public static void Configure(string product, string company, string appVersion)
        {
            productName = product;
            companyName = company;
            version = appVersion;
        }

        /// <summary>Host event: the window gains or loses focus.</summary>
        public static void SetFocus(bool focused)
        {
            isFocused = focused;
            focusChanged?.Invoke(focused);
            Engine.Broadcast("OnApplicationFocus", focused);
        }

        public static void Quit()
        {
            if (quitRequested)
            {
                return;
            }
            quitRequested = true;
            quitting?.Invoke();
            Engine.Broadcast("OnApplicationQuit");
        }

        /// <summary>
        /// The exit code is ignored; Unity's player exits the process with it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Quit();
        }

        /// <summary>
        /// Unity asks the operating system to open the address; here it is only stored and logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        internal static void ResetState()
        {
            quitRequested = false;
            isFocused = true;
            targetFrameRate = -1;
            lastOpenedURL = null;
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        /// <summary>The monitor the window is on (the host has one 1920x1080 display).</summary>
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// Fixed; Unity reports the display's real DPI.
        /// </summary>
        public static float dpi => 96f;
        /// <summary>
        /// Only the current resolution; Unity lists every full-screen mode the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        /// <summary>Raised when the window's size changes (the window API stand-in follows it).</summary>
        public static event Action<int, int> resized;

        /// <summary>
        /// The new size applies and resized fires during the call; Unity makes the switch when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int newWidth, int newHeight, bool fullscreen)
        {
            width = newWidth;
            height = newHeight;
            fullScreen = fullscreen;
            fullScreenMode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            resized?.Invoke(newWidth, newHeight);
        }

        /// <summary>
        /// ExclusiveFullScreen and MaximizedWindow both become FullScreenWindow here; Unity applies
        /// the mode asked for.
        /// </summary>
        public static void SetResolution(int newWidth, int newHeight, FullScreenMode mode)
        {
            SetResolution(newWidth, newHeight, mode != FullScreenMode.Windowed);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrameStart;
        private static double levelStart;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// No smoothing is done, unlike Unity's.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => (float)(clock.Elapsed.TotalSeconds - levelStart);

        internal static void BeginFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float delta = frameCount == 0 ? 0f : Math.Min((float)(now - lastFrameStart), maximumDeltaTime);
            lastFrameStart = now;
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded()
        {
            levelStart = clock.Elapsed.TotalSeconds;
        }

        internal static void ResetTime()
        {
            time = 0;
            unscaledTime = 0;
            deltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        private static readonly object consoleLock = new object();

        /// <summary>
        /// Always false; Unity gives true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message)
        {
            Write("Log", message);
        }

        /// <summary>
        /// The context is ignored here and in every overload below; Unity uses it to highlight the
        /// object from the Editor console.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write("Log", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("Log", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error", message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error", string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write("Exception", exception);
        }

        /// <summary>
        /// Not marked [Conditional("UNITY_ASSERTIONS")] as Unity's is, so calls stay in every
        /// build.
        /// </summary>
        public static void Assert(bool condition, object message = null)
        {
            if (!condition)
            {
                Write("Assert", message ?? "Assertion failed");
            }
        }

        private static void Write(string kind, object message)
        {
            lock (consoleLock)
            {
                Console.WriteLine("[" + kind + "] " + message);
            }
        }
    }

    public static class QualitySettings
    {
        private static int level = 2;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return level;
        }

        /// <summary>
        /// Only the index is kept, and applyExpensiveChanges is ignored; Unity applies that level's
        /// quality settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = index;
        }
    }
}
