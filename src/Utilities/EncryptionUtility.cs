/*
 * Encrypts and decrypts streams with AES. Both key and IV are derived from the password through
 * PBKDF2, with the password's UTF-8 bytes as salt, so the same password always reproduces the same
 * key and IV. Input is read in 10240-byte chunks into a CryptoStream, and the result stream is
 * rewound to the start before the caller uses it.
 */
using System.IO;
using System.Security.Cryptography;

namespace ArtHistoryFlashcards
{
  public static class EncryptionUtility
  {
    public static void Encrypt(Stream unencryptedStream, string password, Stream encryptedStream)
    {
      var saltBytes = System.Text.Encoding.UTF8.GetBytes(password);

      using (var Aes = new AesManaged())
      {
        var pdb = new Rfc2898DeriveBytes(password, saltBytes);

        // Uses the maximum of the first legal size, which for AesManaged means 128-bit blocks and
        // 256-bit keys.
        Aes.BlockSize = Aes.LegalBlockSizes[0].MaxSize;
        Aes.KeySize = Aes.LegalKeySizes[0].MaxSize;

        // Key and then IV are drawn from the same derive stream, 32 bytes and then 16. Decrypt
        // draws them in this same order to get matching values.
        Aes.Key = pdb.GetBytes(Aes.KeySize / 8);
        Aes.IV = pdb.GetBytes(Aes.BlockSize / 8);

        using (var encryptor = Aes.CreateEncryptor())
        {
          var encryptedCryptoStream = new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write);
          using (var br = new BinaryReader(unencryptedStream))
          {
            int nRead = 0;
            byte[] buffer = new byte[10240];
            do
            {
              nRead = br.Read(buffer, 0, buffer.Length);
              if (nRead > 0)
                encryptedCryptoStream.Write(buffer, 0, nRead);
            } while (nRead > 0);
          }

          // Writes the final padded block. Disposing the reader above has already closed the input
          // stream, and the output must be seekable for the rewind.
          encryptedCryptoStream.FlushFinalBlock();
          encryptedStream.Seek(0, SeekOrigin.Begin);
        }
      }
    }

    public static Stream Decrypt(Stream encryptedStream, string password)
    {
      var saltBytes = System.Text.Encoding.UTF8.GetBytes(password);
      using (var Aes = new AesManaged())
      {
        var pdb = new Rfc2898DeriveBytes(password, saltBytes);

        Aes.BlockSize = Aes.LegalBlockSizes[0].MaxSize;
        Aes.KeySize = Aes.LegalKeySizes[0].MaxSize;

        Aes.Key = pdb.GetBytes(Aes.KeySize / 8);
        Aes.IV = pdb.GetBytes(Aes.BlockSize / 8);

        using (var decryptor = Aes.CreateDecryptor())
        {
          var unencryptedStream = new MemoryStream();
          var decryptedCryptoStream = new CryptoStream(unencryptedStream, decryptor, CryptoStreamMode.Write);
          using (var br = new BinaryReader(encryptedStream))
          {
            int nRead = 0;
            byte[] buffer = new byte[10240];
            do
            {
              nRead = br.Read(buffer, 0, buffer.Length);
              if (nRead > 0)
                decryptedCryptoStream.Write(buffer, 0, nRead);
            } while (nRead > 0);

          }
          // Decrypted output is collected in a MemoryStream, so the whole plaintext is held in
          // memory.
          decryptedCryptoStream.FlushFinalBlock();

          unencryptedStream.Seek(0, SeekOrigin.Begin);
          return unencryptedStream;
        }
      }
    }
  }
}
