namespace De.Lantavo.Common.Crypto
{
    /// <summary>
    /// Encrypts the master secret that protects stored credentials.
    /// </summary>
    public interface ILantavoMasterSecretEncryptionProvider
    {
    }

    /// <summary>
    /// Decrypts the master secret that protects stored credentials.
    /// </summary>
    public interface ILantavoSimpleMasterSecretDecryptionProvider
    {
    }

    /// <summary>
    /// The decryption provider used when talking to a server.
    /// </summary>
    public class LantavoSimpleMasterSecretServerProvider : ILantavoSimpleMasterSecretDecryptionProvider
    {
    }
}
