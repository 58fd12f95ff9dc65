// Replacement for the licence-key library: the key check alone, written from its one caller. It
// holds no key generator.
using System;
using System.Linq;
using AppSoftware.LicenceEngine.Common;

namespace AppSoftware.LicenceEngine.Common
{
    public class KeyByteSet
    {
        public readonly int KeyByteNumber;
        public readonly byte A, B, C;

        public KeyByteSet(int keyByteNumber, byte a, byte b, byte c)
        {
            KeyByteNumber = keyByteNumber;
            A = a;
            B = b;
            C = c;
        }
    }
}

namespace AppSoftware.LicenceEngine.KeyVerification
{
    public enum PkvLicenceKeyResult
    {
        KeyGenuineOk,
        KeyInvalid
    }

    public class PkvKeyCheck
    {
        // A key is hex: an 8-digit seed, totalKeyByteSets key bytes of 2 digits, then a 4-digit checksum of all before it.
        public PkvLicenceKeyResult CheckKey(string key, KeyByteSet[] keyByteSets, int totalKeyByteSets, string[] blackListedSeeds)
        {
            string digits = (key ?? "").Replace("-", "").ToUpperInvariant();
            int checksumAt = 8 + 2 * totalKeyByteSets;
            if (digits.Length != checksumAt + 4 || !digits.All(Uri.IsHexDigit)
                || Convert.ToUInt16(digits.Substring(checksumAt), 16) != Checksum(digits.Substring(0, checksumAt)))
                return PkvLicenceKeyResult.KeyInvalid;
            string seed = digits.Substring(0, 8);
            if (blackListedSeeds != null && blackListedSeeds.Any(s => string.Equals(s, seed, StringComparison.OrdinalIgnoreCase)))
                return PkvLicenceKeyResult.KeyInvalid;
            foreach (KeyByteSet set in keyByteSets)
            {
                if (set.KeyByteNumber < 1 || set.KeyByteNumber > totalKeyByteSets
                    || Convert.ToByte(digits.Substring(8 + 2 * (set.KeyByteNumber - 1), 2), 16) != KeyByte(Convert.ToUInt32(seed, 16), set))
                    return PkvLicenceKeyResult.KeyInvalid;
            }
            return PkvLicenceKeyResult.KeyGenuineOk;
        }

        static byte KeyByte(uint seed, KeyByteSet set)
        {
            uint mixed = (seed ^ (uint)(set.A << 16 | set.B << 8 | set.C)) * 2654435761u;
            return (byte)(mixed >> 24 ^ mixed >> 8);
        }

        static ushort Checksum(string digits)
        {
            ushort sum = 0;
            foreach (char digit in digits)
                sum = (ushort)((sum << 5 | sum >> 11) ^ digit);
            return sum;
        }
    }
}
