/*
 * Validates a licence string and exposes values decoded from it. TulhuurShalgah base64-decodes the
 * input and splits it into a 16-byte IV, a 32-byte AES key and ciphertext. It decrypts with
 * AES-256-CBC and PKCS7, then expects "first:second" text, stored in tulhuur and hergelegch.
 * TulhuurZadlah parses the first part as a GUID, unmixes its bytes into bolomjuud and checks a
 * 16-bit sum. The accessor methods read bytes or nibbles of bolomjuud, which is all zeros until a
 * check has run.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace KaraokeShell
{    
    public class Tulhuur
    {
        private byte[] bolomjuud = new byte[16];
        // Licence mask placeholder
        private byte[] mask = new byte[] { 0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00 };
        private const int keyLength = 32;
        private const int ivLength = 16;
        private const int serialLength = 16;
        private string encryptedLicense = String.Empty;
        public string tulhuur = String.Empty;
        public string hergelegch = String.Empty;
        private byte[] aKey = new byte[keyLength];
        private byte[] aIV = new byte[ivLength];
        private byte[] aTuhluur = new byte[16];
        private byte[] aMerged;
        private byte[] aHergelegch;
        private byte[] aEncrypted;

        /// <summary>
        /// The decoded data must hold at least 48 bytes. Otherwise the negative array size throws,
        /// and TulhuurShalgah catches it.
        /// </summary>
        private RijndaelManaged ParseKeyObject(string encryptedLicense)
        {
            RijndaelManaged objRjndl = new RijndaelManaged();
            objRjndl.KeySize = 256;
            objRjndl.BlockSize = 128; // always 128 for AES
            objRjndl.Mode = CipherMode.CBC; // for AES
            objRjndl.Padding = PaddingMode.PKCS7; // for AES

            aMerged = Convert.FromBase64String(encryptedLicense);
            aEncrypted = new byte[aMerged.Length - ivLength - keyLength];

            Array.Copy(aMerged, aIV, ivLength);
            Array.Copy(aMerged, ivLength, aKey, 0, keyLength);
            Array.Copy(aMerged, (ivLength + keyLength), aEncrypted, 0, aMerged.Length - ivLength - keyLength);

            objRjndl.IV = aIV;
            objRjndl.Key = aKey;

            return objRjndl;
        }

        /// <summary>
        /// Bytes 0-7 are XORed with bytes 15-0; each partner is read before the loop reaches it.
        /// The sum of bytes 0-13 is taken before masking; its maximum, 14*255=3570, fits a ushort.
        /// After masking, bytes 15 and 14 must form that sum as a high and low byte. For example, a
        /// sum of 300 (0x012C) needs byte 15 to be 0x01 and byte 14 to be 0x2C.
        /// </summary>
        private bool TulhuurZadlah(string guidKey)
        {
            ushort chk1 = 0;
            // Guid's constructor throws on text it cannot parse, and TulhuurShalgah catches that.
            Guid objGuid = new Guid(guidKey);
            bolomjuud = objGuid.ToByteArray();

            for (int i = 0; i < 14; i++)
            {
                if (i < 8)
                {
                    bolomjuud[i] ^= bolomjuud[15 - i];
                }
                chk1 += bolomjuud[i];
                bolomjuud[i] ^= mask[i];
            }
            bolomjuud[14] ^= mask[15];
            bolomjuud[15] ^= mask[14];

            ushort chk2 = (ushort)((bolomjuud[15] << 8) | bolomjuud[14]);

            return (chk1 == chk2);
        }

        /// <summary>
        /// Any exception gives false. Causes include bad base64, short data, bad padding, text
        /// without ':', and a bad GUID. Otherwise the checksum result is returned.
        /// </summary>
        public bool TulhuurShalgah(string urtTulhuur)
        {
            bool istulhuur = true;

            string editionStr = string.Empty;

            try
            {
                using (RijndaelManaged objRjndl = ParseKeyObject(urtTulhuur))
                {
                    ICryptoTransform decryptor = objRjndl.CreateDecryptor();

                    using (MemoryStream encrypt = new MemoryStream(aEncrypted))
                    {
                        using (CryptoStream decrypt = new CryptoStream(encrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader unencrypted = new StreamReader(decrypt))
                            {
                                editionStr = unencrypted.ReadToEnd();
                            }
                        }
                    }
                }
                // Only the first two parts are used.
                string[] elements = editionStr.Split(':');
                tulhuur = elements[0];
                hergelegch = elements[1];
                return TulhuurZadlah(tulhuur);
            }
            catch (System.Exception)
            {
                istulhuur = false;
            }

            return istulhuur;
        }

        /// <summary>
        /// The single-byte accessors return 0-255.
        /// </summary>
        public int Hyvilbar()
        {
            return bolomjuud[1];
        }

        public int Udirdlaga()
        {
            return bolomjuud[2];
        }

        public int Daraalal()
        {
            return bolomjuud[3];
        }

        /// <summary>
        /// Builds a 24-bit value with byte 10 high, byte 6 middle and byte 4 low. For example,
        /// 0x01, 0x02 and 0x03 give 0x010203, which is 66051.
        /// </summary>
        public int SangiinBagtaamj()
        {
            int agtaamj = 0;
            agtaamj = bolomjuud[10];
            agtaamj = (agtaamj << 8) + bolomjuud[6];
            agtaamj = (agtaamj << 8) + bolomjuud[4];

            return agtaamj;
        }

        /// <summary>
        /// The nibble accessors return 0-15, from the high or low four bits of bytes 5, 7 and 8.
        /// </summary>
        public int NerAsuuh()
        {
            return ((bolomjuud[5] & 0xF0) >> 4);
        }

        public int ZuragAsuuh()
        {
            return (bolomjuud[5] & 0x0F);
        }

        public int NerZarlah()
        {
            return ((bolomjuud[7] & 0xF0) >> 4);
        }

        public int SanalOgoh()
        {
            return (bolomjuud[7] & 0x0F);
        }

        public int EronhiiUdirdlaga()
        {
            return ((bolomjuud[8] & 0xF0) >> 4);
        }

        public int TohirgooniiUdirdlaga()
        {
            return (bolomjuud[8] & 0x0F);
        }

        public int SangiinToo()
        {
            return bolomjuud[11];
        }

    }
}
