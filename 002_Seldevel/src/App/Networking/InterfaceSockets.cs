/*
 * Keeps one lazily created ICMP socket per address family for a single network interface. The
 * constructor records the interface and its IPv4 and IPv6 addresses. GetSocket hands out the
 * cached socket, creating it on first use. UpdateInterface compares a socket's local address with
 * the interface's current address and drops the socket when they differ, so the next GetSocket
 * call builds a new one.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace App.Networking
{
    public class InterfaceSockets : IDisposable
    {
        private NetworkInterface _networkInterface;
        private IPAddress _ipv4Address;
        private IPAddress _ipv6Address;
        private Socket _ipv4Socket;
        private Socket _ipv6Socket;

        public InterfaceSockets(NetworkInterface networkInterface)
        {
            _networkInterface = networkInterface;
            _ipv4Address = NetworkAddressLookup.GetInterfaceAddress(_networkInterface, AddressFamily.InterNetwork);
            _ipv6Address = NetworkAddressLookup.GetInterfaceAddress(_networkInterface, AddressFamily.InterNetworkV6);
        }

        public bool UpdateInterface(NetworkInterface networkInterface)
        {
            if (networkInterface.Id != _networkInterface.Id)
            {
                return false;
            }
            var v4Address = NetworkAddressLookup.GetInterfaceAddress(networkInterface, AddressFamily.InterNetwork);
            var v6Address = NetworkAddressLookup.GetInterfaceAddress(networkInterface, AddressFamily.InterNetworkV6);
            if(_ipv4Address != null && v4Address != null && _ipv4Socket?.LocalEndPoint is IPEndPoint v4EP && v4EP.Address.ToString() != v4Address.ToString())
            {
                _networkInterface = networkInterface;
                _ipv4Address = v4Address;

                try
                {
                    _ipv4Socket.Dispose();
                }
                catch
                {
                }
                finally
                {
                    // Clearing the field in finally means the next GetIPv4Socket creates a new
                    // socket even when Dispose threw.
                    _ipv4Socket = default;
                }
            }
            if(_ipv6Address != null && v6Address != null && _ipv6Socket?.LocalEndPoint is IPEndPoint v6EP && v6EP.Address.ToString() != v6Address.ToString())
            {
                _networkInterface = networkInterface;
                _ipv6Address = v6Address;

                try
                {
                    _ipv6Socket.Dispose();
                    _ipv6Socket = default;
                }
                catch
                {
                }
                finally
                {
                    _ipv6Socket = default;
                }
            }
            return true;
        }

        /// <summary>
        /// Any family other than InterNetwork gets the IPv6 socket.
        /// </summary>
        public Socket GetSocket(AddressFamily addressFamily)
        {
            return addressFamily == AddressFamily.InterNetwork ? this.GetIPv4Socket() : this.GetIPv6Socket();
        }

        private Socket GetIPv4Socket()
        {
            if (_ipv4Socket == null)
            {
                // macOS gets a datagram ICMP socket, and other platforms get a raw ICMP socket.
                _ipv4Socket = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp) : new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                _ipv4Socket.Blocking = true;
            }
            return _ipv4Socket;
        }

        private Socket GetIPv6Socket()
        {
            if (_ipv6Socket == null)
            {
                _ipv6Socket = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6) : new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
                _ipv6Socket.Blocking = true;
            }

            return _ipv6Socket;
        }

        /// <summary>
        /// The fields keep their references after disposal.
        /// </summary>
        public void Dispose()
        {
            _ipv4Socket?.Dispose();
            _ipv6Socket?.Dispose();
        }
    }
}
