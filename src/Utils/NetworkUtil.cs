/*
 * Keeps a cached description of one local network adapter, namely its IPv4 address, mask, MAC and
 * interface name, and rebuilds it whenever the system reports an address change.
 * NetworkListenerInit subscribes to that event and fills the cache. The event handler and
 * GetLocalIp both go through the static mutex, so the cache is never read while it is being
 * rebuilt. PortInUse, GetAllIP and GetAppPath query the system directly and touch no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace PhonebookServer.Utils
{
    internal class NetworkUtil: IDisposable
    {
        /// <summary>
        /// Null means no adapter has been found yet, either before the first fill or because none
        /// qualified, and GetNetInfo then scans again.
        /// </summary>
        private static Dictionary<string, string> netInfo = null;
        /// <summary>
        /// Static and shared by every caller, it guards netInfo around each call to GetNetInfo.
        /// </summary>
        private static Mutex mutex = new Mutex();

        /// <summary>
        /// 初始化网络属性监听
        /// </summary>
        public static void NetworkListenerInit()
        {
            // The handler may run on a system thread rather than the caller's, which is why
            // ResetNetwork takes the mutex.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkAddressChanged);

            // The first fill holds the mutex too, as a change event may rebuild the cache meanwhile.
            mutex.WaitOne();
            GetNetInfo();
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// 监控适配器IP变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void NetworkAddressChanged(object sender, EventArgs e)
        {
            ResetNetwork();
        }

        /// <summary>
        /// 检查端口是否有冲突
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool PortInUse(int port)
        {
            // Matches only the port number, on any local address, and three cases each count: an
            // active TCP connection's local end, a TCP listener or a UDP listener. The result is a
            // snapshot, and the port can be taken right after it returns.
            bool inUse = false;

            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] ipConnections = ipProperties.GetActiveTcpConnections();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            IPEndPoint[] ipEndPointsUDP = ipProperties.GetActiveUdpListeners();

            foreach (TcpConnectionInformation ipConn in ipConnections)
            {
                if (ipConn.LocalEndPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            // Each break ends only its own loop, so the later lists are still scanned after a
            // match.
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            foreach (IPEndPoint endPointUDP in ipEndPointsUDP)
            {
                if (endPointUDP.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }

        /// <summary>
        /// 网络连接变化时,重置重新获取网卡信息
        /// </summary>
        public static void ResetNetwork()
        {
            mutex.WaitOne();
            if (netInfo != null)
            {
                // Nulling the cache forces GetNetInfo to scan the adapters again.
                netInfo.Clear();
                netInfo = null;
            }

            GetNetInfo();
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// 获取本机网络连接信息
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> GetNetInfo()
        {
            // Callers must hold the mutex, and every caller here does. A filled cache is returned
            // as it is.
            if (netInfo == null)
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    GatewayIPAddressInformation addr = nic.GetIPProperties().GatewayAddresses.FirstOrDefault();
                    if (addr != null && !addr.Address.ToString().Equals("0.0.0.0"))
                    {
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            if (nic.OperationalStatus == OperationalStatus.Up)
                            {
                                foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                                {
                                    // The scan stops at the first qualifying adapter in the order
                                    // the system lists them, where qualifying means up, wired or
                                    // wireless and having a gateway. That adapter's first IPv4
                                    // address is the one cached.
                                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        netInfo = new Dictionary<string, string>();
                                        netInfo.Add("ip", ip.Address.ToString());
                                        netInfo.Add("mask", ip.IPv4Mask.ToString());
                                        // PhysicalAddress text is hex digits without separators,
                                        // such as "001122AABBCC".
                                        netInfo.Add("mac", nic.GetPhysicalAddress().ToString());
                                        // The "routes" key holds the interface name.
                                        netInfo.Add("routes", nic.Name);
                                        return netInfo;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return netInfo;
        }

        /// <summary>
        /// 获取本机IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIp()
        {
            string result = null;

            mutex.WaitOne();
            Dictionary<string, string> info = GetNetInfo();
            // Result stays null when no adapter qualifies, and each such call rescans.
            if (info != null) result = info["ip"];
            mutex.ReleaseMutex();

            return result;
        }

        /// <summary>
        /// Disposes the static mutex shared by all instances and static methods, after which their
        /// WaitOne calls throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (mutex != null)
            {
                mutex.Dispose();
            }
        }

        /// <summary>
        /// 获取所有网卡IP
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllIP()
        {
            List<string> ipAllString = new List<string>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();//获得所有网卡
            foreach (NetworkInterface adapter in adapters)
            {
                IPInterfaceProperties adapterProperties = adapter.GetIPProperties();//获取网卡IP
                UnicastIPAddressInformationCollection addresses = adapterProperties.UnicastAddresses;
                foreach (UnicastIPAddressInformation address in addresses)//加载网卡IP
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)//判断是否为ipv4
                    {
                        ipAllString.Add(address.Address.ToString());
                    }
                }
            }
            return ipAllString;
        }

        /// <summary>
        /// Returns the directory of the executable that started the process.
        /// </summary>
        public static string GetAppPath()
        {
            //获取程序全路径
            string srcStr = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            //获取程序目录路径
            string dstStr = System.IO.Path.GetDirectoryName(srcStr);
            return dstStr;
        }
    }
}
