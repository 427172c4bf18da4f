/*
 * Pairs a cryptographic random number provider with a key strength in bits, checking both once at
 * construction and then exposing them only through read-only properties.
 */
using System;
using System.Security.Cryptography;

namespace Support
{
    /// <summary>
    /// Holds a random number provider and a key strength in bits
    /// </summary>
    internal class RandomBitSource
    {
        private RNGCryptoServiceProvider _randomProvider;
        private int _bitLength;

        internal RandomBitSource(RNGCryptoServiceProvider randomProvider, int bitLength)
        {
            if (randomProvider == null)
                throw new ArgumentNullException(StringTable.GetString(10267));
            // A length of zero or less is refused, so BitLength is always at least 1 once an
            // instance exists.
            if (bitLength < 1)
                throw new ArgumentException(StringTable.GetString(10280), StringTable.GetString(10347));

            _randomProvider = randomProvider;
            _bitLength = bitLength;
        }

        internal RNGCryptoServiceProvider RandomProvider
        {
            get { return _randomProvider; }
        }

        internal int BitLength
        {
            get { return _bitLength; }
        }
    }
}
