namespace Discovery_Lib_V02
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Finds BMCs by RMCP ping, reads their FRU data and sets their PEF over IPMI v1.5 LAN.
    /// </summary>
    public class Libv02
    {
        /// <summary>Addresses whose pong says IPMI is supported.</summary>
        public List<string> tmpIP = new List<string>();
        public List<BMC_IP_Info> BMC_IP = new List<BMC_IP_Info>();
        public string ProductName = "";
        private string ManufacturerName = "";

        public ENTRY_CONTENT InsertPEF_Flage_Content = new ENTRY_CONTENT(0, "");
        public ENTRY_CONTENT InsertAlert_Flage_Content = new ENTRY_CONTENT(0, "");
        public ENTRY_CONTENT InsertDES_flage_Content = new ENTRY_CONTENT(0, "");

        /// <summary>
        /// Sends an RMCP/ASF presence ping to every address from ipStart to ipEnd, then collects
        /// the pongs for one second.
        /// </summary>
        public void RMCP_Ping(string ipStart, string ipEnd)
        {
            byte[] ping = { 0x06, 0x00, 0xFF, 0x06, 0x00, 0x00, 0x11, 0xBE, 0x80, 0x00, 0x00, 0x00 };
            using (UdpClient udp = new UdpClient())
            {
                for (long ip = ToNumber(ipStart); ip <= ToNumber(ipEnd); ip++)
                {
                    byte[] address = BitConverter.GetBytes((uint)ip);
                    Array.Reverse(address);
                    udp.Send(ping, ping.Length, new IPEndPoint(new IPAddress(address), 623));
                }

                DateTime until = DateTime.Now.AddSeconds(1);
                IPEndPoint from = null;
                while (DateTime.Now < until)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(until - DateTime.Now).TotalMilliseconds);
                    byte[] pong;
                    try
                    {
                        pong = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    // ASF presence pong (0x40); bit 7 of its supported entities is IPMI.
                    if (pong.Length >= 28 && pong[3] == 0x06 && pong[8] == 0x40 && (pong[20] & 0x80) != 0
                        && !tmpIP.Contains(from.Address.ToString()))
                        tmpIP.Add(from.Address.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the manufacturer and product names from the product info area of FRU device 0.
        /// A login or read that fails leaves no data.
        /// </summary>
        public void GetFRU(string ip, string account, string password)
        {
            try
            {
                using (IpmiSession session = new IpmiSession(ip, account, password))
                {
                    byte[] header = ReadFru(session, 0, 8);
                    int area = header[4] * 8;
                    if (area == 0)
                        return;
                    byte[] product = ReadFru(session, area, ReadFru(session, area, 2)[1] * 8);
                    // Version, length, language code, then the manufacturer and product names.
                    int pos = 3;
                    ManufacturerName = ReadField(product, ref pos);
                    ProductName = ReadField(product, ref pos);
                }
            }
            catch (Exception)
            {
            }
        }

        private static byte[] ReadFru(IpmiSession session, int offset, int count)
        {
            List<byte> data = new List<byte>();
            while (data.Count < count)
            {
                int at = offset + data.Count;
                // Read FRU Data, in pieces of at most 16 bytes.
                byte[] piece = session.Send(0x0A, 0x11, 0, (byte)at, (byte)(at >> 8), (byte)Math.Min(16, count - data.Count));
                if (piece[0] == 0)
                    throw new InvalidOperationException("FRU read returned nothing");
                data.AddRange(IpmiSession.Slice(piece, 1, piece[0]));
            }
            return data.ToArray();
        }

        /// <summary>A type/length byte and its text.</summary>
        private static string ReadField(byte[] area, ref int pos)
        {
            int length = area[pos] & 0x3F;
            string text = Encoding.GetEncoding("iso-8859-1").GetString(area, pos + 1, length).Trim();
            pos += 1 + length;
            return text;
        }

        public void Clear_Geted_FRUInfo()
        {
            ProductName = "";
            ManufacturerName = "";
        }

        public bool IsOwner(string name)
        {
            return ManufacturerName == name;
        }

        public void ClearList()
        {
            BMC_IP.Clear();
            tmpIP.Clear();
        }

        /// <summary>
        /// Makes the BMC send its PET alerts to the management server: alert destination 1,
        /// alert policy entry 1 to it, event filter entry 1 alerting through that policy, and PEF
        /// with its alert action enabled. Each entry's number and content are kept; a failure
        /// leaves them empty.
        /// </summary>
        public void SetPEF(string bmcIp, string managementServerIp, string account, string password)
        {
            InsertPEF_Flage_Content = new ENTRY_CONTENT(0, "");
            InsertAlert_Flage_Content = new ENTRY_CONTENT(0, "");
            InsertDES_flage_Content = new ENTRY_CONTENT(0, "");
            try
            {
                using (IpmiSession session = new IpmiSession(bmcIp, account, password))
                {
                    const byte entry = 1;
                    // Set LAN Configuration Parameters 18 (destination type: PET trap, no
                    // acknowledge) and 19 (destination address: IPv4, default gateway, no MAC).
                    byte[] type = { entry, 0x00, 0x00, 0x00 };
                    byte[] address = IpmiSession.Concat(new byte[] { entry, 0x00, 0x00 }, IPAddress.Parse(managementServerIp).GetAddressBytes(), new byte[6]);
                    session.Send(0x0C, 0x01, IpmiSession.Concat(new byte[] { session.Channel, 18 }, type));
                    session.Send(0x0C, 0x01, IpmiSession.Concat(new byte[] { session.Channel, 19 }, address));

                    // Set PEF Configuration Parameters 9 (alert policy: policy 1 enabled, always
                    // to this channel's destination) and 6 (event filter: enabled, alert through
                    // policy 1, any generator, sensor, trigger and offset).
                    byte[] policy = { entry, 0x18, (byte)((session.Channel << 4) | entry), 0x00 };
                    byte[] filter = { entry, 0x80, 0x01, 0x01, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                    session.Send(0x04, 0x12, IpmiSession.Concat(new byte[] { 9 }, policy));
                    session.Send(0x04, 0x12, IpmiSession.Concat(new byte[] { 6 }, filter));

                    // PEF control 1 (enable PEF) and action global control 2 (enable alerts).
                    session.Send(0x04, 0x12, 1, 0x01);
                    session.Send(0x04, 0x12, 2, 0x01);

                    InsertDES_flage_Content = new ENTRY_CONTENT(entry, BitConverter.ToString(IpmiSession.Concat(type, address)));
                    InsertAlert_Flage_Content = new ENTRY_CONTENT(entry, BitConverter.ToString(policy));
                    InsertPEF_Flage_Content = new ENTRY_CONTENT(entry, BitConverter.ToString(filter));
                }
            }
            catch (Exception)
            {
            }
        }

        private static long ToNumber(string ip)
        {
            byte[] address = IPAddress.Parse(ip).GetAddressBytes();
            return ((long)address[0] << 24) | ((long)address[1] << 16) | ((long)address[2] << 8) | address[3];
        }
    }
}
