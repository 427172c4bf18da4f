/*
 * Converts key material between big-number form and byte blobs. PublicKeyBlob and PrivateKeyBlob
 * keep their components in readonly fields set only by their constructors. Export writes a type
 * byte, a two-byte size field and then a series of blocks, each led by a two-byte length. The
 * parse methods skip that three-byte header and read the blocks back in a fixed order.
 * ParseCapiPrivateKey reads a different layout: fixed-width fields at set offsets, with each
 * value's byte order reversed before it is wrapped.
 */
using System;
using System.Security.Cryptography;
namespace Support {
    /// <summary>
    /// Holds a key and its size on top of the random source and bit count handed to the base
    /// constructor.
    /// </summary>
    internal class RandomKeyContainer : RandomBitSource {
        private readonly BigNumber key;
        private readonly int keySize;

        internal RandomKeyContainer(BigNumber key,
            RNGCryptoServiceProvider random, int bitCount,
            int keySize) : base(random, bitCount) {
            this.key = key;
            this.keySize = keySize;
        }

        internal BigNumber Key {
            get { return this.key; }
        }

        internal int KeySize {
            get { return this.keySize; }
        }
    }

    internal class PublicKeyBlob : BoolFlag {
        internal readonly BigNumber ModulusValue;
        internal readonly BigNumber ExponentValue;

        internal PublicKeyBlob(bool isPrivate,
                               BigNumber modulusValue,
                               BigNumber exponentValue) : base(isPrivate) {
            this.ModulusValue = modulusValue;
            this.ExponentValue = exponentValue;
        }

        internal BigNumber Modulus {
            get { return this.ModulusValue; }
        }

        internal BigNumber Exponent {
            get { return this.ExponentValue; }
        }

        /// <summary>
        /// Writes the block's length as two bytes in the machine's byte order, followed by the
        /// block itself, and returns the offset just past it. For example, a three-byte block at
        /// offset 3 fills bytes 3 to 7 and returns 8, so calls can be chained. The buffer must
        /// already be large enough.
        /// </summary>
        internal static int WriteSizedBlock(byte[] block, byte[] buffer, int offset) {
            byte[] lengthBytes = new byte[2];
            lengthBytes = BitConverter.GetBytes((short) block.Length);
            lengthBytes.CopyTo(buffer, offset);
            offset += 2;
            block.CopyTo(buffer, offset);
            offset += block.Length;

            return offset;
        }

        /// <summary>
        /// Reverses WriteSizedBlock: it reads a signed 16-bit length, skips those two bytes, copies
        /// that many bytes and moves the caller's offset past them. Array.Copy throws if the buffer
        /// ends early.
        /// </summary>
        internal static byte[] ReadSizedBlock(byte[] buffer, ref int offset) {
            int length = BitConverter.ToInt16(buffer, offset);
            ++offset;
            ++offset;

            byte[] block = new byte[length];
            Array.Copy(buffer, offset, block, 0, length);
            offset += length;

            return block;
        }

        /// <summary>
        /// Starts at offset 3 to skip the type byte and the two-byte size field that the export
        /// methods write. It then reads the modulus and the exponent in that order.
        /// </summary>
        internal static PublicKeyBlob ParsePublicKey(byte[] data) {
            int offset = 3;
            byte[] modulus = ReadSizedBlock(data, ref offset);
            byte[] exponent = ReadSizedBlock(data, ref offset);

            return new PublicKeyBlob(false, new BigNumber(1, modulus), new BigNumber(1, exponent));
        }
    }

    internal class PrivateKeyBlob : PublicKeyBlob {
        internal PrivateKeyBlob(BigNumber modulusValue,
            BigNumber privateExponent, BigNumber exponentValue,
            BigNumber primeP, BigNumber primeQ,
            BigNumber exponentP, BigNumber exponentQ,
            BigNumber coefficient) : base(true, modulusValue, exponentValue) {
            this.privateExponent = privateExponent;
            this.primeP = primeP;
            this.primeQ = primeQ;
            this.exponentP = exponentP;
            this.exponentQ = exponentQ;
            this.coefficient = coefficient;
        }

