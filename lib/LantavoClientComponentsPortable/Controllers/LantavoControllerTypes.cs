using System.Collections.Generic;
using System.Text.Json.Serialization;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The server's answer to a successful authentication: the user, the keys of the features of
    /// its roles and the token that later calls carry.
    /// </summary>
    public class LantavoAuthentication
    {
        public LantavoUser User { get; set; }

        public List<string> Claims { get; set; } = new List<string>();

        public string SessionToken { get; set; }
    }

    /// <summary>
    /// Whether the server's device is a member of a domain, and of which.
    /// </summary>
    public class LantavoDomainInformation
    {
        public bool? IsInDomain { get; set; }

        public string DomainName { get; set; }
    }

    /// <summary>
    /// User properties that directory attributes can be mapped to.
    /// </summary>
    public enum LantavoDomainUserProperties
    {
        CardNumber
    }

    /// <summary>
    /// A user name with its password, e.g. of the account that joins the device to a domain.
    /// </summary>
    public class LantavoSecureUserSetting
    {
        public string UserName { get; set; }

        [JsonInclude]
        public string Password { get; private set; }

        public static LantavoSecureUserSetting Create()
        {
            return new LantavoSecureUserSetting();
        }

        public void SetPassword( string password )
        {
            Password = password;
        }
    }

    /// <summary>
    /// The directory server settings a connection check is made with.
    /// </summary>
    public class LantavoDomainSetting : LantavoSecureUserSetting
    {
        public string ServerName { get; set; }

        /// <summary>
        /// Mandatory checks the LDAPS port 636, otherwise the LDAP port 389 is checked.
        /// </summary>
        public LantavoSslUsage SslUsage { get; set; }

        public string Container { get; set; }

        public static new LantavoDomainSetting Create()
        {
            return new LantavoDomainSetting();
        }
    }

    /// <summary>
    /// The server's device setting: the role whose jobs are held on submit and the card reader.
    /// </summary>
    public class LantavoSetting : LantavoModelBase
    {
        private string _roleToForceSubmitPaused;

        /// <summary>
        /// Display name of the role; empty for none.
        /// </summary>
        public string RoleToForceSubmitPaused
        {
            get { return _roleToForceSubmitPaused; }
            set { SetField( ref _roleToForceSubmitPaused, value ); }
        }

        public LantavoCardReaderSetting CardReaderSetting { get; set; } = new LantavoCardReaderSetting();
    }
}
