namespace VRAvatar.Networking
{
    /// <summary>
    /// AES key size in bits.
    /// </summary>
    public enum eAESKeySize
    {
        KS128 = 128,
        KS192 = 192,
        KS256 = 256
    }
}
