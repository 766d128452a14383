/*
 * Encrypts data with AES-CBC and PKCS7 padding, and can pack the key and IV in front of the
 * ciphertext so the result decrypts on its own. AES_EncryptAndPackData draws a random key and a
 * 16-byte IV and encrypts. It then writes a 4-byte info block, the key, the IV and the ciphertext.
 * UnPackAndDecrypted checks the info block, slices the same pieces back out by offset and decrypts
 * them. With a 256-bit key the prefix is 4 + 32 + 16 = 52 bytes, so 100 input bytes, padded to
 * 112, pack into 164. Failures are logged and give null instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace VRAvatar.Networking
{
    public class EncryptUtility
    {
        /// <summary>
        /// Size of the info block that GenerateAESInformation builds: start marker, key length, IV
        /// length, end marker.
        /// </summary>
        protected static readonly int _AESInfoLen = 4;
        protected static readonly int _DefaultIVLen = 16;
        /// <summary>
        /// Markers framing that block, checked at positions 0 and 3 when unpacking.
        /// </summary>
        protected static readonly byte _AESInfoStart = 0x10;
        protected static readonly byte _AESInfoEnd = 0x10;

        /// <summary>
        /// The key length is the enum value in bits divided by 8, so KS256 gives 32 bytes. With no
        /// password the key is random. With a password the key is the first nKeyLen bytes of the
        /// password's SHA-256 hash, so the same password always yields the same key. The IV is
        /// random in both cases.
        /// </summary>
        protected void GenerateAESKey(out byte[] btKey, out byte[] btIv, eAESKeySize eKeySize=eAESKeySize.KS256, string szPwd="")
        {
            string szTag = "[EncryptUtility:GenerateAESKey]";
            int nKeyLen = (int)eKeySize / 8;
            btKey = new byte[nKeyLen];
            btIv = new byte[_DefaultIVLen];

            if(String.IsNullOrEmpty(szPwd))
            {
                Debug.LogFormat("{0} KeySize: {1}, randomPwd:true", szTag, eKeySize);
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(btKey);
                    rng.GetBytes(btIv);
                }
            }
            else
            {
                Debug.LogFormat("{0} KeySize: {1}, randomPwd:false", szTag, eKeySize);
                var btBytes = Encoding.UTF8.GetBytes(szPwd);
                var hash = SHA256.Create();
                byte[] btHashSrc = hash.ComputeHash(btBytes);
                Array.Copy(btHashSrc, btKey, nKeyLen);
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(btIv);
                }
            }
        }

        public byte[] AES_Encrypt(byte[] btSrc, out byte[] btKey, out byte[] btIv, eAESKeySize eKeySize = eAESKeySize.KS256, string szPwd = "")
        {
            string szTag = "[EncryptUtility:AES_Encrypt]";
            // Null input returns null with both out values null, and no key is generated.
            if (btSrc == null)
            {
                btKey = null;
                btIv = null;
                return null;
            }

            // The caller must keep btKey and btIv, since nothing else here retains what decrypts
            // the result.
            GenerateAESKey(out btKey, out btIv, eKeySize, szPwd);
            byte[] encryptedData = null;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    {
                        aes.KeySize = (int)eKeySize;
                        aes.BlockSize = 128;
                        aes.Key = btKey;
                        aes.IV = btIv;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7; 

                        using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(btSrc, 0, btSrc.Length);
                            // Closing the CryptoStream flushes the final padded block into ms;
                            // reading ms before this would miss that block.
                            cs.Close();
                        }
                        encryptedData = ms.ToArray();
                        Debug.LogFormat("{0} Encryped data size: {1}", szTag, encryptedData.Length);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0} exception: {1}", szTag, e.Message);
            }
            // After a failure this is null, while btKey and btIv already hold the generated
            // values.
            return encryptedData;
        }



        public byte[] AES_Decrypt(byte[] btSrc, byte[] btKey, byte[] btIV, eAESKeySize eKeySize = eAESKeySize.KS256)
        {
            string szTag = "[EncryptUtility:AES_Decrypt]";
            byte[] decryptedData = null;
            
            // Any null argument gives null. A wrong key or IV, or altered data, usually fails the
            // PKCS7 padding check, which throws and is caught below, leaving the result null.
            if (btSrc == null || btKey == null || btIV == null)
            {
                return null;
            }

            Debug.LogFormat("{0} Key size: {1}", szTag, btKey.Length);

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    {
                        aes.KeySize = (int)eKeySize;
                        aes.BlockSize = 128;
                        aes.Key = btKey;
                        aes.IV = btIV;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;

                        using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(btSrc, 0, btSrc.Length);
                            cs.Close();
                        }
                        decryptedData = ms.ToArray();
                    }
                }
                Debug.LogFormat("{0} Decryped data size: {1}", szTag, decryptedData.Length);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0} exception: {1}", szTag, e.Message);
            }
            return decryptedData;
        }

        /// <summary>
        /// Lengths are stored as single bytes, enough for the 16, 24 or 32-byte keys and 16-byte IV
        /// that VerifyAESInformation accepts.
        /// </summary>
        protected byte[] GenerateAESInformation(int nKeyLen, int nIvLen)
        {
            return new byte[] { _AESInfoStart, (byte)nKeyLen, (byte)nIvLen, _AESInfoEnd};
        }

        public byte[] AES_EncryptAndPackData(byte[] btSrc, eAESKeySize eKeySize = eAESKeySize.KS256)
        {
            if(btSrc == null)
            {
                return null;
            }

            string szTag = "[EncryptUtil:AES_EncryptAndPackData]";
            byte[] btKey, btIv;
            // No password is passed, so each call uses a new random key, which travels inside the
            // packed output.
            byte[] btEncrypted = AES_Encrypt(btSrc, out btKey, out btIv, eKeySize);
            byte[] btEncryptedOutput = null;
            

            if (btEncrypted != null)
            {
                try
                {
                    byte[] btAESInfo = GenerateAESInformation(btKey.Length, btIv.Length);
                    var ivKeyLen = btKey.Length + btIv.Length;
                    // Total size is info block + key + IV + ciphertext, and the copies below fill
                    // it in that order at matching offsets.
                    btEncryptedOutput = new byte[btAESInfo.Length + ivKeyLen + btEncrypted.Length];

                    Array.Copy(btAESInfo, btEncryptedOutput, btAESInfo.Length);
                    Array.Copy(btKey, 0, btEncryptedOutput, btAESInfo.Length, btKey.Length);
                    Array.Copy(btIv, 0, btEncryptedOutput, btAESInfo.Length + btKey.Length, btIv.Length);
                    Array.Copy(btEncrypted, 0, btEncryptedOutput, btAESInfo.Length + ivKeyLen, btEncrypted.Length);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("{0} exception: {1}", szTag, e.Message);
                    btEncryptedOutput = null;
                }
            }
            else
            {
                Debug.LogFormat("{0} ecnryped failed.", szTag);
            }

            return btEncryptedOutput;
        }


        /// <summary>
        /// Accepts only a block whose markers are both 0x10, whose key length is 16, 24 or 32 and
        /// whose IV length is 16. Input under 4 bytes throws IndexOutOfRangeException, which is
        /// caught here and gives false. KeyLen stays 0 unless every check passes.
        /// </summary>
        protected bool VerifyAESInformation(byte[] btSrc, out int KeyLen)
        {
            bool bRet = false;
            KeyLen = 0;

            if (btSrc == null)
            {
                return false;
            }

            try
            {
                if (btSrc[0] == EncryptUtility._AESInfoStart
                    && btSrc[3] == EncryptUtility._AESInfoEnd
                    )
                {
                    if(btSrc[1] == 16 || btSrc[1] ==24 || btSrc[1] == 32)
                    {
                        if(btSrc[2] == EncryptUtility._DefaultIVLen)
                        {
                            bRet = true;
                            KeyLen = btSrc[1];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[EncryptUtil:VerifyAESInformation] exception : {0}", e.Message);
            }

            return bRet;
        }

        public byte[] UnPackAndDecrypted(byte[] btSrc)
        {
            if (btSrc == null)
            {
                return null;
            }
            string szTag = "[EncryptUtil:UnPackAndDecrypted]";
            int nKeyLen = 0;
            byte[] btDecrypted = null;

            if(VerifyAESInformation(btSrc, out nKeyLen))
            {
                Debug.LogFormat("{0} srcLen: {1}, KeyLen: {2}", szTag, btSrc.Length, nKeyLen);
                byte[] btKey = new byte[nKeyLen];
                byte[] btIv = new byte[EncryptUtility._DefaultIVLen];
                // Ciphertext length after the prefix: 164 bytes with a 32-byte key leave 164 - 52
                // = 112. Input shorter than the prefix makes this negative, so the allocation
                // below throws and is caught, returning null.
                int nClipSize = btSrc.Length - (EncryptUtility._AESInfoLen + nKeyLen + EncryptUtility._DefaultIVLen);
                try
                {
                    byte[] btEncryped = new byte[nClipSize];
                    Array.Copy(btSrc, EncryptUtility._AESInfoLen, btKey, 0, nKeyLen);
                    Array.Copy(btSrc, EncryptUtility._AESInfoLen + nKeyLen, btIv, 0, EncryptUtility._DefaultIVLen);
                    Array.Copy(btSrc, EncryptUtility._AESInfoLen + nKeyLen + EncryptUtility._DefaultIVLen
                        , btEncryped, 0
                        , nClipSize
                        );

                    btDecrypted = AES_Decrypt(btEncryped, btKey, btIv, eAESKeySize.KS256);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("{0} exception: {1}", szTag, e.Message);
                }

            }
            else
            {
                Debug.LogWarningFormat("{0} Can't verify encryped information.", szTag);
            }


            return btDecrypted;
        }

        /// <summary>
        /// Compares lengths first, then each byte in order, stopping at the first difference; a
        /// null array throws.
        /// </summary>
        public bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;

            return true;
        }
    }


}
