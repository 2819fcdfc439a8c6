// Stand-in for the package Xam.Plugin.Connectivity (no registry serves it): the state of this machine's
// network interfaces, and reachability by a real TCP connection; the app's own hosts are reached at the
// backend that LANNEVIA_BACKEND names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LanneViaStubs;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();
    }

    internal class MachineConnectivity : IConnectivity
    {
        // Interfaces that are up; the loopback counts where the backend is on this machine.
        private static IEnumerable<NetworkInterface> UpInterfaces
        {
            get
            {
                bool backendOnLoopback = Backend.BaseUri.IsLoopback;
                return NetworkInterface.GetAllNetworkInterfaces().Where(ni =>
                    ni.NetworkInterfaceType == NetworkInterfaceType.Loopback
                        ? backendOnLoopback
                        : ni.OperationalStatus == OperationalStatus.Up);
            }
        }

        public bool IsConnected => UpInterfaces.Any();

        /// <summary>
        /// Only Wi-Fi and Ethernet are told apart, with Ethernet reported as Desktop. Cellular,
        /// Wimax and Bluetooth never appear here, though the plugin reports Cellular for a mobile
        /// data link.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes => UpInterfaces.Select(ni =>
            ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionType.WiFi
            : ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionType.Desktop
            : ConnectionType.Other).Distinct().ToList();

        public IEnumerable<ulong> Bandwidths => UpInterfaces.Select(ni => (ulong)Math.Max(0, ni.Speed)).ToList();

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (string.IsNullOrEmpty(host))
                throw new ArgumentNullException(nameof(host));
            if (!IsConnected)
                return false;
            foreach (string prefix in new[] { "http://www.", "http://", "https://www.", "https://" })
            {
                if (host.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    host = host.Substring(prefix.Length);
                    break;
                }
            }
            host = host.TrimEnd('/');
            // A host the app itself uses is swapped for the backend's host and port, unlike the
            // plugin, which connects to the host as given.
            if (Backend.IsAppHost(host))
            {
                host = Backend.BaseUri.Host;
                port = Backend.BaseUri.Port;
            }
            using (var client = new TcpClient())
            using (var timeout = new CancellationTokenSource(msTimeout))
            {
                try
                {
                    await client.ConnectAsync(host, port, timeout.Token);
                    return true;
                }
                catch (Exception ex) when (ex is SocketException || ex is OperationCanceledException)
                {
                    return false;
                }
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }

        IEnumerable<ConnectionType> ConnectionTypes { get; }

        IEnumerable<ulong> Bandwidths { get; }

        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }

    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }
}
