/*
 * Editor entry for domain settings that validates the edited item and uses PasswordSet to track
 * whether a password is known. It listens to the item's PropertyChanged to react when the user
 * name or password changes. InvalidItemProperties uses PasswordSet to decide whether the password
 * must be checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using De.Lantavo.Common;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiDomainSettingEditorEntry : LantavoEditorEntryBase<LantavoUiDomainSetting, LantavoUiDomainSetting>
    {
        private bool? _passwordSet;

        #region <====== Constructor ======>

        public LantavoUiDomainSettingEditorEntry(LantavoUiDomainSetting original, Action<LantavoUiDomainSetting> resetAction)
            : base(original, resetAction)
        {
            // A new entry, one with no original, starts with PasswordSet true or false depending
            // on whether the item's password is non-null; an existing entry starts with null, so
            // its password is not validated until edited.
            _passwordSet = Original == null ? LantavoUiDomainSetting.IsValidPassword(Item.DomainPassword) : (bool?)null;
            Item.PropertyChanged += Item_PropertyChanged;
        }

        #endregion

        #region <====== Properties ======>

        public bool? PasswordSet
        {
            get => _passwordSet;
            private set
            {
                if (value == _passwordSet)
                    return;
                _passwordSet = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region <====== Überschriebene Methoden ======>

        public override IList<string> InvalidItemProperties()
        {
            IList<string> ret = base.InvalidItemProperties();
            // When all five text fields are empty no domain is configured, and only the base
            // result is returned.
            if (string.IsNullOrEmpty(Item.DomainServerName)
                && string.IsNullOrEmpty(Item.DomainContainer)
                && string.IsNullOrEmpty(Item.DomainUserName)
                && string.IsNullOrEmpty(Item.DomainPassword)
                && string.IsNullOrEmpty(Item.DomainCardNumberFieldName))
                return ret;

            if (Item.IsInDomain == false)
            {
                if (string.IsNullOrWhiteSpace(Item.DomainServerName))
                    ret.Add(nameof(Item.DomainServerName));
                if (string.IsNullOrWhiteSpace(Item.DomainContainer))
                    ret.Add(nameof(Item.DomainContainer));
                if (string.IsNullOrWhiteSpace(Item.DomainUserName))
                    ret.Add(nameof(Item.DomainUserName));
                // Skipped while PasswordSet is null, so an existing entry whose password was never
                // touched passes.
                if (PasswordSet != null && LantavoUiDomainSetting.IsValidPassword(Item.DomainPassword) == false)
                    ret.Add(nameof(Item.DomainPassword));
                if (Item.DomainUseSsl == null)
                    ret.Add(nameof(Item.DomainUseSsl));
            }
            
            // Checked regardless of IsInDomain; e.g. IsInDomain true with a server name and a null
            // DomainAllowAuthenticateByCard yields only this one name.
            if (Item.DomainAllowAuthenticateByCard == null)
                ret.Add(nameof(Item.DomainAllowAuthenticateByCard));

            return ret;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoUiDomainSetting.DomainUserName):
                        // For an existing entry whose user name now differs from the original and
                        // whose password is null, the password is cleared to an empty string. That
                        // assignment fires this handler again for DomainPassword, which sets
                        // PasswordSet to true; the next line then sets it to false, which is the
                        // final value.
                        if (IsNew || Item.DomainUserName == Original.DomainUserName || Item.DomainPassword != null)
                            break;
                        Item.DomainPassword = string.Empty;
                        PasswordSet = false;
                        break;
                    case nameof(LantavoUiDomainSetting.DomainPassword):
                        if (IsNew == false && Item.DomainPassword == null)
                            PasswordSet = null;
                        else
                            PasswordSet = true;
                        break;
                }

            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
