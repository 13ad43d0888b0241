using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How an accounting field is offered when a job is submitted.
    /// </summary>
    public enum LantavoAccountingFieldRestriction
    {
        None,
        Mandatory,
        Optional,
        Readonly,
        Invisible,
        Active,
        ActiveOrExempt,
        OnlyActive
    }

    /// <summary>
    /// An accounting field (e.g. cost centres) with its items. Items keeps its instance for the
    /// container's lifetime, so lists bound to it stay valid across reloads.
    /// </summary>
    public class LantavoAccountingFieldContainer : LantavoModelBase
    {
        private LantavoAccountingFieldRestriction _restriction;
        private string _displayName;
        private string _localizationKey;
        private int _tagId;

        public LantavoAccountingFieldRestriction Restriction
        {
            get { return _restriction; }
            set { SetField( ref _restriction, value ); }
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
        /// Identifies the field towards the server.
        /// </summary>
        public int TagId
        {
            get { return _tagId; }
            set { SetField( ref _tagId, value ); }
        }

        [JsonObjectCreationHandling( JsonObjectCreationHandling.Populate )]
        public ObservableCollection<LantavoAccountingItem> Items { get; } = new ObservableCollection<LantavoAccountingItem>();

        [JsonIgnore]
        public IEnumerable<LantavoAccountingItem> ActiveItems
        {
            get { return Items.Where( x => x.IsActive ); }
        }

        public event EventHandler ActiveItemsUpdatedSuccessfully;
        public event EventHandler ItemsUpdatedSuccessfully;

        /// <summary>
        /// Takes over a list reloaded from the server, matched by Id: known items get the new
        /// content (so editors tracking them see the change), vanished ones are removed, new ones
        /// added, in the reloaded order. Then raises ItemsUpdatedSuccessfully and
        /// ActiveItemsUpdatedSuccessfully.
        /// </summary>
        public void UpdateItems( IEnumerable<LantavoAccountingItem> items )
        {
            Items.UpdateFrom( items, new LantavoTransformationComparer<LantavoAccountingItem, int>( x => x.Id ), ( to, from ) => to.CopyContentFrom( from, LantavoFullPartialMode.Full ) );
            ItemsUpdatedSuccessfully?.Invoke( this, EventArgs.Empty );
            ActiveItemsUpdatedSuccessfully?.Invoke( this, EventArgs.Empty );
        }
    }
}
