// Replacement for the public-domain MD5Core class (outside code): hands the hashing on to .NET's MD5.
using System.Security.Cryptography;
using System.Text;

public static class MD5Core
{
    public static byte[] GetHash(byte[] input) { return MD5.HashData(input); }
    public static byte[] GetHash(string input) { return GetHash(Encoding.ASCII.GetBytes(input)); }
    public static string GetHashString(byte[] input) { return System.Convert.ToHexString(GetHash(input)); }
}
