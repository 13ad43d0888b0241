namespace De.Lantavo.Common.LantavoServiceInterface
{
    /// <summary>
    /// Knows the built-in accounts of the server.
    /// </summary>
    public interface ILantavoAuthenticationProvider
    {
        /// <summary>
        /// Sid of the guest account, to compare with LantavoUser.Sid.
        /// </summary>
        string UserSidGuest { get; }
    }
}
