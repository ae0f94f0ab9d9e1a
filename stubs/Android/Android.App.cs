// Stand-in for Mono.Android's Android.App: activities with their lifecycle run by the stand-in phone
// on its main thread, the application context, and dialogs shown over the current activity.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Marks an activity class; the phone starts the one with MainLauncher = true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Theme { get; set; }

        public bool AlwaysRetainTaskState { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        internal bool finishing;
        internal bool destroyed;
        private Window window;

        public Intent Intent { get; internal set; }

        public Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(this);
                }
                return window;
            }
        }

        public IWindowManager WindowManager
        {
            get { return new WindowManager(); }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Back closes the activity unless a subclass does otherwise.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// The activity is destroyed on the main thread once the current work there is done.
        /// </summary>
        public void Finish()
        {
            Phone.FinishCurrent(this);
        }

        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            return Window.SuperDispatchTouchEvent(ev);
        }

        /// <summary>
        /// Replaces the window's content with the views of the layout.
        /// </summary>
        public void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, Window.Content, true);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        internal void PerformCreate()
        {
            OnCreate(null);
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }
    }

    /// <summary>
    /// The application: Application.Context is the context of the app as a whole.
    /// </summary>
    public class Application : Context
    {
        private static readonly Lazy<Application> instance = new Lazy<Application>(() => new Application());

        private Application()
        {
        }

        public static Context Context
        {
            get { return instance.Value; }
        }
    }

    /// <summary>
    /// A window over its activity showing one content view, until dismissed.
    /// </summary>
    public class Dialog
    {
        internal readonly Window window;
        internal readonly Activity owner;

        public Dialog(Context context)
        {
            window = new Window(context);
            owner = context as Activity;
        }

        public void SetCancelable(bool flag)
        {
        }

        public void SetContentView(View view)
        {
            window.Content.RemoveAllViews();
            window.Content.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public void Show()
        {
            Phone.ShowDialogCurrent(this);
        }

        public void Dismiss()
        {
            Phone.DismissDialogCurrent(this);
        }
    }
}
