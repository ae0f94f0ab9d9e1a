// Stand-in for Mono.Android's Android.Content (Context, Intent, broadcasts), Android.Content.PM
// (package info from the app's manifest, activity attribute values) and Android.Content.Res
// (resources of a 1280 x 800 density 1 screen, assets read from the app's Assets folder).
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Net;
using Android.Net.Wifi;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public class Context
    {
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        protected Context()
        {
        }

        public Resources Resources
        {
            get { return Resources.Instance; }
        }

        public AssetManager Assets
        {
            get { return new AssetManager(); }
        }

        public Context ApplicationContext
        {
            get { return App.Application.Context; }
        }

        /// <summary>
        /// The app's private folder in the data folder the phone was given.
        /// </summary>
        public Java.IO.File FilesDir
        {
            get { return new Java.IO.File(AppPackage.FilesDir); }
        }

        public PackageManager PackageManager
        {
            get { return new PackageManager(); }
        }

        public string PackageName
        {
            get { return AppPackage.PackageName; }
        }

        /// <summary>
        /// Wi-Fi (on, 127.0.0.1), connectivity (Wi-Fi, available) and the soft keyboard.
        /// </summary>
        public object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService:
                    return new WifiManager();
                case ConnectivityService:
                    return new ConnectivityManager();
                case InputMethodService:
                    return new InputMethodManager();
                default:
                    return null;
            }
        }

        public void StartActivity(Intent intent)
        {
            Phone.StartActivityCurrent(intent);
        }

        /// <summary>
        /// The connectivity broadcast is sticky: a receiver registered for it gets the current
        /// state at once, on the main thread.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return Phone.RegisterReceiverCurrent(this, receiver, filter);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Phone.UnregisterReceiverCurrent(receiver);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        BroughtToFront = 0x00400000
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        internal Intent()
        {
        }

        internal Type ComponentType { get; private set; }

        public ActivityFlags Flags { get; set; }
    }

    public class IntentFilter
    {
        public void AddAction(string action)
        {
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Landscape = 0,
        SensorLandscape = 6
    }

    public enum LaunchMode
    {
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageManager
    {
        internal PackageManager()
        {
        }

        /// <summary>
        /// Only the app itself is installed; its version comes from android:versionName in
        /// Properties/AndroidManifest.xml.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo(AppPackage.VersionName);
        }
    }

    public class PackageInfo
    {
        internal PackageInfo(string versionName)
        {
            VersionName = versionName;
        }

        public string VersionName { get; private set; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        internal static readonly Resources Instance = new Resources();

        private Resources()
        {
        }

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                DisplayMetrics dm = new DisplayMetrics();
                new Display().GetMetrics(dm);
                return dm;
            }
        }

        /// <summary>
        /// Images are not rebuilt here: every drawable resource is a blank drawable.
        /// </summary>
        public Drawable GetDrawable(int id)
        {
            return new Drawable(-1, -1);
        }
    }

    public class AssetManager
    {
        internal AssetManager()
        {
        }

        /// <summary>
        /// Opens a file of the app's Assets folder, e.g. "xml/DevList.xml".
        /// </summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppPackage.AppDir, "Assets", fileName.Replace('/', Path.DirectorySeparatorChar)));
        }
    }
}
