/*
 * Base for UI-side objects that copy their content from, and compare it with, an object of type
 * TOriginal while reporting property changes. Subclasses implement CopyContentFrom and
 * ContentEquals for a full or partial mode. Their setters call OnPropertyChanged, which receives
 * the calling member's name through CallerMemberName and raises PropertyChanged with it.
 */
using System.ComponentModel;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using LantavoNewToolsPortable = De.Lantavo.Common.LantavoNewToolsPortable;
using CallerMemberName = System.Runtime.CompilerServices.CallerMemberNameAttribute;

namespace De.Lantavo.TrackSystem
{
    public abstract class LantavoOriginalRelatedBase<TOriginal>
        : ILantavoManipulateContent<TOriginal, LantavoFullPartialMode>, INotifyPropertyChanged
    {
        #region Implementation of ILantavoManipulateContent<TModel>

        public abstract void CopyContentFrom( TOriginal other, LantavoFullPartialMode mode );
        public abstract bool ContentEquals( TOriginal other, LantavoFullPartialMode mode );

        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            LantavoNewToolsPortable.Raise( PropertyChanged, this, new PropertyChangedEventArgs( propertyName ) );
        }

        #endregion
    }
}
