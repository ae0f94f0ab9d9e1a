// Stand-in for Mono.Android's Java.Lang, Java.IO, Java.Net and Java.Util bindings: the system clock,
// exit (which stops the stand-in phone, not the process), files, and the machine's network
// interfaces as seen through System.Net.NetworkInformation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Host;

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Finishes the app's activities and stops the phone's main thread; the process goes on.
        /// </summary>
        public static void Exit(int status)
        {
            Phone.ExitCurrent(status);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        internal File(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Java.Util
{
    public interface IEnumeration
    {
        bool HasMoreElements { get; }

        object NextElement();
    }

    internal sealed class Enumeration : IEnumeration
    {
        private readonly IEnumerator items;
        private bool hasNext;

        internal Enumeration(IEnumerable items)
        {
            this.items = items.GetEnumerator();
            hasNext = this.items.MoveNext();
        }

        public bool HasMoreElements
        {
            get { return hasNext; }
        }

        public object NextElement()
        {
            object current = items.Current;
            hasNext = items.MoveNext();
            return current;
        }
    }
}

namespace Java.Net
{
    public class InetAddress
    {
        internal InetAddress(IPAddress address)
        {
            Address = address;
        }

        internal IPAddress Address { get; private set; }

        public bool IsLoopbackAddress
        {
            get { return IPAddress.IsLoopback(Address); }
        }

        /// <summary>
        /// "host/address" with no host name looked up: "/192.168.1.5", "/fe80::1%2".
        /// </summary>
        public override string ToString()
        {
            return "/" + Address;
        }
    }

    public class NetworkInterface
    {
        private readonly System.Net.NetworkInformation.NetworkInterface nic;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic)
        {
            this.nic = nic;
        }

        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get { return new Java.Util.Enumeration(All()); }
        }

        public Java.Util.IEnumeration InetAddresses
        {
            get { return new Java.Util.Enumeration(Addresses().Select(a => new InetAddress(a)).ToList()); }
        }

        /// <summary>
        /// The interface that has the address, or null when none has it.
        /// </summary>
        public static NetworkInterface GetByInetAddress(InetAddress addr)
        {
            if (addr == null)
            {
                throw new ArgumentNullException("addr");
            }
            return All().FirstOrDefault(n => n.Addresses().Contains(addr.Address));
        }

        /// <summary>
        /// The MAC address, or null when the interface has none (as loopback).
        /// </summary>
        public byte[] GetHardwareAddress()
        {
            byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
            return mac.Length == 0 || mac.All(b => b == 0) ? null : mac;
        }

        private static List<NetworkInterface> All()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(n => new NetworkInterface(n)).ToList();
        }

        private List<IPAddress> Addresses()
        {
            return nic.GetIPProperties().UnicastAddresses
                .Select(u => u.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork || a.AddressFamily == AddressFamily.InterNetworkV6)
                .ToList();
        }
    }
}
