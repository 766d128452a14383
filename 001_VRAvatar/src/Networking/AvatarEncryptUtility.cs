/*
 * Decrypts, and can encrypt, byte arrays with AES-GCM through a native library, using one shared
 * Base64 key taken from the AVATAR_AES_KEY environment variable when it is set.
 * AsyncDecryptBinaryData runs the decryption inside a threaded request driven by a coroutine on
 * VRAvatarManager.instance and hands the plaintext, or null, to a callback. Encrypted data is the
 * ciphertext followed by a 16-byte tag, while the 12-byte IV travels separately as Base64.
 * OpensslEncrypt writes that layout and OpensslDecrypt reads it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Security;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace VRAvatar.Networking
{
    public class AvatarEncryptUtility
    {
        private static readonly string TAG = typeof(AvatarEncryptUtility).Name;

        /// <summary>
        /// Read once when the class is first used and decoded from Base64 on every call, so a
        /// non-Base64 value gives null in DecryptBinaryData and an exception in the AESGCM_
        /// methods.
        /// </summary>
        private static readonly string _AESKey = Environment.GetEnvironmentVariable("AVATAR_AES_KEY") ?? @"YOUR_BASE64_AES_256_KEY_HERE";
        private static readonly string _RandomAlgorithm = "SHA1PRNG";
        private static readonly string _CipherAlgorithm = "AES/GCM/NoPadding";
        private static readonly int _MacSize = 128;
        private static readonly int _IvLength = 12;
        private static readonly int _TagLength = 16;
        public static readonly string ResponseHeader = "x-amz-meta-x-file-metadata";

        /// <summary>
        /// Both native calls signal success with a return above zero; the callers treat any other
        /// value as failure and return null.
        /// </summary>
        [DllImport("AesGcmDll", EntryPoint = "aes_gcm_encrypt")]
        static extern int aes_gcm_encrypt(byte[] plaintext, int plaintext_len,
                                           byte[] key,
                                           byte[] iv, int iv_len,
                                           byte[] tag, byte[] ciphertext);

        [DllImport("AesGcmDll", EntryPoint = "aes_gcm_decrypt")]
        static extern int aes_gcm_decrypt(byte[] ciphertext, int ciphertext_len,
                                          byte[] key,
                                          byte[] iv, int iv_len,
                                          byte[] tag, byte[] plaintext);

        /// <summary>
        /// Returns at once and onDecryptFinished runs later; VRAvatarManager.instance must exist to
        /// host the coroutine.
        /// </summary>
        public static void AsyncDecryptBinaryData(byte[] data, string strIv, Action<byte[]> onDecryptFinished)
        {
            VRAvatarManager.instance.StartCoroutine(CoroutineDecryptBinaryData(data, strIv, onDecryptFinished));
        }

        private static IEnumerator CoroutineDecryptBinaryData(byte[] data, string strIv, Action<byte[]> onDecryptFinished)
        {
            float startTime = Time.time;
            var request = new AsyncRequestThreaded<byte[]>(() =>
                {
                    return DecryptBinaryData(data, _AESKey, strIv);
                },
                "",
                true
            );
            request.State = "AsyncDecryptBinaryData";
            yield return Await(request);
            if (request.IsError)
            {
                Debug.LogError($"[{TAG}:AsyncDecryptBinaryData] failed! {request.ErrorMessage}");
                onDecryptFinished(null);
                yield break;
            }
            Debug.Log($"[{TAG}:AsyncDecryptBinaryData] elapsed {Time.time - startTime}");
            onDecryptFinished(request.Result);
        }

        /// <summary>
        /// Checks each request once per frame until IsDone. On the first error it logs and stops,
        /// so later requests are not awaited and the caller must still check IsError itself.
        /// </summary>
        private static IEnumerator Await(params AsyncRequest[] requests)
        {
            foreach (var r in requests)
            {
                while (!r.IsDone)
                {
                    yield return null;
                    if (r.IsError)
                    {
                        Debug.LogError(r.ErrorMessage);
                        yield break;
                    }
                }
            }
        }

        private static byte[] DecryptBinaryData(byte[] binaryData, string strKey, string strIv)
        {
            // A missing IV returns the input unchanged rather than null.
            if (String.IsNullOrEmpty(strIv))
            {
                Debug.LogError($"[{TAG}:DecryptBinaryData] input iv is null or empty");
                return binaryData;
            }
            Debug.Log($"[{TAG}:DecryptBinaryData]");
            try
            {
                var byteKey = System.Convert.FromBase64String(strKey);
                var byteIv = System.Convert.FromBase64String(strIv);
                // Bad Base64 in the key or IV throws FormatException, which is caught below and
                // gives null.
                return OpensslDecrypt(binaryData, byteKey, byteIv);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{TAG}:DecryptBinaryData] Exception: {e.Message}");
                return null;
            }
        }

        private static byte[] OpensslEncrypt(byte[] srcBytes, byte[] byteKey, out string encodedIv)
        {
            try
            {
                // A fresh 12-byte IV for every call, returned Base64-encoded through encodedIv;
                // decryption needs that same string.
                var random = SecureRandom.GetInstance(_RandomAlgorithm);
                var byteIv = new byte[_IvLength];
                random.NextBytes(byteIv);
                encodedIv = Convert.ToBase64String(byteIv);
                var sTag = new byte[_TagLength];
                // Input length plus 16 tag bytes, so 100 input bytes give a 116-byte result.
                var encryptedBytes  = new byte[srcBytes.Length + _TagLength];
                if (aes_gcm_encrypt(srcBytes, srcBytes.Length, byteKey, byteIv, byteIv.Length, sTag, encryptedBytes) > 0)
                {
                    // The tag follows the ciphertext, where OpensslDecrypt reads it.
                    Array.Copy(sTag, 0, encryptedBytes, srcBytes.Length, _TagLength);
                    return encryptedBytes;
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.LogError($"[{TAG}:OpensslEncrypt] Exception: {e.Message}");
                encodedIv = string.Empty;
                return null;
            }
        }

        private static byte[] OpensslDecrypt(byte[] encryptedBytes, byte[] byteKey, byte[] byteIv)
        {
            try
            {
                var sTag = new byte[_TagLength];
                // Input under 16 bytes makes this length negative, so the allocation throws and
                // the catch returns null. For 116 input bytes, bytes 0 to 99 are ciphertext and
                // bytes 100 to 115 are the tag.
                var cipherText = new byte[encryptedBytes.Length- _TagLength];
                var plainText = new byte[encryptedBytes.Length- _TagLength];
                Array.Copy(encryptedBytes,0,cipherText, 0, encryptedBytes.Length- _TagLength);
                Array.Copy(encryptedBytes, encryptedBytes.Length- _TagLength, sTag, 0, _TagLength);
                if (aes_gcm_decrypt(cipherText, cipherText.Length, byteKey, byteIv, byteIv.Length, sTag, plainText)>0)
                {
                    return plainText;
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.LogError($"[{TAG}:OpensslDecrypt] exception: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// The key decode sits outside any try, so a non-Base64 key throws to the caller.
        /// </summary>
        internal static byte[] AESGCM_Encrypt(byte[] btSrc, out string encodedIv)
        {
            var byteKey = Convert.FromBase64String(_AESKey);
            return OpensslEncrypt(btSrc, byteKey, out encodedIv);
        }

        /// <summary>
        /// Bad Base64 in the key or strIv throws to the caller, while a native failure or input
        /// under 16 bytes still gives null.
        /// </summary>
        internal static byte[] AESGCM_Decrypt(byte[] btSrc, string strIv)
        {
            var byteKey = Convert.FromBase64String(_AESKey);
            var byteIv = Convert.FromBase64String(strIv);
            return OpensslDecrypt(btSrc, byteKey, byteIv);
        }
    }
}
