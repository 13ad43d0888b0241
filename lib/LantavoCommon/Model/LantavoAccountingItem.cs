namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// An entry of an accounting field, such as a cost centre, optionally protected by a password.
    /// </summary>
    public class LantavoAccountingItem : LantavoPasswordAccountingBase,
        ILantavoCompareWith<LantavoAccountingItem>, ILantavoManipulateContent<LantavoAccountingItem, LantavoFullPartialMode>
    {
        public void CopyContentFrom( LantavoAccountingItem other, LantavoFullPartialMode mode )
        {
            if( other != null )
                CopyItemFrom( other, mode );
        }

        public bool ContentEquals( LantavoAccountingItem other, LantavoFullPartialMode mode )
        {
            return other != null && ItemEquals( other, mode );
        }

        public int CompareWith( LantavoAccountingItem other )
        {
            return CompareItemWith( other );
        }
    }
}
