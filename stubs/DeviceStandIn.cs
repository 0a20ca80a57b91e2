// Stand-in for the display device (not the real device): a console program run under Mono that
// opens the far end of the serial line and answers Owen frames addressed to it, as one device at each
// address given (8-bit framing up to 255, 11-bit above). Each device keeps the bytes written to each
// name hash and answers reads from them, answers its own dEv, vEr and StAt (0, no errors), echoes
// writes, answers an unknown hash with the N.err error; another address gets no answer.
// Usage: mono DeviceStandIn.exe PORT [ADDRESS...]
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

static class DeviceStandIn
{
    const ushort HashError = 0x0233;
    const byte CodeUnknownName = 0x28;

    static ushort Step(ushort crc, byte value, int steps)
    {
        for (int i = 0; i < steps; i++, value <<= 1)
            crc = ((value ^ (crc >> 8)) & 0x80) != 0 ? (ushort)((crc << 1) ^ 0x8F57) : (ushort)(crc << 1);
        return crc;
    }

    static ushort Hash(string name)
    {
        var codes = new List<int>();
        foreach (char c in name)
        {
            if (c == '.') { codes[codes.Count - 1]++; continue; }
            int code = char.IsDigit(c) ? c - '0' : char.IsLetter(c) ? char.ToUpperInvariant(c) - 'A' + 10
                : c == '-' ? 36 : c == '_' ? 37 : c == '/' ? 38 : 39;
            codes.Add(code * 2);
        }
        while (codes.Count < 4) codes.Add(78);
        ushort hash = 0;
        for (int i = 0; i < 4; i++) hash = Step(hash, (byte)(codes[i] << 1), 7);
        return hash;
    }

    static byte[] Text(string value)
    {
        byte[] data = Encoding.GetEncoding(1251).GetBytes(value);
        Array.Reverse(data);
        return data;
    }

    static void Send(SerialPort port, List<byte> packet)
    {
        ushort crc = 0;
        foreach (byte b in packet) crc = Step(crc, b, 8);
        packet.Add((byte)(crc >> 8));
        packet.Add((byte)crc);
        var frame = new StringBuilder("#");
        foreach (byte b in packet) frame.Append((char)('G' + (b >> 4))).Append((char)('G' + (b & 0xF)));
        port.Write(frame.Append('\r').ToString());
    }

    static void Main(string[] args)
    {
        var devices = new Dictionary<int, Dictionary<ushort, byte[]>>();
        string[] addresses = args.Length > 1 ? args : new[] { args[0], "1" };
        for (int i = 1; i < addresses.Length; i++)
            devices[int.Parse(addresses[i])] = new Dictionary<ushort, byte[]>
            {
                { Hash("dEv"), Text("IND4") },
                { Hash("vEr"), Text("1.00") },
                { Hash("StAt"), new byte[] { 0 } }
            };

        var port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
        port.Open();
        Console.WriteLine("device stand-in: addresses {0} on {1}", string.Join(", ", devices.Keys), args[0]);
        while (true)
        {
            while (port.ReadChar() != '#') { }
            string text = port.ReadTo("\r");
            var bytes = new List<byte>();
            for (int i = 0; i + 1 < text.Length; i += 2)
                bytes.Add((byte)(((text[i] - 'G') << 4) | ((text[i + 1] - 'G') & 0xF)));
            if (bytes.Count < 6) continue;
            ushort crc = 0;
            for (int i = 0; i < bytes.Count - 2; i++) crc = Step(crc, bytes[i], 8);
            if (crc != (bytes[bytes.Count - 2] << 8 | bytes[bytes.Count - 1])) continue;

            int to = -1;
            foreach (int address in devices.Keys)
                if (address > 255 ? (bytes[0] << 3 | bytes[1] >> 5) == address : bytes[0] == address && (bytes[1] & 0xE0) == 0)
                    to = address;
            if (to < 0) continue;
            var values = devices[to];

            ushort hash = (ushort)(bytes[2] << 8 | bytes[3]);
            var head = bytes.GetRange(0, 2);
            head[1] &= 0xE0;
            if ((bytes[1] & 0x10) == 0)
            {
                // Запись: данные сохраняются, пакет возвращается эхом.
                values[hash] = bytes.GetRange(4, bytes[1] & 0xF).ToArray();
                Send(port, bytes.GetRange(0, bytes.Count - 2));
                continue;
            }

            byte[] data;
            var answer = new List<byte>(head);
            if (values.TryGetValue(hash, out data))
            {
                answer[1] |= (byte)data.Length;
                answer.Add((byte)(hash >> 8));
                answer.Add((byte)hash);
                answer.AddRange(data);
            }
            else
            {
                answer[1] |= 3;
                answer.AddRange(new[] { (byte)(HashError >> 8), (byte)(HashError & 0xFF), CodeUnknownName, (byte)(hash >> 8), (byte)hash });
            }
            Send(port, answer);
        }
    }
}
