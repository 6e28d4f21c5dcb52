/*
 * Encryption choices with explicit values: none 0, AES 1, TKIP 2.
 */
namespace sydeTix.WiFi
{
    public enum EncryptionTypeEnum
    {
        ENC_NONE = 0,
        ENC_AES = 1,
        ENC_TKIP = 2,
    }
}
