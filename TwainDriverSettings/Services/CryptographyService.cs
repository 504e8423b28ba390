/*
 * Wraps four cdecl entry points of a native library loaded from a fixed absolute path. Each public
 * method returns an empty string for null or empty input. Otherwise it passes the UTF-8 bytes of
 * the string and reads the returned pointer back as a UTF-8 string. ScannerService stores scanner
 * names through the Base64 pair and user names and passwords through the encrypt pair.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TwainDriverSettings.Services
{
    public class CryptographyService : ICryptographyService
    {
        /// <summary>
        /// The library must exist at this exact path at run time. It is loaded on the first call
        /// into it, and a missing file surfaces as an exception from that call.
        /// </summary>
        [DllImport(@"C:\Windows\twain_32\GARVIVEX\KmCryptLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Encrypt")]
        internal static extern IntPtr Encrypt(byte[] utf8str);

        [DllImport(@"C:\Windows\twain_32\GARVIVEX\KmCryptLib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Decrypt")]
        internal static extern IntPtr Decrypt(byte[] utf8str);

        [DllImport(@"C:\Windows\twain_32\GARVIVEX\KmCryptLib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Base64Encode")]
        internal static extern IntPtr Base64Encode(byte[] utf8str);

        [DllImport(@"C:\Windows\twain_32\GARVIVEX\KmCryptLib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Base64Decode")]
        internal static extern IntPtr Base64Decode(byte[] utf8str);

        public string EncryptString(string plaintext) 
        {
            if (plaintext == null || plaintext == string.Empty)
            {
                return string.Empty;
            }

            // Unlike the other three wrappers, this one does not catch exceptions from the native
            // call, so they reach the caller.
            return Marshal.PtrToStringUTF8(Encrypt(Encoding.UTF8.GetBytes(plaintext)));
        }

        public string DecryptString(string ciphertext) 
        {
            if (ciphertext == null || ciphertext == string.Empty)
            {
                return string.Empty;
            }

            try
            {
                // Any exception, including failure to load the library, yields an empty string, so
                // LoadScanners gets empty credentials rather than an error.
                return Marshal.PtrToStringUTF8(Decrypt(Encoding.UTF8.GetBytes(ciphertext)));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public string Base64Encode(string plaintext) 
        {
            if (plaintext == null || plaintext == string.Empty)
            {
                return string.Empty;
            }

            try
            {
                return Marshal.PtrToStringUTF8(Base64Encode(Encoding.UTF8.GetBytes(plaintext)));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public string Base64Decode(string Base64_str) 
        {
            if (Base64_str == null || Base64_str == string.Empty)
            {
                return string.Empty;
            }

            try
            {
                return Marshal.PtrToStringUTF8(Base64Decode(Encoding.UTF8.GetBytes(Base64_str)));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

    }
}
