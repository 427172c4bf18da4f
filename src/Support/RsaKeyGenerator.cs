/*
 * Builds RSA key pairs. UseBitSource must run first, because GenerateKeyPair reads every setting
 * from the stored parameters. It reuses a RandomKeyContainer as given, or wraps a plain source
 * with public exponent 65537 and certainty 12. GenerateKeyPair draws two primes whose product has
 * exactly the requested bit length, then derives the private exponent and the CRT values.
 */
namespace Support
{
    /// <summary>
    /// Generates RSA key pairs
    /// </summary>
    internal class RsaKeyGenerator
    {
        private const int DefaultCertainty = 12;

        private static readonly BigNumber DefaultPublicExponent = BigNumber.ValueOf(65537L);

        private RandomKeyContainer _parameters;

        public RsaKeyGenerator()
        {
        }

        /// <summary>
        /// Sets the source of randomness and the key strength
        /// </summary>
        internal void UseBitSource(RandomBitSource source)
        {
            RandomKeyContainer container = source as RandomKeyContainer;
            if (container != null)
                _parameters = container;
            else
                _parameters = new RandomKeyContainer(DefaultPublicExponent, source.RandomProvider, source.BitLength, DefaultCertainty);
        }

        /// <summary>
        /// Creates a new public / private key pair
        /// </summary>
        internal FlagPair GenerateKeyPair()
        {
            int strength = _parameters.BitLength;
            // p takes the extra bit on odd strengths: 1024 splits into 512 and 512, and 1025 into
            // 513 and 512.
            int pBitLength = (strength + 1) / 2;
            int qBitLength = strength - pBitLength;
            BigNumber exponent = _parameters.Key;
            BigNumber p;
            BigNumber q;
            BigNumber modulus;

            for (;;)
            {
                p = new BigNumber(pBitLength, 1, _parameters.RandomProvider);
                // A candidate congruent to 1 modulo the exponent is skipped before the costlier
                // primality test is run.
                if (p.Mod(exponent).Equals(BigNumber.One))
                    continue;
                if (!p.IsProbablePrime(_parameters.KeySize))
                    continue;
                // p−1 must be coprime with the exponent, or the exponent would have no inverse
                // modulo phi.
                if (exponent.Gcd(p.Subtract(BigNumber.One)).Equals(BigNumber.One))
                    break;
            }

            for (;;)
            {
                q = new BigNumber(qBitLength, 1, _parameters.RandomProvider);
                if (q.Equals(p))
                    continue;
                if (q.Mod(exponent).Equals(BigNumber.One))
                    continue;
                if (!q.IsProbablePrime(_parameters.KeySize))
                    continue;
                if (!exponent.Gcd(q.Subtract(BigNumber.One)).Equals(BigNumber.One))
                    continue;

                modulus = p.Multiply(q);
                // When the product is one bit short of the strength, p keeps the larger prime and
                // only q is redrawn.
                if (modulus.BitLength == strength)
                    break;

                p = p.Max(q);
            }

            // After this swap p is never smaller than q, which the qInverse computation relies on.
            if (p.CompareTo(q) < 0)
            {
                BigNumber swap = p;
                p = q;
                q = swap;
            }

            BigNumber pMinusOne = p.Subtract(BigNumber.One);
            BigNumber qMinusOne = q.Subtract(BigNumber.One);
            BigNumber phi = pMinusOne.Multiply(qMinusOne);
            // d is the inverse of e modulo (p−1)(q−1). dP and dQ are d reduced by p−1 and q−1 for
            // CRT decryption.
            BigNumber privateExponent = exponent.ModInverse(phi);
            BigNumber dP = privateExponent.Remainder(pMinusOne);
            BigNumber dQ = privateExponent.Remainder(qMinusOne);
            BigNumber qInverse = q.ModInverse(p);

            return new FlagPair(
                new PublicKeyBlob(false, modulus, exponent),
                new PrivateKeyBlob(modulus, exponent, privateExponent, p, q, dP, dQ, qInverse));
        }
    }
}