        internal byte[] ExportPrivateKey() {
            byte[] modulusBytes = this.ModulusValue.ToByteArray();
            byte[] exponentBytes = this.ExponentValue.ToByteArray();
            byte[] privateExponentBytes = this.privateExponent.ToByteArray();
            byte[] primePBytes = this.primeP.ToByteArray();
            byte[] primeQBytes = this.primeQ.ToByteArray();
            byte[] exponentPBytes = this.exponentP.ToByteArray();
            byte[] exponentQBytes = this.exponentQ.ToByteArray();
            byte[] coefficientBytes = this.coefficient.ToByteArray();

            // Nineteen is the three-byte header plus eight two-byte length prefixes, one for each
            // block written below.
            byte[] result = new byte[19 + modulusBytes.Length + exponentBytes.Length + privateExponentBytes.Length + primePBytes.Length + primeQBytes.Length + exponentPBytes.Length + exponentQBytes.Length + coefficientBytes.Length];
            result[0] = 0x01;

            // ushort parameter
            byte[] sizeBytes = BitConverter.GetBytes((short) this.primeQ.BitCount);
            sizeBytes.CopyTo(result, 1);
            int offset = 3;
            offset = WriteSizedBlock(modulusBytes, result, offset);
            offset = WriteSizedBlock(exponentBytes, result, offset);
            offset = WriteSizedBlock(privateExponentBytes, result, offset);
            offset = WriteSizedBlock(primePBytes, result, offset);
            offset = WriteSizedBlock(primeQBytes, result, offset);
            offset = WriteSizedBlock(exponentPBytes, result, offset);
            offset = WriteSizedBlock(exponentQBytes, result, offset);
            offset = WriteSizedBlock(coefficientBytes, result, offset);

            return result;
        }

        internal byte[] ExportPublicKey() {
            byte[] modulusBytes = this.ModulusValue.ToByteArray();
            byte[] exponentBytes = this.ExponentValue.ToByteArray();

            // Seven is the three-byte header plus two two-byte length prefixes.
            byte[] result = new byte[modulusBytes.Length + exponentBytes.Length + 7];
            // A type byte of zero marks the public form, where ExportPrivateKey writes 0x01.
            result[0] = 0x00;

            // ushort parameter
            byte[] sizeBytes = BitConverter.GetBytes((short) this.primeQ.BitCount);
            sizeBytes.CopyTo(result, 1);
            int offset = 3;
            offset = WriteSizedBlock(modulusBytes, result, offset);
            offset = WriteSizedBlock(exponentBytes, result, offset);

            return result;
        }

        /// <summary>
        /// Reads eight sized blocks after the three-byte header in a fixed sequence, so the field
        /// order in the data must match the order of these reads.
        /// </summary>
        internal static PrivateKeyBlob ParsePublicKey(byte[] data) {
            int offset = 3;
            byte[] modulus = ReadSizedBlock(data, ref offset);
            byte[] privateExponent = ReadSizedBlock(data, ref offset);
            byte[] exponent = ReadSizedBlock(data, ref offset);
            byte[] primeP = ReadSizedBlock(data, ref offset);
            byte[] primeQ = ReadSizedBlock(data, ref offset);
            byte[] exponentP = ReadSizedBlock(data, ref offset);
            byte[] exponentQ = ReadSizedBlock(data, ref offset);
            byte[] coefficient = ReadSizedBlock(data, ref offset);

            return new PrivateKeyBlob(new BigNumber(1, modulus), new BigNumber(1, privateExponent), new BigNumber(1, exponent), new BigNumber(1, primeP), new BigNumber(1, primeQ), new BigNumber(1, exponentP), new BigNumber(1, exponentQ), new BigNumber(1, coefficient));
        }

        private static int ReadInt32(byte[] buffer, int offset) {
            // Assembles a little-endian value whatever the machine's byte order. The top byte is
            // shifted as an int, so a set high bit makes the result negative.
            return buffer[offset + 3] << 24 | buffer[offset + 2] << 16 | buffer[offset + 1] << 8 | buffer[offset];
        }

        private static uint ReadUInt32(byte[] buffer, int offset) {
            // Each byte is cast to uint before shifting, so a high byte of 0x80 or more sets bit
            // 31 without a sign change.
            return (uint) buffer[offset + 3] << 24 | (uint) buffer[offset + 2] << 16 | (uint) buffer[offset + 1] << 8 | buffer[offset];
        }

        /// <summary>
        /// Returns a copy that starts at the first nonzero byte, so [0, 0, 5, 7] becomes [5, 7]. An
        /// empty or all-zero array returns null.
        /// </summary>
        private static byte[] TrimLeadingZeros(byte[] value) {
            for (int index = 0; index < value.Length; index++) {
                if (value[index] != 0) {
                    byte[] trimmed = new byte[value.Length - index];
                    Buffer.BlockCopy(value, index, trimmed, 0, trimmed.Length);
                    return trimmed;
                }
            }

            return null;
        }

