namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A feature of the server that roles grant, identified by its Key.
    /// </summary>
    public class LantavoFeature : LantavoModelBase
    {
        private string _key;
        private string _displayName;
        private string _localizationKey;
        private bool _isReassignable;
        private bool _isActive;

        public string Key
        {
            get { return _key; }
            set { SetField( ref _key, value ); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetField( ref _displayName, value ); }
        }

        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetField( ref _localizationKey, value ); }
        }

        /// <summary>
        /// False for features that the editor may not add to or take from a role.
        /// </summary>
        public bool IsReassignable
        {
            get { return _isReassignable; }
            set { SetField( ref _isReassignable, value ); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetField( ref _isActive, value ); }
        }
    }
}
