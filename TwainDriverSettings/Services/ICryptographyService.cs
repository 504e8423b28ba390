/*
 * Pairs string encryption with decryption and Base64 encoding with decoding, each taking and
 * returning a string.
 */
namespace TwainDriverSettings.Services
{
    internal interface ICryptographyService
    {
        string EncryptString(string text);

        string DecryptString(string text);

        string Base64Encode(string text);

        string Base64Decode(string text);
    }
}
