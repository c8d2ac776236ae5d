/*
 * Probes whether a host can be reached, using three ICMP echo helpers built on
 * System.Net.NetworkInformation.Ping, forward and reverse DNS lookups, and an ARP query through
 * the Win32 SendARP export. The methods are static and share no fields, so they can be called in
 * any order. Results come back in FGGeneral objects whose Status flag marks success. Failures are
 * reported in different ways: PingReachability and PingWithOptions return null when an exception
 * escapes, PingDevice and PingArp return an object with Status false, and the DNS helpers return
 * "" or null instead of throwing.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GartaDor
{
    static class NetworkFunctions
    {
        /// <summary>
        /// Win32 SendARP resolves an IPv4 address to a physical address, filling pMacAddr and
        /// writing the real byte count back through PhyAddrLen; PingArp treats any nonzero return
        /// as failure.
        /// </summary>
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        public static FGGeneral.SNMP_Data PingReachability(String Host, int Timeout, int ttl)
        {
            FGGeneral.SNMP_Data m_SNMP_Data = new FGGeneral.SNMP_Data();
            Ping p = new Ping();
            StringBuilder sb = new StringBuilder();
            // This fixed ASCII text is the echo payload; its bytes are sent as the request buffer.
            String data = "abcdefghijklmopqrstuvwabcdefghi";
            byte[] buf;
            PingOptions options;
            PingReply reply;
            try
            {
                buf = Encoding.ASCII.GetBytes(data);

                options = new PingOptions(ttl, false);

                reply = p.Send(Host, Timeout, buf, options);

                if (reply.Status == IPStatus.Success)
                {
                    sb.Append(reply.Status.ToString() + " Address : " + reply.Address.ToString() + " Rtt : " + reply.RoundtripTime + " Ttl : " + reply.Options.Ttl);
                    m_SNMP_Data.Status = true;
                    m_SNMP_Data.StatusText = sb.ToString();
                    m_SNMP_Data.ResponseTime = (int)reply.RoundtripTime;
                    return m_SNMP_Data;
                }
                else
                {
                    // With no responding address, the text carries only the status and RTT, plus
                    // the reply's TTL and DontFragment lines when the reply has options.
                    if (reply.Address == null)
                    {
                        sb.Append(reply.Status.ToString() + " Rtt : " + reply.RoundtripTime);
                        if (reply.Options != null)
                        {
                            sb.Append("\r\n");
                            sb.Append("Time to live: " + reply.Options.Ttl);
                            sb.Append("\r\n");
                            sb.Append("Don't fragment: " + reply.Options.DontFragment);
                            sb.Append("\r\n");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Address: {0}", reply.Address.ToString());
                        // A second echo goes to whichever address answered, with default options,
                        // so the caller's TTL no longer applies; its address and RTT are appended,
                        // but Status still ends false. If this send throws, the catch makes the
                        // whole call return null.
                        PingReply pr = p.Send(reply.Address, Timeout, buf);
                        sb.Append(pr.Address.ToString() + " ms " + pr.RoundtripTime);
                        sb.Append("\r\n");
                    }
                    m_SNMP_Data.Status = false;
                    m_SNMP_Data.StatusText = sb.ToString();
                    return m_SNMP_Data;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Error in Ping " + e.Message);
                return null;
            }
            finally
            {
                // The return value is evaluated before this finally runs, so setting m_SNMP_Data
                // to null here does not affect the object the caller receives. Errors from
                // disposing the Ping are swallowed.
                data = null;
                buf = null;
                options = null;
                reply = null;
                m_SNMP_Data = null;
                sb = null;
                try
                {
                    p.Dispose();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("");
                }
            }
        }

        /// <summary>
        /// MTUSize above zero sets the payload length, for example 1472 gives 1472 'f' bytes; zero
        /// or a negative value falls back to 32 bytes. Combined with DontFragment, this lets a
        /// caller probe how large a packet can pass. TTL defaults to 128.
        /// </summary>
        public static FGGeneral.PingReplyStatus PingWithOptions(string IPAddress, int Timeout, int TTL = 128, bool DontFragment = false, int MTUSize = 0)
        {
            System.Net.NetworkInformation.Ping m_Ping = null;
            System.Net.NetworkInformation.PingOptions m_PingOptions;
            System.Net.NetworkInformation.PingReply m_PingReply;
            FGGeneral.PingReplyStatus m_PingReplyStatus = new FGGeneral.PingReplyStatus();
            System.Diagnostics.Stopwatch m_Stopwatch = new System.Diagnostics.Stopwatch();

            try
            {
                m_Ping = new System.Net.NetworkInformation.Ping();
                m_PingOptions = new System.Net.NetworkInformation.PingOptions();
                m_PingOptions.DontFragment = DontFragment;
                m_PingOptions.Ttl = TTL;
                if ((MTUSize > 0))
                {
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(new String('f', MTUSize));
                    // The stopwatch times only the Send call, giving a locally measured duration
                    // for replies that did not succeed.
                    m_Stopwatch.Reset();
                    m_Stopwatch.Start();
                    m_PingReply = m_Ping.Send(IPAddress, Timeout, data, m_PingOptions);
                    m_Stopwatch.Stop();
                }
                else
                {
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(new String('f', 32));
                    m_Stopwatch.Reset();
                    m_Stopwatch.Start();
                    m_PingReply = m_Ping.Send(IPAddress, Timeout, data, m_PingOptions);
                    m_Stopwatch.Stop();
                }
                // On success every field comes from the reply itself, including the TTL it carried
                // and the echoed buffer.
                if ((m_PingReply.Status == System.Net.NetworkInformation.IPStatus.Success))
                {
                    m_PingReplyStatus.Status = true;
                    m_PingReplyStatus.RTT = m_PingReply.RoundtripTime;
                    m_PingReplyStatus.TTL = m_PingReply.Options.Ttl;
                    m_PingReplyStatus.IPAddress = m_PingReply.Address.ToString();
                    m_PingReplyStatus.StatusText = m_PingReply.Status.ToString();
                    m_PingReplyStatus.Buffer = m_PingReply.Buffer;
                }
                else if (((m_PingReply.Status == System.Net.NetworkInformation.IPStatus.TimedOut) | (m_PingReply.Status == System.Net.NetworkInformation.IPStatus.TtlExpired)))
                {
                    // For TimedOut and TtlExpired, RTT is the stopwatch time rather than the
                    // reply's own value. TTL falls back to the requested value when the reply has
                    // no options.
                    m_PingReplyStatus.Status = false;
                    m_PingReplyStatus.RTT = m_Stopwatch.ElapsedMilliseconds;
                    if ((m_PingReply.Options == null) == false)
                    {
                        m_PingReplyStatus.TTL = m_PingReply.Options.Ttl;
                    }
                    else
                    {
                        m_PingReplyStatus.TTL = TTL;
                    }
                    // "*" stands in for the address whenever the reply names none or its text form
                    // is empty.
                    if ((m_PingReply.Address == null))
                        m_PingReplyStatus.IPAddress = "*";
                    else
                    {
                        if ((string.IsNullOrEmpty(m_PingReply.Address.ToString()) == false))
                            m_PingReplyStatus.IPAddress = m_PingReply.Address.ToString();
                        else
                        {
                            m_PingReplyStatus.IPAddress = "*";
                        }
                    }
                    m_PingReplyStatus.StatusText = m_PingReply.Status.ToString();
                    m_PingReplyStatus.Buffer = m_PingReply.Buffer;
                }
                // Any status other than Success, TimedOut or TtlExpired reaches this line with
                // Status false and every other field left at its default.
                return m_PingReplyStatus;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                if (m_Ping != null)
                    m_Ping.Dispose();
                m_Ping = null;
                m_PingOptions = null;
                m_PingReply = null;
            }
        }

        /// <summary>
        /// Plain echo using Ping's default payload and options. The using declaration disposes the
        /// Ping when the try block exits, including on an early return.
        /// </summary>
        public static FGGeneral.PingReplyStatus PingDevice(string device, int timeout)
        {
            FGGeneral.PingReplyStatus m_PingReplyStatus = new FGGeneral.PingReplyStatus();
            try
            {
                using System.Net.NetworkInformation.Ping myPing = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply reply = myPing.Send(device, timeout);
                if ((reply.Status == System.Net.NetworkInformation.IPStatus.Success))
                {
                    m_PingReplyStatus.IPAddress = reply.Address.ToString();
                    m_PingReplyStatus.RTT = reply.RoundtripTime;
                    if ((reply.Options == null) == false)
                        m_PingReplyStatus.TTL = reply.Options.Ttl;
                    m_PingReplyStatus.Status = true;
                    return m_PingReplyStatus;
                }
                else if ((reply.Status == System.Net.NetworkInformation.IPStatus.TimedOut))
                {
                    // Both non-success branches echo the caller's device text back as IPAddress
                    // and leave RTT and TTL unset.
                    m_PingReplyStatus.IPAddress = device;
                    m_PingReplyStatus.Status = false;
                    return m_PingReplyStatus;
                }
                else
                {
                    m_PingReplyStatus.IPAddress = device;
                    m_PingReplyStatus.Status = false;
                    return m_PingReplyStatus;
                }
            }
            catch (Exception e)
            {
                // On an exception IPAddress stays unset as well, so callers can only rely on
                // Status here.
                m_PingReplyStatus.Status = false;
                return m_PingReplyStatus;
            }
        }

        /// <summary>
        /// Given an address string, GetHostEntry performs a reverse lookup, and the resolved host
        /// name is returned whenever at least one address comes back. The result is "" when the
        /// list is empty or the lookup throws.
        /// </summary>
        public static String GetDNSName(String IPAddress)
        {
            System.Net.IPHostEntry iphost;
            try
            {
                iphost = Dns.GetHostEntry(IPAddress);

                if ((iphost.AddressList.Length > 0))
                {
                    if ((iphost.AddressList.Length == 1))
                    {
                        Debug.WriteLine("    --  DNS " + iphost.HostName);
                        return iphost.HostName;
                    }
                    else
                    {
                        Debug.WriteLine("    --  DNS " + iphost.HostName);
                        return iphost.HostName;
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("   --  DNS " + IPAddress + " Error " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Returns the first IPv4 address as text. Returns null when the lookup yields only IPv6
        /// addresses or throws, unlike GetDNSName, which returns "".
        /// </summary>
        public static String GetIPaddressFromDNS(string DNSName)
        {
            System.Net.IPHostEntry iphost;
            System.Net.IPAddress[] ips;
            try
            {
                iphost = Dns.GetHostEntry(DNSName);
                ips = iphost.AddressList;
                // AddressList order decides the result: the first InterNetwork (IPv4) entry wins,
                // and later IPv4 addresses are ignored.
                foreach (System.Net.IPAddress ip in ips)
                {
                    if ((ip.AddressFamily == AddressFamily.InterNetwork))
                    {
                        return ip.ToString();
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Error in GetIPaddressFromDNS", e.Message);
                return null;
            }
        }

        public static FGGeneral.PingReplyStatus PingArp(String DeviceIP)
        {
            System.Diagnostics.Stopwatch m_Stopwatch = new System.Diagnostics.Stopwatch();
            FGGeneral.PingReplyStatus m_PingReplyStatus = new FGGeneral.PingReplyStatus();

            try
            {
                // The buffer has room for 7 bytes. SendARP writes back the real length, e.g. 6 for
                // Ethernet, and only that many bytes are formatted; after an error code, none are.
                byte[] mac = new byte[7];
                // Parse throws on text that is not an address; the catch turns that into Status
                // false.
                System.Net.IPAddress remote = System.Net.IPAddress.Parse(DeviceIP);
                int length = mac.Length;
                m_Stopwatch.Start();
                // IPAddress.Address throws for IPv6 addresses, so only IPv4 targets can reach
                // SendARP; an IPv6 input ends in the catch with Status false.
                if (NetworkFunctions.SendARP((uint)remote.Address, 0, mac, ref length) != 0)
                    length = 0;
                String macAddress = BitConverter.ToString(mac, 0, length);
                m_Stopwatch.Stop();
                // BitConverter.ToString yields an empty string only when the length is zero.
                // "AA-BB-…" becomes "AA:BB:…".
                if (String.IsNullOrEmpty(macAddress) == false)
                {
                    macAddress = macAddress.Replace("-", ":");
                    m_PingReplyStatus.MacAddress = macAddress;
                    m_PingReplyStatus.Status = true;
                    m_PingReplyStatus.RTT = m_Stopwatch.ElapsedMilliseconds;
                    return m_PingReplyStatus;
                }
                else
                {
                    // On failure MacAddress and RTT stay unset. On success RTT covers the SendARP
                    // call and the byte formatting, in milliseconds.
                    m_PingReplyStatus.Status = false;
                    return m_PingReplyStatus;
                }
            }
            catch (Exception e)
            {
                m_PingReplyStatus.Status = false;
                return m_PingReplyStatus;
            }
        }
    }

}
