using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;
using System;
using System.Linq;

namespace Columbus.Models.SNMPv3
{
    /// <summary>
    /// usmHMAC128SHA224AuthProtocol (RFC 7860): HMAC-SHA-224 truncated to 16 bytes, keyed with the
    /// password localized to the agent's engine ID (RFC 3414 2.6). .NET has no SHA-224, so the hash
    /// is computed here (FIPS 180-4 6.3).
    /// </summary>
    public class SHA224AuthenticationProvider : IAuthenticationProvider
    {
        private static readonly uint[] K =
        {
            0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
            0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
            0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
            0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
            0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
            0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
            0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
            0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
        };

        private readonly byte[] _password;

        public SHA224AuthenticationProvider(OctetString phrase)
        {
            _password = phrase.GetRaw();
        }

        public int DigestLength => 16;

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            var expanded = new byte[1048576];
            for (var i = 0; i < expanded.Length; i++)
                expanded[i] = password[i % password.Length];
            var ku = Hash(expanded);
            return Hash(ku.Concat(engineId).Concat(ku).ToArray());
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            // HMAC (RFC 2104) with the 64-byte block of SHA-224.
            var key = PasswordToKey(_password, engineId).Concat(new byte[64 - 28]).ToArray();
            var inner = Hash(key.Select(b => (byte)(b ^ 0x36)).Concat(message).ToArray());
            return Hash(key.Select(b => (byte)(b ^ 0x5c)).Concat(inner).ToArray()).Take(DigestLength).ToArray();
        }

        private static byte[] Hash(byte[] data)
        {
            uint[] h = { 0xc1059ed8, 0x367cd507, 0x3070dd17, 0xf70e5939, 0xffc00b31, 0x68581511, 0x64f98fa7, 0xbefa4fa4 };
            var length = (data.Length + 8) / 64 * 64 + 64;
            var padded = new byte[length];
            data.CopyTo(padded, 0);
            padded[data.Length] = 0x80;
            var bits = (ulong)data.Length * 8;
            for (var i = 0; i < 8; i++)
                padded[length - 1 - i] = (byte)(bits >> (8 * i));

            var w = new uint[64];
            for (var block = 0; block < length; block += 64)
            {
                for (var t = 0; t < 16; t++)
                    w[t] = (uint)(padded[block + 4 * t] << 24 | padded[block + 4 * t + 1] << 16 | padded[block + 4 * t + 2] << 8 | padded[block + 4 * t + 3]);
                for (var t = 16; t < 64; t++)
                    w[t] = (Rotr(w[t - 2], 17) ^ Rotr(w[t - 2], 19) ^ (w[t - 2] >> 10)) + w[t - 7]
                        + (Rotr(w[t - 15], 7) ^ Rotr(w[t - 15], 18) ^ (w[t - 15] >> 3)) + w[t - 16];

                uint a = h[0], b = h[1], c = h[2], d = h[3], e = h[4], f = h[5], g = h[6], hh = h[7];
                for (var t = 0; t < 64; t++)
                {
                    var t1 = hh + (Rotr(e, 6) ^ Rotr(e, 11) ^ Rotr(e, 25)) + ((e & f) ^ (~e & g)) + K[t] + w[t];
                    var t2 = (Rotr(a, 2) ^ Rotr(a, 13) ^ Rotr(a, 22)) + ((a & b) ^ (a & c) ^ (b & c));
                    hh = g;
                    g = f;
                    f = e;
                    e = d + t1;
                    d = c;
                    c = b;
                    b = a;
                    a = t1 + t2;
                }
                h[0] += a;
                h[1] += b;
                h[2] += c;
                h[3] += d;
                h[4] += e;
                h[5] += f;
                h[6] += g;
                h[7] += hh;
            }
            return h.Take(7).SelectMany(x => new[] { (byte)(x >> 24), (byte)(x >> 16), (byte)(x >> 8), (byte)x }).ToArray();
        }

        private static uint Rotr(uint x, int n) => (x >> n) | (x << (32 - n));
    }
}
