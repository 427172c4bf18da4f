/*
 * Signs and checks license keys. A key is the license data followed by a signature whose byte
 * count is the key length in bits divided by 8, read from the key blob by GetKeyLength. Signing
 * hashes the data with MD5, or with a 7-byte short hash for keys of 128 bits or less, rewrites any
 * leading zero bytes, then encrypts the result with the private key. Verification decrypts the
 * signature with the public key and compares it with the same hash, and stores the data on the
 * license only when they match. InvertingStream flips every byte, so writing and then reading
 * through it gives back the original bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Support
{
    class InvertingStream : System.IO.Stream
    {
        private System.IO.Stream innerStream;
        internal InvertingStream(System.IO.Stream innerStream)
        {
            this.innerStream = innerStream;
        }
        public override bool CanRead
        {
            get { return this.innerStream.CanRead; }
        }
        public override bool CanSeek
        {
            get { return this.innerStream.CanSeek; }
        }
        public override bool CanWrite
        {
            get { return this.innerStream.CanWrite; }
        }
        public override void Flush()
        {
            this.innerStream.Flush();
        }
        public override long Length
        {
            get { return this.innerStream.Length; }
        }
        public override long Position
        {
            get
            {
                return this.innerStream.Position;
            }
            set
            {
                this.innerStream.Position = value;
            }
        }
        /// <summary>
        /// Inverts only the bytes actually read, in place in the caller's buffer, from offset up to
        /// bytesRead.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = this.innerStream.Read(buffer, offset, count);
            for (int i = 0; i < bytesRead; i++)
            {
                buffer[offset + i] = (byte)~buffer[offset + i];
            }
            return bytesRead;
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return this.innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.innerStream.SetLength(value);
        }
        /// <summary>
        /// Inverts into a new array so that the caller's buffer is left unchanged.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] inverted = new byte[count];
            for (int i = 0; i < count; i++)
            {
                inverted[i] = (byte)~buffer[offset + i];
            }
            this.innerStream.Write(inverted, 0, count);
        }
    }
    class LicenseCrypto
    {
        private const uint HashSha1 = 32772;
        private const uint HashMd5 = 32771;

        public LicenseCrypto() { }
        /// <summary>
        /// Returns null when CodecHelper.IsNullOrEmpty accepts the text; otherwise hashes its UTF-8
        /// bytes as a single block.
        /// </summary>
        internal static byte[] ComputeHash(string text, uint hashType)
        {
            if (CodecHelper.IsNullOrEmpty(text))
                return null;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return ComputeHash(bytes, hashType);
        }
        internal static byte[] ComputeHash(byte[] data, uint hashType)
        {
            byte[][] blocks = { data };
            return ComputeHash(blocks, hashType);
        }
        /// <summary>
        /// Any hash type other than HashSha1 takes the MD5 path. The SHA-1 path needs at least one
        /// block, because data[0] is used to finish the hash.
        /// </summary>
        internal static byte[] ComputeHash(byte[][] data, uint hashType)
        {
            byte[] hash = null;
            if (hashType == HashSha1)
            {
                System.Security.Cryptography.HashAlgorithm algorithm = System.Security.Cryptography.SHA1.Create();
                foreach (byte[] block in data)
                    algorithm.TransformBlock(block, 0, block.Length, block, 0);
                algorithm.TransformFinalBlock(data[0], 0, 0);
                hash = algorithm.Hash;
            }
            else
            {
                Md5Hasher hasher = new Md5Hasher();
                hash = new byte[16];
                foreach (byte[] block in data)
                {
                    hasher.Update(block, 0, block.Length);
                }
                int length = hasher.DoFinal(hash, 0);
            }
            return hash;
        }

        /// <summary>
        /// When keyLength is 64, the key is decoded with CodecHelper.DecodeKey; otherwise it is
        /// read as Base64. The trailing keyLength / 8 bytes are the signature: for a 512-bit key,
        /// the last 64 bytes.
        /// </summary>
        internal static bool VerifyLicense(PollingCache license, byte[] publicKey)
        {
            int keyLength = GetKeyLength(publicKey);
            byte[] licenseBytes = (keyLength == 64)
                ? CodecHelper.DecodeKey(license.LicenseKey)
                : Convert.FromBase64String(license.LicenseKey);
            int dataLength = licenseBytes.Length - keyLength / 8;
            byte[] data = new byte[dataLength];
            System.Buffer.BlockCopy(licenseBytes, 0, data, 0, dataLength);
            byte[] signature = new byte[licenseBytes.Length - dataLength];
            System.Buffer.BlockCopy(licenseBytes, dataLength, signature, 0, signature.Length);
            bool isValid = VerifyLicense(data, signature, publicKey);
            if (isValid)
                license.SetData(data);
            return isValid;
        }

        internal static bool VerifyLicense(byte[] data, byte[] signature, byte[] publicKey)
        {

            byte[] decrypted = Encryptor.Decrypt(signature, publicKey);
            byte[] expected = null;
            if (GetKeyLength(publicKey) <= 128)
            {
                expected = ComputeShortHash(data);
            }
            else
            {
                expected = ComputeHash(data, HashMd5);
            }

            // Leading zero bytes become their 1-based position, and the loop stops at the first
            // nonzero byte: 00 00 7A becomes 01 02 7A. ComputeSignature applies the same rewrite,
            // so both sides still agree.
            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] != 0) break;
                expected[i] = (byte)(i + 1);
            }

            // Only expected.Length bytes of the decrypted value are compared, which is 7 or 16.
            bool isEqual = CodecHelper.CompareBytes(decrypted, 0, expected, 0, expected.Length);
            return isEqual;
        }

        /// <summary>
        /// Fills the array with random bytes from the cryptographic generator, none of them zero.
        /// </summary>
        internal static byte[] GenerateNonZeroBytes(int length)
        {
            byte[] bytes = new byte[length];
            RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider();
            generator.GetNonZeroBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Reads a 16-bit value at byte offset 1 of the blob and doubles it. A stored 32 gives a
        /// key length of 64.
        /// </summary>
        internal static int GetKeyLength(byte[] publicKey)
        {
            return (BitConverter.ToInt16(publicKey, 1)) * 2;
        }

        internal static string CombineToBase64(byte[] data, byte[] signature)
        {
            byte[] combined = new byte[data.Length + signature.Length];
            data.CopyTo(combined, 0);
            signature.CopyTo(combined, data.Length);
            return Convert.ToBase64String(combined);
        }

        /// <summary>
        /// After CodecHelper encoding, a separator string from the string table is inserted, with 4
        /// passed as the grouping size.
        /// </summary>
        internal static string CombineToEncodedString(byte[] data, byte[] signature)
        {
            byte[] combined = new byte[data.Length + signature.Length];
            data.CopyTo(combined, 0);
            signature.CopyTo(combined, data.Length);
            string encoded = CodecHelper.EncodeBytes(combined);
            encoded = CodecHelper.InsertSeparator(encoded, StringTable.GetString(6715), 4);
            return encoded;
        }

        /// <summary>
        /// Keeps the even-indexed MD5 bytes 0, 2, ... 12. The loop stops while i is below 14, which
        /// yields exactly 7 bytes.
        /// </summary>
        private static byte[] ComputeShortHash(byte[] data)
        {
            byte[] hash = ComputeHash(data, HashMd5);
            byte[] shortHash = new byte[7];
            int index = 0;
            for (int i = 0; i < (hash.Length - 2); i += 2)
            {
                shortHash[index] = hash[i];
                index++;
            }
            return shortHash;
        }

        /// <summary>
        /// Must mirror the hashing and zero rewrite in VerifyLicense, or signatures made here will
        /// fail verification.
        /// </summary>
        internal static byte[] ComputeSignature(byte[] privateKey, byte[] data)
        {
            byte[] hash = null;
            if (GetKeyLength(privateKey) <= 128)
            {
                hash = ComputeShortHash(data);
            }
            else
            {
                hash = ComputeHash(data, HashMd5);
            }
            for (int i = 0; i < hash.Length; i++)
            {
                if (hash[i] != 0) break;
                hash[i] = (byte)(i + 1);
            }
            byte[] signature = Encryptor.Encrypt(hash, privateKey);
            return signature;
        }

        /// <summary>
        /// Parses the given key bytes with ParsePublicKey and returns the public key exported from
        /// them.
        /// </summary>
        internal static byte[] ExtractLicenseData(byte[] privateKey)
        {
            PrivateKeyBlob keyBlob = PrivateKeyBlob.ParsePublicKey(privateKey);
            return keyBlob.ExportPublicKey();
        }
    }
}
