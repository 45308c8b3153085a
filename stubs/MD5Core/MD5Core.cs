// Replacement for the public-domain MD5Core class (outside code): hands the hashing on to .NET's MD5.
using System.Security.Cryptography;

public static class MD5Core
{
    public static byte[] GetHash(byte[] input) { return MD5.HashData(input); }
}
