using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PublicKeyConvert
{
    /// <summary>
    /// Parses only the DER layout of an RSA SubjectPublicKeyInfo block; any other layout returns
    /// null rather than throwing.
    /// </summary>
    public class PEMKeyLoader
    {       
        //--------   Start Private Methods  ------------*

        // Compare two byte arrays
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            // Arrays of different length are unequal; equal length guarantees b[i] stays in range
            // during the loop.
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }

		// sequence of DER encoded bytes that signifies an RSA Public key in a X.509 certificate

		private static byte[] SeqOID = new byte[] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7,
                                                     0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

        //  ------- Start  Public  Methods ---------------

        /// <summary>
        /// Creates an RSACryptoServiceProvider instance from the public key information 
        /// of an X.509 certificate, also helps with Android Critical Bug 9695860
        /// </summary>
        public static RSACryptoServiceProvider CryptoServiceProviderFromPublicKeyInfo(byte[] x509key)
        {
            // Overwritten by the ReadBytes call below; the initial allocation is never read.
            byte[] seq = new byte[15];
            // Open in memory
            if (x509key == null || x509key.Length == 0) return null;

            int length = x509key.Length;
            MemoryStream memstr = new MemoryStream(x509key);
            BinaryReader binr = new BinaryReader(memstr);
            byte bt = 0;
            ushort twobytes = 0;
            try
            {
                // DER encoded file - parse this and extract the certificate part
                twobytes = binr.ReadUInt16();
                // ReadUInt16 is little-endian, so the on-wire bytes 30 81 read as 0x8130. The 81
                // form has a one-byte length and the 82 form has a two-byte length, and either
                // length is skipped.
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte(); // advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16(); // advance 2 bytes
                else return null;
                // Read first element of sequence, OID sequence
                seq = binr.ReadBytes(15);
                // The AlgorithmIdentifier must match SeqOID byte for byte; a different algorithm
                // or a missing NULL parameter means the key is rejected.
                if (!CompareBytearrays(seq, SeqOID)) //Make sure Sequence for OID is correct
                    return null;
                twobytes = binr.ReadUInt16();
                // The outer BIT STRING (03 81 or 03 82) wraps the RSAPublicKey; its length is
                // skipped the same way.
                if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
                    binr.ReadByte(); // advance 1 byte
                else if (twobytes == 0x8203)
                    binr.ReadInt16(); // advance 2 bytes
                else return null;
                bt = binr.ReadByte();
                // The first BIT STRING content byte is the unused-bit count, which must be zero
                // here.
                if (bt != 0x00) //expect null byte next
                    return null;
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte(); // advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16(); // advance 2 bytes
                else return null;
                twobytes = binr.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;
                // With 02 81 the modulus length is one byte. With 02 82 it is two big-endian
                // bytes, so the high byte comes first.
                if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
                    lowbyte = binr.ReadByte();  // read next bytes which is bytes in modulus
                else if (twobytes == 0x8202)
                {
                    highbyte = binr.ReadByte(); //advance 2 bytes
                    lowbyte = binr.ReadByte();
                }
                else return null;
                // Places the big-endian length into little-endian order for BitConverter; for
                // example, bytes 01 01 give 0x0101 = 257.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
                int modsize = BitConverter.ToInt32(modint, 0);

                int firstbyte = binr.PeekChar();
                // DER prefixes a 0x00 sign byte when the top bit is set, so 257 bytes hold a
                // 256-byte (2048-bit) modulus. RSAParameters wants it without that byte.
                if (firstbyte == 0x00)
                {   //if first byte (highest order) of modulus is zero, don't include it
                    binr.ReadByte();    //skip this null byte
                    modsize -= 1;   //reduce modulus buffer size by 1
                }

                byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes

                if (binr.ReadByte() != 0x02)            //expect an Integer for the exponent data
                    return null;
                // Only a one-byte exponent length is handled; for example, 03 gives the three
                // exponent bytes 01 00 01.
                int expbytes = (int)binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
                byte[] exponent = binr.ReadBytes(expbytes);
                // ------- create RSACryptoServiceProvider instance and initialize with public key -----
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSAParameters RSAKeyInfo = new RSAParameters();
                RSAKeyInfo.Modulus = modulus;
                RSAKeyInfo.Exponent = exponent;
                RSA.ImportParameters(RSAKeyInfo);
                return RSA;
            }
            finally
            {
                // Closing the reader also closes the MemoryStream, on both the success and the
                // early-return paths.
                binr.Close();
            }
        }

        /// <summary>
        /// Helper function wrapped around CryptoServiceProviderFromPublicKeyInfo
        /// Helps with Android Critical Bug 9695860
        /// </summary>
        public static RSACryptoServiceProvider CryptoServiceProviderFromPublicKeyInfo(string base64EncodedKey)
        {
            try
            {
                // Invalid Base64 yields null instead of an exception; parse failures inside the
                // byte overload are not caught here.
                return CryptoServiceProviderFromPublicKeyInfo(Convert.FromBase64String(base64EncodedKey));
            }
            catch (FormatException)
            {
            }
            return null;
        }
    }
}
