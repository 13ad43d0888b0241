namespace De.Lantavo.Common
{
    /// <summary>
    /// Releases subscriptions and references an object holds.
    /// </summary>
    public interface ILantavoCleanup
    {
        void Cleanup();
    }

    /// <summary>
    /// Orders an item against another of its kind, for sorted lists.
    /// </summary>
    public interface ILantavoCompareWith<in T>
    {
        int CompareWith( T other );
    }

    /// <summary>
    /// Copies content from, and compares content with, another object, fully or partially.
    /// </summary>
    public interface ILantavoManipulateContent<in TOther, in TMode>
    {
        void CopyContentFrom( TOther other, TMode mode );
        bool ContentEquals( TOther other, TMode mode );
    }
}
