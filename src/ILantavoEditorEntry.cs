using System.Collections.Generic;
using System.ComponentModel;

using De.Lantavo.Common;

namespace De.Lantavo.TrackSystem
{
  /// <summary>
  /// Interface for editor entries.
  /// </summary>
  public interface ILantavoEditorEntry : INotifyPropertyChanged, ILantavoCleanup
  {
    #region Properties

    /// <summary>
    /// Gets a value indicating whether the entry is new.
    /// </summary>
    bool IsNew { get; }

    /// <summary>
    /// Gets a value indicating whether the entry is editable or readonly.
    /// </summary>
    bool IsEditable { get; }

    /// <summary>
    /// Gets a value indicating whether the entry is edited.
    /// </summary>
    bool IsEdited { get; }

    /// <summary>
    /// Gets a value indicating whether the entry is valid.
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Gets the not valid properties.
    /// </summary>
    IEnumerable<string> InvalidProperties { get; }
    #endregion

    #region Methods

    /// <summary>
    /// Resets the entry.
    /// </summary>
    void Reset();

    /// <summary>
    /// Updates a list of not valid properties.
    /// </summary>
    /// <param name="nullifyIfValid">Whether to return null if the entry is valid.</param>
    void UpdateInvalidProperties(bool? nullifyIfValid);

    /// <summary>
    /// Indicates if it has any invalid property in the model.
    /// </summary>
    /// <param name="propertyNames">The name of the properties.</param>
    bool HasAnyInvalidItemProperties(params string[] propertyNames);

    /// <summary>
    /// Returns the invalid item properties.
    /// </summary>
    IList<string> InvalidItemProperties();
    #endregion
  }
}
