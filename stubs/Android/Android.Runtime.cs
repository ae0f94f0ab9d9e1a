// Stand-in for Mono.Android's Android.Runtime: the unhandled-exception event the phone raises before
// an exception on the main thread ends the app, and the binding types the app's code names.
using System;

namespace Android.Runtime
{
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void RaiseUnhandled(Exception e)
        {
            EventHandler<RaiseThrowableEventArgs> h = UnhandledExceptionRaiser;
            if (h == null)
            {
                return;
            }
            RaiseThrowableEventArgs args = new RaiseThrowableEventArgs(e);
            h(null, args);
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        internal RaiseThrowableEventArgs(Exception e)
        {
            Exception = e;
        }

        public Exception Exception { get; private set; }
    }

    public enum JniHandleOwnership
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The app's resource ids are final here; there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
