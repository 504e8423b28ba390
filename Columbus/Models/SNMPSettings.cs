namespace Columbus.Models
{
    public class SNMPSettings
    {
        /// <summary>
        /// True: community-based SNMP v1/v2 with ReadCommunity. False: SNMPv3 with the user settings.
        /// </summary>
        public bool IsV1V2 { get; set; }
        public string ReadCommunity { get; set; }
        public string Username { get; set; }
        public bool IsAuthenticationEnabled { get; set; }
        /// <summary>
        /// md5, sha1, sha224, sha256, sha384 or sha512.
        /// </summary>
        public string Hash { get; set; }
        public string AuthenticationPassword { get; set; }
        public bool IsPrivacyEnabled { get; set; }
        /// <summary>
        /// des or aes.
        /// </summary>
        public string Encryption { get; set; }
        public string PrivacyPassword { get; set; }
        /// <summary>
        /// In milliseconds.
        /// </summary>
        public int Timeout { get; set; }
    }
}
