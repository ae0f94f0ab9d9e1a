/*
 * Base Android activity that keeps static references to whichever screen was last resumed, logs
 * unhandled exceptions once per process, and reapplies the configured language on every resume.
 */
using System;
using DevOperate;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System.Linq.Expressions;


namespace TouchController.activity
{
    public class MyActivity : Activity
    {
        /// <summary>
        /// True only while Helper.AppConfig.SetLanguage runs inside SetLanguage, so other code can
        /// tell a language reset is in progress.
        /// </summary>
        public static bool ResettingLanguage = false;
        private static bool exceptionLogAdded = false;
        public Handler Handler { get; private set; }
        public static MyActivity CurrentActivity { get; private set; }
        public static Android.Content.Context CurrentContext { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The handler is added by the first screen created only, so an error is logged once.
            if (!exceptionLogAdded)
            {
                exceptionLogAdded = true;
                // Writes a timestamp header, then the exception message and stack trace.
                AndroidEnvironment.UnhandledExceptionRaiser += (o, e) =>
                {
                    DevExtHelper.Log("-----------------{0}------------------", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    DevExtHelper.Log(e.Exception.Message);
                    DevExtHelper.Log(e.Exception.StackTrace);
                };
            }
            // The parameterless Handler binds to the creating thread's looper, here the UI thread.
            Handler = new Handler();
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Set on resume rather than on create, so these always point to the most recently
            // resumed activity.
            CurrentContext = this;
            CurrentActivity = this;
            SetLanguage();
        }

        public virtual void SetLanguage()
        {
            ResettingLanguage = true;
            Helper.AppConfig.SetLanguage(this);
            ResettingLanguage = false;
        }
    }
}
