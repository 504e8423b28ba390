using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

namespace Columbus.Models.SNMPv3
{
    /// <summary>
    /// usmHMAC128SHA224AuthProtocol (RFC 7860): HMAC-SHA-224 truncated to 16 bytes, keyed with the
    /// password localized to the agent's engine ID (RFC 3414 2.6).
    /// </summary>
    public class SHA224AuthenticationProvider : IAuthenticationProvider
    {
        private readonly byte[] _password;

        public SHA224AuthenticationProvider(OctetString phrase)
        {
            _password = phrase.GetRaw();
        }

        public int DigestLength => 16;

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            // The password repeated to 1 MiB and hashed; that hash, the engine ID and the hash again, hashed.
            var digest = new Sha224Digest();
            for (var i = 0; i < 1048576; i++)
                digest.Update(password[i % password.Length]);
            var ku = new byte[digest.GetDigestSize()];
            digest.DoFinal(ku, 0);

            digest.BlockUpdate(ku, 0, ku.Length);
            digest.BlockUpdate(engineId, 0, engineId.Length);
            digest.BlockUpdate(ku, 0, ku.Length);
            var kul = new byte[digest.GetDigestSize()];
            digest.DoFinal(kul, 0);
            return kul;
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            var hmac = new HMac(new Sha224Digest());
            hmac.Init(new KeyParameter(PasswordToKey(_password, engineId)));
            hmac.BlockUpdate(message, 0, message.Length);
            var mac = new byte[hmac.GetMacSize()];
            hmac.DoFinal(mac, 0);
            return mac[..DigestLength];
        }
    }
}
