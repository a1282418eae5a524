using System;
using System.IO;

namespace ZalleZa.Core.Cosmetics;

// The host's points message as bytes: version, points, delta, reason, enabled, percent
// (little-endian). A payload of another version or shape is refused with InvalidDataException,
// which the network side reports as a message from another version of the mod.
public static class PointsCodec
{
    private const byte Version = 1;
    // 1 version + 4 points + 4 delta + 1 reason + 1 enabled + 1 percent.
    private const int Size = 12;

    public static byte[] Encode(PointsMessage message)
    {
        byte[] data = new byte[Size];
        data[0] = Version;
        WriteInt(data, 1, message.Points);
        WriteInt(data, 5, message.Delta);
        data[9] = (byte)message.Reason;
        data[10] = message.Enabled ? (byte)1 : (byte)0;
        // The percent is 0..100 on the host; clamped so it always fits one byte.
        data[11] = (byte)Math.Max(0, Math.Min(100, message.Percent));
        return data;
    }

    public static PointsMessage Decode(byte[] data)
    {
        if (data == null || data.Length != Size)
            throw new InvalidDataException($"Tamanho {data?.Length ?? -1}, esperado {Size}");
        if (data[0] != Version)
            throw new InvalidDataException($"Versão {data[0]}, esperada {Version}");
        int points = ReadInt(data, 1);
        int delta = ReadInt(data, 5);
        byte reason = data[9];
        if (points < 0 || reason > (byte)PointsReason.Reset || data[10] > 1 || data[11] > 100)
            throw new InvalidDataException("Valores fora do formato");
        return new PointsMessage(points, delta, (PointsReason)reason, data[10] == 1, data[11]);
    }

    private static void WriteInt(byte[] data, int at, int value)
    {
        for (int i = 0; i < 4; i++) data[at + i] = (byte)(value >> (8 * i));
    }

    private static int ReadInt(byte[] data, int at)
        => data[at] | data[at + 1] << 8 | data[at + 2] << 16 | data[at + 3] << 24;
}
