using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Serialization;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A role that grants features to users. Roles with a LocalizationKey are built in and may not
    /// be renamed. Features are compared by Key, in any order.
    /// </summary>
    public class LantavoRole : LantavoAccountingItemBase,
        ILantavoCompareWith<LantavoRole>, ILantavoManipulateContent<LantavoRole, LantavoFullPartialMode>
    {
        private string _localizationKey;
        private bool _allowRename;
        private ObservableCollection<LantavoFeature> _features;

        /// <summary>
        /// A new role may be renamed; the server's answer carries the real value of its built-in
        /// roles.
        /// </summary>
        public LantavoRole()
        {
            Features = new ObservableCollection<LantavoFeature>();
            AllowRename = true;
        }

        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetField( ref _localizationKey, value ); }
        }

        public bool AllowRename
        {
            get { return _allowRename; }
            set { SetField( ref _allowRename, value ); }
        }

        /// <summary>
        /// Adding or removing a feature raises PropertyChanged for Features.
        /// </summary>
        public ObservableCollection<LantavoFeature> Features
        {
            get { return _features; }
            set { SetCollection( ref _features, value, Features_CollectionChanged ); }
        }

        /// <summary>
        /// The features as the roles view shows them: each feature with its name in the current
        /// culture as Value. Changes with Features.
        /// </summary>
        [JsonIgnore]
        public IList<KeyValuePair<LantavoFeature, string>> FeaturesDisplay
        {
            get
            {
                var culture = LantavoLocalization.CurrentCulture.Culture;
                return Features.Select( f => new KeyValuePair<LantavoFeature, string>( f, culture.GetLocalizedStringOrDisplayName( f.LocalizationKey, f.DisplayName ) ) ).ToList();
            }
        }

        /// <summary>
        /// Full copies all; Partial leaves out Id, LocalizationKey and AllowRename, which only the
        /// server sets.
        /// </summary>
        public void CopyContentFrom( LantavoRole other, LantavoFullPartialMode mode )
        {
            if( other == null )
                return;
            CopyItemFrom( other, mode );
            if( mode == LantavoFullPartialMode.Full )
            {
                LocalizationKey = other.LocalizationKey;
                AllowRename = other.AllowRename;
            }
            CopyElements( Features, other.Features, f => f.Key );
        }

        public bool ContentEquals( LantavoRole other, LantavoFullPartialMode mode )
        {
            return other != null
                && ItemEquals( other, mode )
                && ( mode != LantavoFullPartialMode.Full
                    || LocalizationKey == other.LocalizationKey && AllowRename == other.AllowRename )
                && SameKeys( Features, other.Features, f => f.Key );
        }

        public int CompareWith( LantavoRole other )
        {
            return CompareItemWith( other );
        }

        private void Features_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            OnPropertyChanged( nameof( Features ) );
            OnPropertyChanged( nameof( FeaturesDisplay ) );
        }
    }
}
