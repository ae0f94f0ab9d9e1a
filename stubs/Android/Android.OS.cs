// Stand-in for Mono.Android's Android.OS: the main thread's Handler, the (empty) saved state Bundle
// and the external storage folder, which is a folder the host chose (a temp folder otherwise).
using System;
using Android.Host;

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    /// <summary>
    /// A handle the system knows an object by; here only a window's token (its Window).
    /// </summary>
    public interface IBinder
    {
    }

    /// <summary>
    /// Posts work to the main thread of the phone that was running when it was made.
    /// </summary>
    public class Handler
    {
        private readonly Phone phone;

        public Handler()
        {
            phone = Phone.Current;
        }

        /// <summary>
        /// False when the phone has stopped, so the action will never run.
        /// </summary>
        public bool Post(Action action)
        {
            return phone.Post(action);
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(AppPackage.ExternalDir); }
        }
    }
}
