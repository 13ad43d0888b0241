using System.Collections.Generic;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Changes to the server's accounting and domain settings. A null value, or a TagId missing from
    /// the field dictionaries, leaves that setting unchanged; a domain dictionary replaces the
    /// server's only when its ...IsValid flag is set.
    /// </summary>
    public class LantavoUserAccountingSetting
    {
        public bool? EnforceSecuredPrint { get; set; }
        public bool? ClearAccountingAfterSubmitPrint { get; set; }
        public bool? ClearAccountingAfterSubmitCopy { get; set; }
        public bool? ClearAccountingAfterSubmitScan { get; set; }

        /// <summary>
        /// Restriction per accounting field TagId.
        /// </summary>
        public Dictionary<int, LantavoAccountingFieldRestriction> FieldRestriction { get; set; } = new Dictionary<int, LantavoAccountingFieldRestriction>();

        /// <summary>
        /// Display name per accounting field TagId.
        /// </summary>
        public Dictionary<int, string> FieldNames { get; set; } = new Dictionary<int, string>();

        public int? DomainServerPollingInterval { get; set; }
        public string DomainServerName { get; set; }
        public string DomainContainer { get; set; }
        public string DomainUserName { get; set; }
        public string DomainPassword { get; set; }
        public bool? DomainAllowAuthenticateByCard { get; set; }
        public LantavoSslUsage? DomainSslUsage { get; set; }

        /// <summary>
        /// Directory attribute name to user property name.
        /// </summary>
        public Dictionary<string, string> DomainAttributeToPropertyDictionary { get; set; } = new Dictionary<string, string>();
        public bool DomainAttributeToPropertyDictionaryIsValid { get; set; }

        /// <summary>
        /// Directory group name to role name.
        /// </summary>
        public Dictionary<string, string> DomainGroupToRoleDictionary { get; set; } = new Dictionary<string, string>();
        public bool DomainGroupToRoleDictionaryIsValid { get; set; }
    }
}
