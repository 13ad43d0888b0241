namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// An item that accounting lists manage: identified by Id, shown by DisplayName, switched on or
    /// off by IsActive.
    /// </summary>
    public interface ILantavoAccountingItem
    {
        int Id { get; set; }
        string DisplayName { get; set; }
        bool IsActive { get; set; }
    }
}