        internal static PrivateKeyBlob ParseCapiPrivateKey(byte[] blob, int offset) {
            if (blob == null) {
                throw new ArgumentNullException(StringTable.GetString(10364));
            }

            // This checks only the starting offset. A blob too short for the fields read below
            // fails inside the try block and is wrapped there.
            if (offset >= blob.Length) {
                throw new ArgumentException(StringTable.GetString(10373));
            }

            try {
                // Checks four fixed header bytes and a 32-bit marker at offset 8 before reading
                // any lengths.
                if (blob[offset] != 0x07 || blob[offset + 1] != 0x02 || blob[offset + 2] != 0x00 || blob[offset + 3] != 0x00 || ReadUInt32(blob, offset + 8) != 0x32415352) {
                    throw new CryptographicException(StringTable.GetString(10410));
                }

                // Layout from offset: the bit length at 12, a four-byte exponent at 16, then the
                // values from 20 onward. For 1024 bits, byteLength is 128 and halfLength is 64.
                // The modulus takes 128 bytes, five half-length values take 320, and an optional
                // private exponent takes 128, for 596 bytes in all.
                int bitLength = ReadInt32(blob, offset + 12);
                byte[] exponentBytes = new byte[4];
                Buffer.BlockCopy(blob, offset + 16, exponentBytes, 0, 4);
                // Each value is reversed after copying, so it reaches the number constructor in
                // the opposite byte order from the blob.
                Array.Reverse(exponentBytes);
                int position = offset + 20;
                int byteLength = bitLength >> 3;
                byte[] modulus = new byte[byteLength];
                Buffer.BlockCopy(blob, position, modulus, 0, byteLength);
                Array.Reverse(modulus);
                position += byteLength;
                int halfLength = byteLength >> 1;
                byte[] primeP = new byte[halfLength];
                Buffer.BlockCopy(blob, position, primeP, 0, halfLength);
                Array.Reverse(primeP);
                position += halfLength;
                byte[] primeQ = new byte[halfLength];
                Buffer.BlockCopy(blob, position, primeQ, 0, halfLength);
                Array.Reverse(primeQ);
                position += halfLength;
                byte[] exponentP = new byte[halfLength];
                Buffer.BlockCopy(blob, position, exponentP, 0, halfLength);
                Array.Reverse(exponentP);
                position += halfLength;
                byte[] exponentQ = new byte[halfLength];
                Buffer.BlockCopy(blob, position, exponentQ, 0, halfLength);
                Array.Reverse(exponentQ);
                position += halfLength;
                byte[] coefficient = new byte[halfLength];
                Buffer.BlockCopy(blob, position, coefficient, 0, halfLength);
                Array.Reverse(coefficient);
                position += halfLength;
                byte[] privateExponentBytes = new byte[byteLength];
                // The private exponent is copied only when it fits in what remains. Otherwise the
                // array stays all zeros.
                if (position + byteLength <= blob.Length) {
                    Buffer.BlockCopy(blob, position, privateExponentBytes, 0, byteLength);
                    Array.Reverse(privateExponentBytes);
                }

                return new PrivateKeyBlob(new BigNumber(1, modulus), new BigNumber(1, exponentBytes), new BigNumber(1, privateExponentBytes), new BigNumber(1, primeP), new BigNumber(1, primeQ), new BigNumber(1, exponentP), new BigNumber(1, exponentQ), new BigNumber(1, coefficient));
            } catch (Exception ex) {
                throw new CryptographicException(StringTable.GetString(10449), ex);
            }
        }

        internal BigNumber PrivateExponent {
            get { return this.privateExponent; }
        }

        internal BigNumber PrimeP {
            get { return this.primeP; }
        }

        internal BigNumber PrimeQ {
            get { return this.primeQ; }
        }

        internal BigNumber ExponentP {
            get { return this.exponentP; }
        }

        internal BigNumber ExponentQ {
            get { return this.exponentQ; }
        }

        internal BigNumber Coefficient {
            get { return this.coefficient; }
        }

        private readonly BigNumber privateExponent;
        private readonly BigNumber primeP;
        private readonly BigNumber primeQ;
        private readonly BigNumber exponentP;
        private readonly BigNumber exponentQ;
        private readonly BigNumber coefficient;
    }
}
