using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace JetDrive.Helper {
    /// <summary>
    /// AES-256 in CBC mode with the default PKCS7 padding, text as UTF-8 and output as Base64. Key
    /// and IV come from PBKDF2 over the SHA-256 of the password, with a fixed salt and 1000
    /// iterations. The same text and password therefore always give the same output.
    /// </summary>
    class AesCipher {
        public static string AES_Decrypt(string encrypted, string password) {

            // Input that is not Base64 throws FormatException. A wrong password normally fails
            // with CryptographicException at the padding check when the stream closes.
            byte[] cipherBytes = System.Convert.FromBase64String(encrypted);


            // Convert strings into byte arrays.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);

            // Hash the password with SHA256.
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

            byte[] bytesDecrypted = null;

            // Salt bytes must be at least 8 bytes long.
            byte[] saltBytes = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            // Create a MemoryStream that is going to accept the
            // decrypted bytes.
            using (MemoryStream ms = new MemoryStream()) {
                // Create a symmetric algorithm.
                using (RijndaelManaged RMCrypto = new RijndaelManaged()) {
                    RMCrypto.KeySize = 256;
                    RMCrypto.BlockSize = 128;
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    RMCrypto.Key = key.GetBytes(RMCrypto.KeySize / 8);
                    // The key takes the first 32 derived bytes and the IV the next 16. Both
                    // methods must keep this order and these parameters, or decryption fails.
                    RMCrypto.IV = key.GetBytes(RMCrypto.BlockSize / 8);
                    RMCrypto.Mode = CipherMode.CBC;

                    // We are going to read from the input stream and
                    // decrypt
                    // into the output stream.
                    using (CryptoStream cs = new CryptoStream(ms, RMCrypto.CreateDecryptor(), CryptoStreamMode.Write)) {

                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        // Closing writes the final padded block. ms.ToArray still returns the data
                        // after the MemoryStream is closed.
                        cs.Close();
                    }

                    // Get decrypted bytes from the memory stream.
                    bytesDecrypted = ms.ToArray();
                }
            }


            return Encoding.UTF8.GetString(bytesDecrypted);
        }

        public static string AES_Encrypt(string text, string password) {
            // Convert strings into byte arrays.
            byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(text);
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);

            // Hash the password with SHA256
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

            byte[] bytesEncrypted = null;

            // Salt bytes must be at least 8 bytes.
            byte[] saltBytes = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            // Create a MemoryStream to accept the encrypted bytes 
            using (MemoryStream ms = new MemoryStream()) {
                // Create a symmetric algorithm.
                using (RijndaelManaged RMCrypto = new RijndaelManaged()) {
                    RMCrypto.KeySize = 256;
                    RMCrypto.BlockSize = 128;
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    RMCrypto.Key = key.GetBytes(RMCrypto.KeySize / 8);
                    RMCrypto.IV = key.GetBytes(RMCrypto.BlockSize / 8);
                    RMCrypto.Mode = CipherMode.CBC;

                    // We are going to write the encrypted bytes to the
                    // MemoryStream that is connected to the input stream.
                    using (CryptoStream cs = new CryptoStream(ms, RMCrypto.CreateEncryptor(), CryptoStreamMode.Write)) {

                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        cs.Close();
                    }

                    // Get encrypted bytes from the memory stream.
                    bytesEncrypted = ms.ToArray();
                }
            }

            // Return encrypted bytes as string
            return System.Convert.ToBase64String(bytesEncrypted);
        }
    }
}
