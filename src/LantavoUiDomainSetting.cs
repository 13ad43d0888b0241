/*
 * Holds domain connection settings for a UI view, together with one enabled flag for each of five
 * editable inputs. Setting IsInDomain recomputes those flags through UpdateIsInDomain: inside a
 * domain the server name, container, user name, password and SSL inputs are disabled, otherwise
 * they are enabled. Each setter returns early on an unchanged value, so PropertyChanged fires only
 * on real changes. CopyContentFrom and ContentEquals give the base class copying and comparison,
 * and the static password check is shared with the editor entry's validation.
 */
using De.Lantavo.Common;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiDomainSetting : LantavoOriginalRelatedBase<LantavoUiDomainSetting>
    {
        /// <summary>
        /// These start as true to match the default IsInDomain of false; UpdateIsInDomain runs only
        /// when IsInDomain actually changes, so these initial values are what a fresh instance
        /// shows.
        /// </summary>
        private bool _domainServerNameIsEnabled = true;
        private bool _domainContainerIsEnabled = true;
        private bool _domainUserNameIsEnabled = true;
        private bool _domainPasswordIsEnabled = true;
        private bool _domainUseSslIsEnabled = true;

        #region <====== Properties ======>

        public bool IsInDomain
        {
            get => _isInDomain;
            set
            {
                if (_isInDomain == value)
                    return;
                _isInDomain = value;
                OnPropertyChanged();
                // Runs after the IsInDomain notification, so listeners see IsInDomain change first
                // and then one notification for each enabled flag that actually flips.
                UpdateIsInDomain();
            }
        }

        /// <summary>
        /// Nullable so that an unset interval can be told apart from a number; no range is enforced
        /// here.
        /// </summary>
        public int? DomainServerPollingInterval
        {
            get => _domainServerPollingInterval;
            set
            {
                if (_domainServerPollingInterval == value)
                    return;
                _domainServerPollingInterval = value;
                OnPropertyChanged();
            }
        }

        public string DomainServerName
        {
            get => _domainServerName;
            set
            {
                if (_domainServerName == value)
                    return;
                _domainServerName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is public, so these flags can also be set directly; the next change of
        /// IsInDomain overwrites all five again.
        /// </summary>
        public bool DomainServerNameIsEnabled{ get => _domainServerNameIsEnabled; set
        {
            if (value == _domainServerNameIsEnabled)
                return;
            _domainServerNameIsEnabled = value;
            OnPropertyChanged();
        }}

        public string DomainContainer
        {
            get => _domainContainer;
            set
            {
                if (_domainContainer == value)
                    return;
                _domainContainer = value;
                OnPropertyChanged();
            }
        }

        public bool DomainContainerIsEnabled
        {
            get => _domainContainerIsEnabled;
            set
            {
                if (value == _domainContainerIsEnabled)
                    return;
                _domainContainerIsEnabled = value;
                OnPropertyChanged();
            }
        }

        public string DomainUserName
        {
            get => _domainUserName;
            set
            {
                if (_domainUserName == value)
                    return;
                _domainUserName = value;
                OnPropertyChanged();
            }
        }

        public bool DomainUserNameIsEnabled
        {
            get => _domainUserNameIsEnabled;
            set
            {
                if (value == _domainUserNameIsEnabled)
                    return;
                _domainUserNameIsEnabled = value;
                OnPropertyChanged();
            }
        }

        public string DomainPassword
        {
            get => _domainPassword;
            set
            {
                if (_domainPassword == value)
                    return;
                _domainPassword = value;
                OnPropertyChanged();
            }
        }

        public bool DomainPasswordIsEnabled
        {
            get => _domainPasswordIsEnabled;
            set
            {
                if (value == _domainPasswordIsEnabled)
                    return;
                _domainPasswordIsEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null means no choice yet; the editor entry reports it as invalid when the setting is not
        /// in a domain.
        /// </summary>
        public bool? DomainUseSsl
        {
            get => _domainUseSsl;
            set
            {
                if (value == _domainUseSsl)
                    return;
                _domainUseSsl = value;
                OnPropertyChanged();
            }
        }

        public bool DomainUseSslIsEnabled
        {
            get => _domainUseSslIsEnabled;
            set
            {
                if (value == _domainUseSslIsEnabled)
                    return;
                _domainUseSslIsEnabled = value;
                OnPropertyChanged();
            }
        }

        public string DomainCardNumberFieldName
        {
            get => _domainCardNumberFieldName;
            set
            {
                if (_domainCardNumberFieldName == value)
                    return;
                _domainCardNumberFieldName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null means no choice yet; the editor entry reports it as invalid whenever any domain
        /// text field is filled.
        /// </summary>
        public bool? DomainAllowAuthenticateByCard
        {
            get => _domainAllowAuthenticateByCard;
            set
            {
                if (value == _domainAllowAuthenticateByCard)
                    return;
                _domainAllowAuthenticateByCard = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region <====== Methods ======>

        /// <summary>
        /// Forwards to CheckValidPassword, so both methods give the same answer.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            return CheckValidPassword(password);
        }

        #endregion
        #region <====== LantavoOriginalRelatedBase<LantavoUiDomainSetting> ======>

        /// <summary>
        /// The mode argument is not used. IsInDomain is copied last, so if it changes,
        /// UpdateIsInDomain resets the enabled flags after all other values are in place.
        /// </summary>
        public override void CopyContentFrom(LantavoUiDomainSetting other, LantavoFullPartialMode mode)
        {
            if (other == null)
                return;
            DomainServerPollingInterval = other.DomainServerPollingInterval;
            DomainServerName = other.DomainServerName;
            DomainContainer = other.DomainContainer;
            DomainUserName = other.DomainUserName;
            DomainPassword = other.DomainPassword;
            DomainCardNumberFieldName = other.DomainCardNumberFieldName;
            DomainAllowAuthenticateByCard = other.DomainAllowAuthenticateByCard;
            DomainUseSsl = other.DomainUseSsl;
            IsInDomain = other.IsInDomain;
        }

        /// <summary>
        /// Compares the listed domain values with ==, ordinal for strings and lifted for the
        /// nullable ones; the enabled flags are not part of the comparison.
        /// </summary>
        public override bool ContentEquals(LantavoUiDomainSetting other, LantavoFullPartialMode mode)
        {
            return other != null
                   && DomainServerPollingInterval == other.DomainServerPollingInterval
                   && DomainServerName == other.DomainServerName
                   && DomainContainer == other.DomainContainer
                   && DomainUserName == other.DomainUserName
                   && DomainPassword == other.DomainPassword
                   && DomainCardNumberFieldName == other.DomainCardNumberFieldName
                   && DomainAllowAuthenticateByCard == other.DomainAllowAuthenticateByCard
                   && DomainUseSsl == other.DomainUseSsl;
        }

        #endregion

        /// <summary>
        /// Only null counts as invalid; an empty string passes, so "" gives true and null gives
        /// false.
        /// </summary>
        public static bool CheckValidPassword(string password)
        {
            return password != null;
        }

        /// <summary>
        /// Sets all five flags to the opposite of IsInDomain; each setter skips unchanged values,
        /// so only flags that flip raise PropertyChanged.
        /// </summary>
        private void UpdateIsInDomain()
        {
            if (IsInDomain)
            {
                DomainServerNameIsEnabled = false;
                DomainContainerIsEnabled = false;
                DomainUserNameIsEnabled = false;
                DomainPasswordIsEnabled = false;
                DomainUseSslIsEnabled = false;
            }
            else
            {
                DomainServerNameIsEnabled = true;
                DomainContainerIsEnabled = true;
                DomainUserNameIsEnabled = true;
                DomainPasswordIsEnabled = true;
                DomainUseSslIsEnabled = true;
            }
        }

        #region <====== Fields ======>

        /// <summary>
        /// Backing fields for the properties above; all start at their defaults, so a fresh
        /// instance is not in a domain and has no values chosen.
        /// </summary>
        private bool _isInDomain;
        private int? _domainServerPollingInterval;
        private string _domainServerName;
        private string _domainContainer;
        private string _domainUserName;
        private string _domainPassword;
        private bool? _domainUseSsl;
        private string _domainCardNumberFieldName;
        private bool? _domainAllowAuthenticateByCard;

        #endregion
    }
}
