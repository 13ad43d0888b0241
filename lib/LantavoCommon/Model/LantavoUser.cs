/*
 * Holds a user account as change-notifying properties and lets another user's content be copied
 * into it or compared with it. CopyContentFrom and ContentEquals cover the same fields and use the
 * same mode test, with Full adding the server-set fields. The base item part is handled by
 * CopyItemFrom and ItemEquals. Roles are matched by Id through CopyElements and SameKeys. Changes
 * inside the role list are relayed as a change of Roles by the handler that the Roles setter hands
 * to SetCollection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A user account. Only local accounts are edited here; directory accounts come from the
    /// domain. Roles are compared by Id, in any order.
    /// </summary>
    public class LantavoUser : LantavoPasswordAccountingBase,
        ILantavoCompareWith<LantavoUser>, ILantavoManipulateContent<LantavoUser, LantavoFullPartialMode>
    {
        private ObservableCollection<LantavoRole> _roles;
        private bool _isLocal;
        private string _sid;
        private string _cardNumber;
        private string _lastName;
        private string _firstName;
        private string _email;
        private bool _allowAuthenticateByCard;
        private string _language;
        private bool _allowRename;
        private bool _allowChangeRoles;

        /// <summary>
        /// A new user is local and may be renamed and get roles; the server's answer carries the
        /// real values of its built-in users.
        /// </summary>
        public LantavoUser()
        {
            Roles = new ObservableCollection<LantavoRole>();
            // The chained assignment runs right to left, so AllowChangeRoles, AllowRename and
            // IsLocal are each set to true through their own setter.
            IsLocal = AllowRename = AllowChangeRoles = true;
        }

        /// <summary>
        /// Adding or removing a role raises PropertyChanged for Roles.
        /// </summary>
        public ObservableCollection<LantavoRole> Roles
        {
            get { return _roles; }
            set { SetCollection( ref _roles, value, Roles_CollectionChanged ); }
        }

        public bool IsLocal
        {
            get { return _isLocal; }
            set { SetField( ref _isLocal, value ); }
        }

        public string Sid
        {
            get { return _sid; }
            set { SetField( ref _sid, value ); }
        }

        public string CardNumber
        {
            get { return _cardNumber; }
            set { SetField( ref _cardNumber, value ); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { SetField( ref _lastName, value ); }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { SetField( ref _firstName, value ); }
        }

        public string Email
        {
            get { return _email; }
            set { SetField( ref _email, value ); }
        }

        public bool AllowAuthenticateByCard
        {
            get { return _allowAuthenticateByCard; }
            set { SetField( ref _allowAuthenticateByCard, value ); }
        }

        /// <summary>
        /// Culture name of the user's language; null for the default.
        /// </summary>
        public string Language
        {
            get { return _language; }
            set { SetField( ref _language, value ); }
        }

        public bool AllowRename
        {
            get { return _allowRename; }
            set { SetField( ref _allowRename, value ); }
        }

        public bool AllowChangeRoles
        {
            get { return _allowChangeRoles; }
            set { SetField( ref _allowChangeRoles, value ); }
        }

        /// <summary>
        /// Full copies all; Partial leaves out Id, Sid, IsLocal, AllowRename and AllowChangeRoles,
        /// which only the server sets.
        /// </summary>
        public void CopyContentFrom( LantavoUser other, LantavoFullPartialMode mode )
        {
            // A null source leaves this user unchanged and does not throw.
            if( other == null )
                return;
            CopyItemFrom( other, mode );
            // In Partial mode a user with Sid S and IsLocal false keeps both values, even after
            // copying from a user with another Sid and IsLocal true.
            if( mode == LantavoFullPartialMode.Full )
            {
                Sid = other.Sid;
                IsLocal = other.IsLocal;
                AllowRename = other.AllowRename;
                AllowChangeRoles = other.AllowChangeRoles;
            }
            CardNumber = other.CardNumber;
            LastName = other.LastName;
            FirstName = other.FirstName;
            Email = other.Email;
            AllowAuthenticateByCard = other.AllowAuthenticateByCard;
            Language = other.Language;
            // Roles is passed as the target and is not reassigned here, so this user keeps the
            // same collection instance and its change handler.
            CopyElements( Roles, other.Roles, r => r.Id );
        }

        public bool ContentEquals( LantavoUser other, LantavoFullPartialMode mode )
        {
            // A null other gives false. The parenthesised check is true whenever the mode is not
            // Full, so Partial skips the four server-set fields. Strings are compared with ==, so
            // null equals null but null and an empty string differ.
            return other != null
                && ItemEquals( other, mode )
                && ( mode != LantavoFullPartialMode.Full
                    || Sid == other.Sid && IsLocal == other.IsLocal
                    && AllowRename == other.AllowRename && AllowChangeRoles == other.AllowChangeRoles )
                && CardNumber == other.CardNumber
                && LastName == other.LastName
                && FirstName == other.FirstName
                && Email == other.Email
                && AllowAuthenticateByCard == other.AllowAuthenticateByCard
                && Language == other.Language
                && SameKeys( Roles, other.Roles, r => r.Id );
        }

        public int CompareWith( LantavoUser other )
        {
            // The order comes wholly from CompareItemWith; none of the fields declared in this
            // class take part in it.
            return CompareItemWith( other );
        }

        private void Roles_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            // Raised for every kind of collection change, whether items are added, removed,
            // replaced, moved or the list is reset.
            OnPropertyChanged( nameof( Roles ) );
        }
    }
}
