// Stand-in for a BMC (a device): answers the RMCP/ASF presence ping and the IPMI v1.5 LAN commands
// that the discovery library sends (session with MD5 authentication for one user, FRU device 0
// built from the given maker and product, LAN alert destinations and PEF settings), on UDP port 623
// of the given address. It keeps and prints each setting that it receives.
//   mono Bmc.exe 127.0.0.2 admin admin Alririo R2000
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

class Bmc
{
    static string user;
    static byte[] password = new byte[16];
    static byte[] fru;
    static uint pendingSession, activeSession;
    static byte[] challenge;
    static uint outboundSequence;
    static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
    static readonly Random random = new Random();

    static void Main(string[] args)
    {
        user = args[1];
        Encoding.ASCII.GetBytes(args[2]).CopyTo(password, 0);
        fru = BuildFru(args[3], args[4]);
        UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(args[0]), 623));
        Console.WriteLine("BMC of {0} {1} listening on {2}:623", args[3], args[4], args[0]);
        while (true)
        {
            IPEndPoint from = null;
            byte[] packet = udp.Receive(ref from);
            byte[] reply = packet.Length > 8 && packet[3] == 0x06 && packet[8] == 0x80 ? Pong(packet)
                : packet.Length > 20 && packet[3] == 0x07 ? Ipmi(packet) : null;
            if (reply != null)
                udp.Send(reply, reply.Length, from);
        }
    }

    static byte[] Pong(byte[] ping)
    {
        // ASF presence pong: IPMI supported (bit 7) with ASF 1.0.
        byte[] pong = new byte[28];
        new byte[] { 0x06, 0x00, 0xFF, 0x06, 0x00, 0x00, 0x11, 0xBE, 0x40, ping[9], 0x00, 0x10, 0x00, 0x00, 0x11, 0xBE }.CopyTo(pong, 0);
        pong[20] = 0x81;
        return pong;
    }

    static byte[] Ipmi(byte[] packet)
    {
        byte authType = packet[4];
        uint sequence = BitConverter.ToUInt32(packet, 5);
        uint session = BitConverter.ToUInt32(packet, 9);
        int pos = authType == 0 ? 13 : 29;
        byte[] message = packet.Skip(pos + 1).Take(packet[pos]).ToArray();
        byte netFn = (byte)(message[1] >> 2), cmd = message[5];
        byte[] data = message.Skip(6).Take(message.Length - 7).ToArray();

        // A message whose MD5 code doesn't match the password gets no answer.
        if (authType == 2 && !AuthCode(session, message, sequence).SequenceEqual(packet.Skip(13).Take(16)))
            return null;
        bool inSession = authType == 2 && session == activeSession && session != 0;
        bool sessionless = netFn == 0x06 && (cmd == 0x38 || cmd == 0x39);
        bool activating = netFn == 0x06 && cmd == 0x3A && authType == 2 && session == pendingSession;
        byte[] response = sessionless || activating || inSession ? Handle(netFn, cmd, data) : new byte[] { 0xD4 };
        if (response == null)
            return null;

        byte[] header = { 0x81, (byte)((netFn + 1) << 2) };
        byte[] body = new byte[] { 0x20, message[4], cmd }.Concat(response).ToArray();
        byte[] reply = header.Concat(new[] { Checksum(header) }).Concat(body).Concat(new[] { Checksum(body) }).ToArray();
        uint replySequence = inSession ? ++outboundSequence : 0;
        IEnumerable<byte> sessionHeader = new[] { authType }.Concat(BitConverter.GetBytes(replySequence)).Concat(BitConverter.GetBytes(session));
        if (authType == 2)
            sessionHeader = sessionHeader.Concat(AuthCode(session, reply, replySequence));
        return new byte[] { 0x06, 0x00, 0xFF, 0x07 }.Concat(sessionHeader).Concat(new[] { (byte)reply.Length }).Concat(reply).ToArray();
    }

    /// <summary>Completion code and response data of one request.</summary>
    static byte[] Handle(byte netFn, byte cmd, byte[] data)
    {
        switch (netFn << 8 | cmd)
        {
            case 0x0638: // Get Channel Authentication Capabilities: channel 1, MD5 only
                return new byte[] { 0x00, 0x01, 0x04, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 };
            case 0x0639: // Get Session Challenge
                if (data[0] != 2 || Encoding.ASCII.GetString(data, 1, 16).TrimEnd('\0') != user)
                    return new byte[] { 0x81 };
                pendingSession = (uint)random.Next(1, int.MaxValue);
                challenge = new byte[16];
                random.NextBytes(challenge);
                return new byte[] { 0x00 }.Concat(BitConverter.GetBytes(pendingSession)).Concat(challenge).ToArray();
            case 0x063A: // Activate Session
                if (!data.Skip(2).Take(16).SequenceEqual(challenge))
                    return null;
                activeSession = pendingSession;
                outboundSequence = BitConverter.ToUInt32(data, 18);
                return new byte[] { 0x00, 0x02 }.Concat(BitConverter.GetBytes(activeSession)).Concat(BitConverter.GetBytes(1u)).Concat(new byte[] { 0x04 }).ToArray();
            case 0x063B: // Set Session Privilege Level
                return new byte[] { 0x00, data[0] };
            case 0x063C: // Close Session
                activeSession = 0;
                return new byte[] { 0x00 };
            case 0x0A10: // Get FRU Inventory Area Info
                return new byte[] { 0x00, (byte)fru.Length, (byte)(fru.Length >> 8), 0x00 };
            case 0x0A11: // Read FRU Data
                byte[] piece = fru.Skip(data[1] | data[2] << 8).Take(data[3]).ToArray();
                return new byte[] { 0x00, (byte)piece.Length }.Concat(piece).ToArray();
            case 0x0C01: // Set LAN Configuration Parameters
                Keep("LAN configuration parameter " + data[1], data.Skip(2).ToArray());
                if (data[1] == 19)
                    Console.WriteLine("Alert destination {0}: {1}", data[2], new IPAddress(data.Skip(5).Take(4).ToArray()));
                return new byte[] { 0x00 };
            case 0x0412: // Set PEF Configuration Parameters
                Keep("PEF configuration parameter " + data[0], data.Skip(1).ToArray());
                return new byte[] { 0x00 };
            default:
                return new byte[] { 0xC1 };
        }
    }

    static void Keep(string name, byte[] value)
    {
        // Entries of a table (selector first) are kept apart.
        string key = name + (value.Length > 1 ? " entry " + value[0] : "");
        settings[key] = BitConverter.ToString(value);
        Console.WriteLine("{0}: {1}", key, settings[key]);
    }

    static byte[] AuthCode(uint session, byte[] message, uint sequence)
    {
        using (MD5 md5 = MD5.Create())
            return md5.ComputeHash(password.Concat(BitConverter.GetBytes(session)).Concat(message).Concat(BitConverter.GetBytes(sequence)).Concat(password).ToArray());
    }

    static byte Checksum(IEnumerable<byte> bytes)
    {
        return (byte)-bytes.Sum(b => b);
    }

    /// <summary>Common header and a product info area holding the maker and product names.</summary>
    static byte[] BuildFru(string maker, string product)
    {
        List<byte> area = new List<byte> { 0x01, 0x00, 0x00 };
        foreach (string field in new[] { maker, product, "", "", "", "", "" })
        {
            area.Add((byte)(0xC0 | field.Length));
            area.AddRange(Encoding.ASCII.GetBytes(field));
        }
        area.Add(0xC1);
        while ((area.Count + 1) % 8 != 0)
            area.Add(0x00);
        area[1] = (byte)((area.Count + 1) / 8);
        area.Add(Checksum(area));
        byte[] header = { 0x01, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00 };
        return header.Concat(new[] { Checksum(header) }).Concat(area).ToArray();
    }
}
