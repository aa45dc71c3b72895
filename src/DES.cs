/*
 * Encrypts and decrypts UTF-8 text with DES. Every call uses the constructor's byte array as the
 * IV and derives the key from a string passed in. DesEncrypt returns Base64, and DesDecrypt
 * reverses it, returning an empty string on any failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class DES
{
    private byte[] keyvi;

    public DES(byte[] keyvi)
    {
        this.keyvi = keyvi;
    }
    public string DesEncrypt(string normalTxt, string EncryptKey)
    {
        // The key is forced to 8 characters: "abc" pads to "00000abc", "abcdefghij" cuts to
        // "abcdefgh"; ASCII keys then give the 8 bytes DES takes.
        byte[] rgbKey = Encoding.UTF8.GetBytes(EncryptKey.PadLeft(8, '0').Substring(0, 8));
        byte[] bytes = Encoding.UTF8.GetBytes(normalTxt);
        using (MemoryStream stream = new MemoryStream())
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            CryptoStream stream2 = new CryptoStream(stream, provider.CreateEncryptor(rgbKey, keyvi), CryptoStreamMode.Write);
            stream2.Write(bytes, 0, bytes.Length);
            // Writes the final padded block, which stream.ToArray would otherwise lack.
            stream2.FlushFinalBlock();
            return Convert.ToBase64String(stream.ToArray());
        }
    }
    public string DesDecrypt(string securityTxt, string EncryptKey)
    {
        try
        {
            byte[] buffer = Convert.FromBase64String(securityTxt);
            byte[] rgbKey = Encoding.UTF8.GetBytes(EncryptKey.PadLeft(8, '0').Substring(0, 8));
            using (MemoryStream stream = new MemoryStream())
            {
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                CryptoStream stream2 = new CryptoStream(stream, provider.CreateDecryptor(rgbKey, keyvi), CryptoStreamMode.Write);
                stream2.Write(buffer, 0, buffer.Length);
                stream2.FlushFinalBlock();
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
        catch (Exception)
        {
            // Bad Base64, a mismatched key or IV and broken padding all end here.
            return string.Empty;
        }
    }
}
