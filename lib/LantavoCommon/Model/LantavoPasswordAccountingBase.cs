namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// An accounting item protected by a password. A null Password means "keep the stored one";
    /// the server never sends passwords back.
    /// </summary>
    public abstract class LantavoPasswordAccountingBase : LantavoAccountingItemBase
    {
        private string _password;

        public string Password
        {
            get { return _password; }
            set { SetField( ref _password, value ); }
        }

        /// <summary>
        /// Any string, the empty one included, is a valid password; only null is not.
        /// </summary>
        public bool IsValidPassword( string password )
        {
            return password != null;
        }

        /// <summary>
        /// The password takes part in both modes, so setting one marks an item as edited and a
        /// reset drops it.
        /// </summary>
        protected override void CopyItemFrom( LantavoAccountingItemBase other, LantavoFullPartialMode mode )
        {
            base.CopyItemFrom( other, mode );
            Password = ( (LantavoPasswordAccountingBase)other ).Password;
        }

        protected override bool ItemEquals( LantavoAccountingItemBase other, LantavoFullPartialMode mode )
        {
            return base.ItemEquals( other, mode )
                && Password == ( (LantavoPasswordAccountingBase)other ).Password;
        }
    }
}
