// Stand-in for Mono.Android's Android.Net and Android.Net.Wifi: the phone is on Wi-Fi, connected, with
// the address 127.0.0.1 (a test may put it on another connection or address).
namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class ConnectivityManager
    {
        /// <summary>
        /// The phone's active connection: Wi-Fi unless a test puts it on another one, or on none (null).
        /// </summary>
        public static ConnectivityType? Connection = ConnectivityType.Wifi;

        internal ConnectivityManager()
        {
        }

        public NetworkInfo ActiveNetworkInfo
        {
            get { return Connection == null ? null : new NetworkInfo(Connection.Value); }
        }
    }

    public class NetworkInfo
    {
        internal NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public bool IsAvailable
        {
            get { return true; }
        }

        public ConnectivityType Type { get; private set; }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        internal WifiManager()
        {
        }

        public bool IsWifiEnabled
        {
            get { return true; }
        }

        public WifiInfo ConnectionInfo
        {
            get { return new WifiInfo(); }
        }
    }

    public class WifiInfo
    {
        internal WifiInfo()
        {
        }

        /// <summary>
        /// The phone's Wi-Fi address: 127.0.0.1 unless a test moves the phone to another network.
        /// </summary>
        public static System.Net.IPAddress Address = System.Net.IPAddress.Loopback;

        /// <summary>
        /// The address with the first octet in the lowest byte, as Android gives it.
        /// </summary>
        public int IpAddress
        {
            get { return System.BitConverter.ToInt32(Address.GetAddressBytes(), 0); }
        }
    }
}
