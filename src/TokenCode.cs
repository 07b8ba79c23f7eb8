/*
 * Computes six-digit time-based codes by decoding a Base32 secret to an HMAC-SHA256 key, hashing
 * the 30-second step counter and truncating the digest; any exception yields "??????".
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DealerCodeWpf;

static class TokenCode
{
    /* ---- HMAC-SHA256(base32 secret, T) mod 1e6, T = unix_time/30 ------- */
    internal static string Code(string secret, long unixSeconds)
    {
        try
        {
            byte[] key = Base32(secret);
            long counter = unixSeconds / 30;
            // The counter goes in as 8 big-endian bytes; at 59 seconds the step is 1.
            byte[] c = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian) Array.Reverse(c);
            using var hmac = new HMACSHA256(key);
            byte[] h = hmac.ComputeHash(c);
            // An offset of 0-15 keeps off+3 inside the 32-byte digest, and 0x7f keeps code
            // non-negative.
            int off = h[h.Length - 1] & 0x0f;
            int code = ((h[off] & 0x7f) << 24 | (h[off + 1] & 0xff) << 16 |
                        (h[off + 2] & 0xff) << 8 | (h[off + 3] & 0xff)) % 1000000;
            return code.ToString("D6");
        }
        catch { return "??????"; }
    }

    private static byte[] Base32(string s)
    {
        const string A = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        s = s.TrimEnd('=').ToUpperInvariant();
        int buf = 0, bits = 0; var list = new List<byte>();
        foreach (char ch in s)
        {
            // Characters outside the alphabet, such as spaces, are skipped, and leftover bits
            // under eight are dropped.
            int v = A.IndexOf(ch);
            if (v < 0) continue;
            buf = (buf << 5) | v; bits += 5;
            if (bits >= 8) { bits -= 8; list.Add((byte)((buf >> bits) & 0xff)); }
        }
        return list.ToArray();
    }
}
