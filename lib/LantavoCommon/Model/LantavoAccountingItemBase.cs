using System;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Holds Id, DisplayName and IsActive and the copy, compare and sort rules for them. The full
    /// mode includes the Id; the partial mode covers only what an editor can change.
    /// </summary>
    public abstract class LantavoAccountingItemBase : LantavoModelBase, ILantavoAccountingItem
    {
        private int _id;
        private string _displayName;
        private bool _isActive;

        public int Id
        {
            get { return _id; }
            set { SetField( ref _id, value ); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetField( ref _displayName, value ); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetField( ref _isActive, value ); }
        }

        protected virtual void CopyItemFrom( LantavoAccountingItemBase other, LantavoFullPartialMode mode )
        {
            if( mode == LantavoFullPartialMode.Full )
                Id = other.Id;
            DisplayName = other.DisplayName;
            IsActive = other.IsActive;
        }

        protected virtual bool ItemEquals( LantavoAccountingItemBase other, LantavoFullPartialMode mode )
        {
            return ( mode != LantavoFullPartialMode.Full || Id == other.Id )
                && DisplayName == other.DisplayName
                && IsActive == other.IsActive;
        }

        /// <summary>
        /// Sorts by DisplayName in the current culture, ignoring case, then by Id.
        /// </summary>
        protected int CompareItemWith( LantavoAccountingItemBase other )
        {
            if( other == null )
                return 1;
            var result = string.Compare( DisplayName, other.DisplayName, StringComparison.CurrentCultureIgnoreCase );
            return result != 0 ? result : Id.CompareTo( other.Id );
        }

        public override string ToString()
        {
            return DisplayName + "#" + Id;
        }
    }
}
