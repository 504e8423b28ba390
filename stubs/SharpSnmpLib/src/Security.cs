// Stand-in for Lextm.SharpSnmpLib (namespace Lextm.SharpSnmpLib.Security): the User-based Security
// Model (RFC 3414) with HMAC-MD5-96 and HMAC-SHA-96, the HMAC-SHA-2 protocols of RFC 7860, DES-CBC
// privacy (RFC 3414 8) and AES-128-CFB privacy (RFC 3826), on .NET's cryptography.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Lextm.SharpSnmpLib.Security
{
    /// <summary>
    /// msgSecurityParameters of USM (RFC 3414 2.4).
    /// </summary>
    public sealed class SecurityParameters
    {
        public SecurityParameters(OctetString engineId, Integer32 engineBoots, Integer32 engineTime, OctetString userName, OctetString authenticationParameters, OctetString privacyParameters)
        {
            EngineId = engineId;
            EngineBoots = engineBoots;
            EngineTime = engineTime;
            UserName = userName;
            AuthenticationParameters = authenticationParameters;
            PrivacyParameters = privacyParameters;
        }

        public OctetString EngineId { get; }
        public Integer32 EngineBoots { get; }
        public Integer32 EngineTime { get; }
        public OctetString UserName { get; }
        public OctetString AuthenticationParameters { get; }
        public OctetString PrivacyParameters { get; }
    }

    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Length of the MAC carried in msgAuthenticationParameters; 0 without authentication.
        /// </summary>
        int DigestLength { get; }

        /// <summary>
        /// The key made from a password and localized to an engine ID (RFC 3414 2.6, A.2).
        /// </summary>
        byte[] PasswordToKey(byte[] password, byte[] engineId);

        /// <summary>
        /// The MAC of a whole message whose msgAuthenticationParameters are zero-filled, keyed with
        /// this provider's password localized to engineId.
        /// </summary>
        byte[] ComputeHash(byte[] message, byte[] engineId);
    }

    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        public static readonly DefaultAuthenticationProvider Instance = new DefaultAuthenticationProvider();

        private DefaultAuthenticationProvider()
        {
        }

        public int DigestLength => 0;
        public byte[] PasswordToKey(byte[] password, byte[] engineId) => password;
        public byte[] ComputeHash(byte[] message, byte[] engineId) => Array.Empty<byte>();
    }

    /// <summary>
    /// USM authentication on one of .NET's hash algorithms: HMAC truncated to DigestLength.
    /// </summary>
    public abstract class HashAuthenticationProvider : IAuthenticationProvider
    {
        private readonly HashAlgorithmName _algorithm;
        private readonly byte[] _password;

        internal HashAuthenticationProvider(HashAlgorithmName algorithm, int digestLength, OctetString phrase)
        {
            _algorithm = algorithm;
            DigestLength = digestLength;
            _password = phrase.GetRaw();
        }

        public int DigestLength { get; }

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            // 1 MiB of the repeated password is hashed, then the digest is localized: H(Ku | engineID | Ku).
            var expanded = new byte[1048576];
            for (var i = 0; i < expanded.Length; i++)
                expanded[i] = password[i % password.Length];
            using var hash = IncrementalHash.CreateHash(_algorithm);
            hash.AppendData(expanded);
            var ku = hash.GetHashAndReset();
            hash.AppendData(ku.Concat(engineId).Concat(ku).ToArray());
            return hash.GetHashAndReset();
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            using var hmac = IncrementalHash.CreateHMAC(_algorithm, PasswordToKey(_password, engineId));
            hmac.AppendData(message);
            return hmac.GetHashAndReset().Take(DigestLength).ToArray();
        }
    }

    public sealed class MD5AuthenticationProvider : HashAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString phrase) : base(HashAlgorithmName.MD5, 12, phrase)
        {
        }
    }

    public sealed class SHA1AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString phrase) : base(HashAlgorithmName.SHA1, 12, phrase)
        {
        }
    }

    public sealed class SHA256AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA256AuthenticationProvider(OctetString phrase) : base(HashAlgorithmName.SHA256, 24, phrase)
        {
        }
    }

    public sealed class SHA384AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA384AuthenticationProvider(OctetString phrase) : base(HashAlgorithmName.SHA384, 32, phrase)
        {
        }
    }

    public sealed class SHA512AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA512AuthenticationProvider(OctetString phrase) : base(HashAlgorithmName.SHA512, 48, phrase)
        {
        }
    }

    public interface IPrivacyProvider
    {
        IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// Encrypts a scoped PDU for the engine in parameters; privacyParameters is the salt to send.
        /// </summary>
        byte[] Encrypt(byte[] data, SecurityParameters parameters, out byte[] privacyParameters);

        /// <summary>
        /// Decrypts encryptedPDU with the engine and salt in parameters.
        /// </summary>
        byte[] Decrypt(byte[] data, SecurityParameters parameters);
    }

    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public static readonly IPrivacyProvider DefaultPair = new DefaultPrivacyProvider(DefaultAuthenticationProvider.Instance);

        public DefaultPrivacyProvider(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] data, SecurityParameters parameters, out byte[] privacyParameters)
        {
            privacyParameters = Array.Empty<byte>();
            return data;
        }

        public byte[] Decrypt(byte[] data, SecurityParameters parameters) => data;
    }

    /// <summary>
    /// CBC-DES: key = first 8 bytes of the localized key, IV = its last 8 bytes XOR the salt
    /// (engine boots, then a counter).
    /// </summary>
    public sealed class DESPrivacyProvider : IPrivacyProvider
    {
        private static int _salt = RandomNumberGenerator.GetInt32(int.MaxValue);
        private readonly byte[] _phrase;

        public DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            _phrase = phrase.GetRaw();
            AuthenticationProvider = auth;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] data, SecurityParameters parameters, out byte[] privacyParameters)
        {
            privacyParameters = Ber.BigEndian(parameters.EngineBoots.ToInt32()).Concat(Ber.BigEndian(Interlocked.Increment(ref _salt))).ToArray();
            using var des = Create(parameters, privacyParameters, out var iv);
            return des.EncryptCbc(data.Concat(new byte[(8 - data.Length % 8) % 8]).ToArray(), iv, PaddingMode.None);
        }

        public byte[] Decrypt(byte[] data, SecurityParameters parameters)
        {
            using var des = Create(parameters, parameters.PrivacyParameters.GetRaw(), out var iv);
            return des.DecryptCbc(data, iv, PaddingMode.None);
        }

        private DES Create(SecurityParameters parameters, byte[] salt, out byte[] iv)
        {
            var key = AuthenticationProvider.PasswordToKey(_phrase, parameters.EngineId.GetRaw());
            iv = key.Skip(8).Take(8).Zip(salt, (k, s) => (byte)(k ^ s)).ToArray();
            var des = DES.Create();
            des.Key = key.Take(8).ToArray();
            return des;
        }
    }

    /// <summary>
    /// AES-128 in CFB-128: key = first 16 bytes of the localized key, IV = engine boots, engine
    /// time and the 64-bit salt.
    /// </summary>
    public sealed class AESPrivacyProvider : IPrivacyProvider
    {
        private static long _salt = RandomNumberGenerator.GetInt32(int.MaxValue);
        private readonly byte[] _phrase;

        public AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            _phrase = phrase.GetRaw();
            AuthenticationProvider = auth;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] data, SecurityParameters parameters, out byte[] privacyParameters)
        {
            var salt = Interlocked.Increment(ref _salt);
            privacyParameters = Ber.BigEndian((int)(salt >> 32)).Concat(Ber.BigEndian((int)salt)).ToArray();
            return Cfb(data, parameters, privacyParameters, true);
        }

        public byte[] Decrypt(byte[] data, SecurityParameters parameters) => Cfb(data, parameters, parameters.PrivacyParameters.GetRaw(), false);

        private byte[] Cfb(byte[] data, SecurityParameters parameters, byte[] salt, bool encrypt)
        {
            using var aes = Aes.Create();
            aes.Key = AuthenticationProvider.PasswordToKey(_phrase, parameters.EngineId.GetRaw()).Take(16).ToArray();
            var feedback = Ber.BigEndian(parameters.EngineBoots.ToInt32()).Concat(Ber.BigEndian(parameters.EngineTime.ToInt32())).Concat(salt).ToArray();
            var result = new byte[data.Length];
            for (var i = 0; i < data.Length; i += 16)
            {
                var stream = aes.EncryptEcb(feedback, PaddingMode.None);
                var n = Math.Min(16, data.Length - i);
                for (var j = 0; j < n; j++)
                    result[i + j] = (byte)(data[i + j] ^ stream[j]);
                feedback = (encrypt ? result : data).AsSpan(i, n).ToArray();
            }
            return result;
        }
    }

    /// <summary>
    /// The users whose messages can be authenticated and decrypted, by user name.
    /// </summary>
    public sealed class UserRegistry
    {
        private readonly Dictionary<string, IPrivacyProvider> _users = new Dictionary<string, IPrivacyProvider>();

        internal void Add(OctetString userName, IPrivacyProvider privacy) => _users[userName.ToString()] = privacy;

        internal IPrivacyProvider Find(OctetString userName) => _users.TryGetValue(userName.ToString(), out var privacy) ? privacy : null;
    }
}
