/*
 * Each time a broadcast arrives, asks ConnectivityManager for the active network. It raises
 * UseMobile or UseWifi for a usable mobile or Wi-Fi connection, and NoNet when there is no active
 * network or it is not available. Other connection types raise no event.
 */
using Android.Content;
using Android.Net;
using System;

namespace TouchController.Helper
{
    public class NetworkChangeReceiver : BroadcastReceiver
    {
        public event Action NoNet;
        public event Action UseWifi;
        public event Action UseMobile;

        public override void OnReceive(Context context, Intent intent)
        {
            ConnectivityManager conMan = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            NetworkInfo activeConnection = conMan.ActiveNetworkInfo;
            if (activeConnection != null && activeConnection.IsAvailable)
            {
                switch (activeConnection.Type)
                {
                    case ConnectivityType.Mobile:
                        UseMobile?.Invoke();
                        break;
                    case ConnectivityType.Wifi:
                        UseWifi?.Invoke();
                        break;
                }
            }
            else
            {
                NoNet?.Invoke();
            }
        }
    }
}
