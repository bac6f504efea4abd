namespace Discovery_Lib_V02
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// An IPMI v1.5 LAN session with MD5 authentication at the administrator level (RMCP on UDP
    /// port 623). Every failure, a timeout or a completion code other than 0, throws.
    /// </summary>
    internal class IpmiSession : IDisposable
    {
        private const byte AuthNone = 0x00;
        private const byte AuthMD5 = 0x02;
        private const byte Administrator = 0x04;

        private UdpClient m_Udp;
        private byte[] m_Password = new byte[16];
        private byte m_AuthType = AuthNone;
        private uint m_SessionId;
        private uint m_SequenceNumber;
        private byte m_RqSeq;

        /// <summary>The LAN channel that this session came in on.</summary>
        public byte Channel;

        public IpmiSession(string ip, string account, string password)
        {
            m_Udp = new UdpClient();
            m_Udp.Client.ReceiveTimeout = 1000;
            m_Udp.Connect(IPAddress.Parse(ip), 623);
            try
            {
                Encoding.ASCII.GetBytes(password).CopyTo(m_Password, 0);
                // Get Channel Authentication Capabilities: this channel, administrator level.
                byte[] caps = Send(0x06, 0x38, 0x0E, Administrator);
                if ((caps[1] & (1 << AuthMD5)) == 0)
                    throw new InvalidOperationException("The BMC doesn't offer MD5 authentication");
                Channel = (byte)(caps[0] & 0x0F);

                // Get Session Challenge: an unknown user gets a completion code.
                byte[] name = new byte[16];
                Encoding.ASCII.GetBytes(account).CopyTo(name, 0);
                byte[] challenge = Send(0x06, 0x39, Concat(new byte[] { AuthMD5 }, name));

                // Activate Session, authenticated with the password: a wrong one gets no answer.
                m_AuthType = AuthMD5;
                m_SessionId = BitConverter.ToUInt32(challenge, 0);
                byte[] activated = Send(0x06, 0x3A, Concat(new byte[] { AuthMD5, Administrator }, Slice(challenge, 4, 16), new byte[] { 1, 0, 0, 0 }));
                m_SessionId = BitConverter.ToUInt32(activated, 1);
                m_SequenceNumber = BitConverter.ToUInt32(activated, 5);

                // Set Session Privilege Level
                Send(0x06, 0x3B, Administrator);
            }
            catch
            {
                m_Udp.Close();
                throw;
            }
        }

        /// <summary>
        /// Sends one request and gives back the response data after its completion code.
        /// </summary>
        public byte[] Send(byte netFn, byte cmd, params byte[] data)
        {
            m_RqSeq = (byte)((m_RqSeq + 1) & 0x3F);
            byte[] header = { 0x20, (byte)(netFn << 2) };
            byte[] body = Concat(new byte[] { 0x81, (byte)(m_RqSeq << 2), cmd }, data);
            byte[] message = Concat(header, new byte[] { Checksum(header) }, body, new byte[] { Checksum(body) });

            byte[] session = Concat(new byte[] { m_AuthType }, BitConverter.GetBytes(m_SequenceNumber), BitConverter.GetBytes(m_SessionId));
            if (m_AuthType == AuthMD5)
                session = Concat(session, AuthCode(message));
            byte[] packet = Concat(new byte[] { 0x06, 0x00, 0xFF, 0x07 }, session, new byte[] { (byte)message.Length }, message);
            if (m_SequenceNumber != 0)
                m_SequenceNumber++;

            m_Udp.Send(packet, packet.Length);
            IPEndPoint from = null;
            while (true)
            {
                byte[] response = m_Udp.Receive(ref from);
                // After RMCP, session header and length: rqAddr, netFn, checksum, rsAddr, rqSeq,
                // cmd, completion code, data, checksum.
                int pos = 14 + (response[4] == AuthNone ? 0 : 16);
                if (response.Length < pos + 8 || response[pos + 4] != (m_RqSeq << 2) || response[pos + 5] != cmd)
                    continue;
                if (response[pos + 6] != 0)
                    throw new InvalidOperationException(string.Format("IPMI command {0:X2}: completion code {1:X2}", cmd, response[pos + 6]));
                return Slice(response, pos + 7, response.Length - pos - 8);
            }
        }

        /// <summary>MD5 of password, session ID, message, sequence number and password again.</summary>
        private byte[] AuthCode(byte[] message)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Concat(m_Password, BitConverter.GetBytes(m_SessionId), message, BitConverter.GetBytes(m_SequenceNumber), m_Password));
            }
        }

        public void Dispose()
        {
            try
            {
                // Close Session
                Send(0x06, 0x3C, BitConverter.GetBytes(m_SessionId));
            }
            catch (Exception)
            {
            }
            m_Udp.Close();
        }

        internal static byte Checksum(byte[] bytes)
        {
            int sum = 0;
            foreach (byte b in bytes)
                sum += b;
            return (byte)-sum;
        }

        internal static byte[] Concat(params byte[][] parts)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] part in parts)
                all.AddRange(part);
            return all.ToArray();
        }

        internal static byte[] Slice(byte[] bytes, int start, int count)
        {
            byte[] slice = new byte[count];
            Array.Copy(bytes, start, slice, 0, count);
            return slice;
        }
    }
}
