using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ImportPETTable;

/// <summary>
/// The receiver queues each datagram that reaches the SNMP trap port; the consumer reads it as an
/// SNMPv1 trap and hands each PET to SCOM.
/// </summary>
internal partial class PETParser
{
	private const string PETEnterprise = "1.3.6.1.4.1.3183.1.1";
	private ConcurrentQueue<byte[]> m_Traps = new ConcurrentQueue<byte[]>();

	public void main()
	{
		m_Receiver.Start();
		m_Consumer.Start();
	}

	private void Receiver()
	{
		using (UdpClient listener = new UdpClient(162))
		{
			IPEndPoint sender = null;
			while (true)
			{
				m_Traps.Enqueue(listener.Receive(ref sender));
				m_fillCount.Release();
			}
		}
	}

	private void Consumer()
	{
		while (true)
		{
			m_fillCount.WaitOne();
			byte[] datagram;
			m_Traps.TryDequeue(out datagram);
			try
			{
				Parse(datagram);
			}
			catch (Exception e)
			{
				m_EventLog.WriteEntry("Unable to read a trap: " + e.Message, EventLogEntryType.Warning);
			}
		}
	}

	/// <summary>
	/// Message (version, community, Trap-PDU: enterprise, agent-addr, generic-trap, specific-trap,
	/// time-stamp, variable bindings); the first binding's value is the PET data.
	/// </summary>
	private void Parse(byte[] datagram)
	{
		int pos = 0;
		Expect(datagram, ref pos, 0x30);
		Read(datagram, ref pos, 0x02);
		Read(datagram, ref pos, 0x04);
		Expect(datagram, ref pos, 0xA4);
		string enterprise = ReadOid(datagram, ref pos);
		string agentAddr = new IPAddress(Read(datagram, ref pos, 0x40)).ToString();
		int genericTrap = ReadInteger(datagram, ref pos);
		int specificTrap = ReadInteger(datagram, ref pos);
		Read(datagram, ref pos, 0x43);
		Expect(datagram, ref pos, 0x30);
		Expect(datagram, ref pos, 0x30);
		Read(datagram, ref pos, 0x06);
		byte[] petData = Read(datagram, ref pos, 0x04);

		if (enterprise != PETEnterprise || genericTrap != 6)
		{
			m_EventLog.WriteEntry("Not a PET: enterprise " + enterprise + ", generic trap " + genericTrap + ", from " + agentAddr, EventLogEntryType.Warning);
			return;
		}

		int sensorType = (specificTrap >> 16) & 0xFF;
		int eventType = (specificTrap >> 8) & 0xFF;
		int offset = specificTrap & 0x0F;
		PETEvent pet = m_PetTable.Find(sensorType, eventType, offset);
		if (pet == null)
		{
			m_EventLog.WriteEntry("PET not in the table: sensor type " + sensorType + ", event type " + eventType + ", offset " + offset + ", from " + agentAddr, EventLogEntryType.Warning);
			return;
		}

		// Bit 7 is the direction: 0 assertion, 1 deassertion. It is cleared from the trap number so
		// that an assertion and its deassertion name the same alert; byte 28 is the sensor number.
		m_SendEventToScom.Insert(pet.Class, pet.Event, pet.Type, pet.Severity, (specificTrap & ~0x80).ToString(),
			petData[28], agentAddr, (specificTrap & 0x80) == 0, sensorType.ToString());
	}

	/// <summary>
	/// Reads a BER tag and length at pos, leaving pos at the content; returns the length.
	/// </summary>
	private static int Expect(byte[] ber, ref int pos, byte tag)
	{
		if (ber[pos++] != tag)
			throw new FormatException("BER tag " + ber[pos - 1].ToString("X2") + " where " + tag.ToString("X2") + " was expected at " + (pos - 1));
		int length = ber[pos++];
		if ((length & 0x80) != 0)
		{
			int count = length & 0x7F;
			for (length = 0; count > 0; count--)
				length = (length << 8) | ber[pos++];
		}
		if (pos + length > ber.Length)
			throw new FormatException("BER element runs past the datagram");
		return length;
	}

	private static byte[] Read(byte[] ber, ref int pos, byte tag)
	{
		byte[] content = new byte[Expect(ber, ref pos, tag)];
		Array.Copy(ber, pos, content, 0, content.Length);
		pos += content.Length;
		return content;
	}

	private static int ReadInteger(byte[] ber, ref int pos)
	{
		byte[] content = Read(ber, ref pos, 0x02);
		int value = content.Length > 0 && (content[0] & 0x80) != 0 ? -1 : 0;
		foreach (byte b in content)
			value = (value << 8) | b;
		return value;
	}

	private static string ReadOid(byte[] ber, ref int pos)
	{
		byte[] content = Read(ber, ref pos, 0x06);
		StringBuilder oid = new StringBuilder((content[0] / 40) + "." + (content[0] % 40));
		long arc = 0;
		for (int i = 1; i < content.Length; i++)
		{
			arc = (arc << 7) | (content[i] & 0x7F);
			if ((content[i] & 0x80) == 0)
			{
				oid.Append('.').Append(arc);
				arc = 0;
			}
		}
		return oid.ToString();
	}
}
