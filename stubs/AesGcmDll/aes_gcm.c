/* Stand-in for the native AesGcmDll library: AES-256-GCM (12-byte IV, 16-byte tag) over OpenSSL's
   libcrypto. Both functions return 1 on success and 0 on failure (for decryption: a tag that does
   not match). */
#include <openssl/evp.h>

static int aes_gcm(int enc, const unsigned char *in, int in_len, const unsigned char *key,
                   const unsigned char *iv, int iv_len, unsigned char *tag, unsigned char *out)
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int len = 0, ok = ctx
        && EVP_CipherInit_ex(ctx, EVP_aes_256_gcm(), NULL, NULL, NULL, enc)
        && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_IVLEN, iv_len, NULL)
        && EVP_CipherInit_ex(ctx, NULL, NULL, key, iv, enc)
        && EVP_CipherUpdate(ctx, out, &len, in, in_len)
        && (enc || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, 16, tag))
        && EVP_CipherFinal_ex(ctx, out + len, &len)
        && (!enc || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, 16, tag));
    EVP_CIPHER_CTX_free(ctx);
    return ok;
}

int aes_gcm_encrypt(const unsigned char *plaintext, int plaintext_len, const unsigned char *key,
                    const unsigned char *iv, int iv_len, unsigned char *tag, unsigned char *ciphertext)
{
    return aes_gcm(1, plaintext, plaintext_len, key, iv, iv_len, tag, ciphertext);
}

int aes_gcm_decrypt(const unsigned char *ciphertext, int ciphertext_len, const unsigned char *key,
                    const unsigned char *iv, int iv_len, unsigned char *tag, unsigned char *plaintext)
{
    return aes_gcm(0, ciphertext, ciphertext_len, key, iv, iv_len, tag, plaintext);
}
