/*
 * Edits a list of items through editor entries that each wrap one item, and keeps that list in
 * step with a collection of items supplied by the derived class. Initialize, and each raise of the
 * private update event, rebuild VisibleItems from that reference collection, drop entries whose
 * item has gone and add an entry for each newly visible item, while unsaved new entries stay at
 * the end. SelectedEntries holds the selection and is mirrored to the view through
 * BindableSelectedEntries; changes to it or to EditorEntries recompute the counts and the Enabled
 * flags the view binds to. Saving and deleting go through AddOrUpdateOrDeleteItemsAsync, after
 * which new entries are dropped and old ones deselected until the next reference update replaces
 * or removes them. Initialize must run before use, and Cleanup detaches the handlers that the
 * constructor and Initialize attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
namespace De.Lantavo.TrackSystem.ViewModel {
  /// <summary>
  /// TItem needs a public parameterless constructor and CopyContentFrom so Clone can build a full
  /// copy; TEditorEntry exposes Item, Original, IsNew, IsEdited and Reset, which the selection,
  /// delete, reset and save logic all rely on.
  /// </summary>
  public abstract class LantavoItemsEditorViewModelBase<TItem, TEditorEntry, TSaveArgument> : LantavoImportExportViewModelBase<TItem>
    where TItem : class, ILantavoCompareWith<TItem>, ILantavoManipulateContent<TItem, LantavoFullPartialMode>, INotifyPropertyChanged, new()
    where TEditorEntry : LantavoEditorEntryBase<TItem, TItem> {
    private bool _isInitialized;
    /// <summary>
    /// Collection from ProvideVisibleItemsReference; it is null before a successful Initialize and
    /// after Cleanup, and every rebuild of VisibleItems reads from it.
    /// </summary>
    private ObservableCollection<TItem> _visibleItemsReference;
    private int _selectedEntriesCount;
    private int _allEntriesCount;
    private int _newEntriesCount;
    private int _oldEntriesCount;
    private RelayCommand _createNewEntryCommand;
    private RelayCommand _deleteEntriesCommand;
    private bool _deleteEntriesCommandBusy;
    private bool _deleteEntriesCommandEnabled;
    private RelayCommand<bool> _resetEntriesCommand;
    private bool _resetEntriesForSelectedEnabled;
    private bool _resetEntriesForAllEnabled;
    private RelayCommand _selectAllCommand;
    private bool _selectAllCommandEnabled;
    private RelayCommand _selectNoneCommand;
    private bool _selectNoneCommandEnabled;
    private RelayCommand _selectInvertCommand;
    private bool _selectInvertCommandEnabled;

    /// <summary>
    /// Sort key for saved entries in ReorderEditorEntries.
    /// </summary>
    protected abstract string SelectKey(TEditorEntry entry);

    /// <summary>
    /// Called with null to make a blank new entry, and with a visible item to wrap an existing one.
    /// </summary>
    protected abstract TEditorEntry CreateEditorEntry(TItem original);

    /// <summary>
    /// Returning null leaves the view model uninitialized, so Initialize does nothing further and
    /// can be called again.
    /// </summary>
    protected abstract ObservableCollection<TItem> ProvideVisibleItemsReference();

    protected ILantavoUserAccountingController UserAccountingController { get; }

    public System.Collections.IEnumerable BindableSelectedEntries {
      get => _bindableSelectedEntries;
      set {
        if(!ReferenceEquals(_bindableSelectedEntries, value)) {
          //convert ot typed array
          object[] candidates = value?.Cast<object>().ToArray() ?? Array.Empty<object>();
          TEditorEntry[] entList = candidates
            .OfType<TEditorEntry>()
            .ToArray();
          // Elements that are not TEditorEntry are dropped: a list of 5 with one foreign object
          // logs "4 out of 5" and selects 4.
          if(entList.Length != candidates.Length) {
            LantavoTracer.TraceWarning(
              "Only {0} out of {1} entries are selectable.",
              entList.Length,
              candidates.Length
            );
          }
          // Detached while rebuilding so the Clear and re-add raise no per-item notifications;
          // AddEditorEntries attaches the handler again.
          SelectedEntries.CollectionChanged -= this.SelectedEntries_CollectionChanged;
          this.SelectedEntries.Clear();
          // With onlySelect true the entries are only selected: they are not added to
          // EditorEntries and get no property handlers.
          this.AddEditorEntries(entList, onlySelect: true);
          // Replaces the backing array with a snapshot of SelectedEntries, so the getter returns a
          // new array rather than the value just assigned.
          this.HandleSelectedEntriesCollectionChanged();
        }
      }
    }

    /// <summary>
    /// Each count setter raises PropertyChanged only when the value differs; the counts are written
    /// only by the collection handlers.
    /// </summary>
    public int SelectedEntriesCount {
      get => _selectedEntriesCount;
      private set {
        if(_selectedEntriesCount != value) {
          _selectedEntriesCount = value;

          this.OnPropertyChanged(nameof(SelectedEntriesCount));
        }
      }
    }

    public int AllEntriesCount {
      get => _allEntriesCount;
      private set {
        if(_allEntriesCount != value) {
          _allEntriesCount = value;

          this.OnPropertyChanged(nameof(AllEntriesCount));
        }
      }
    }

    public int NewEntriesCount {
      get => _newEntriesCount;
      private set {
        if(_newEntriesCount != value) {
          _newEntriesCount = value;

          this.OnPropertyChanged(nameof(NewEntriesCount));
        }
      }
    }

    public int OldEntriesCount {
      get => _oldEntriesCount;
      private set {
        if(_oldEntriesCount != value) {
          _oldEntriesCount = value;

          this.OnPropertyChanged(nameof(OldEntriesCount));
        }
      }
    }

    /// <summary>
    /// Created on first access; exceptions from CreateNewEntry are logged instead of reaching the
    /// view.
    /// </summary>
    public RelayCommand CreateNewEntryCommand {
      get => _createNewEntryCommand
        ?? (_createNewEntryCommand = new RelayCommand(
          () => {
            try { CreateNewEntry(); } catch(Exception ex) { LantavoTracer.TraceException(ex); }
          },
          CanCreateNewEntry
        ));
    }

    public RelayCommand DeleteEntriesCommand {
      get => _deleteEntriesCommand
        ?? (_deleteEntriesCommand = new RelayCommand(
          async () => {
            // The busy flag is read only by CalculateDeleteEntriesCommandEnabled, which runs when
            // it is set and cleared.
            _deleteEntriesCommandBusy = true;
            CalculateDeleteEntriesCommandEnabled();
            try {
              using(new LantavoWaitCurser()) {
                // ConfigureAwait(true) resumes on the captured context, so the collection and flag
                // updates that follow run where the view can observe them.
                IEnumerable<(int Id, bool Saved)> res = await DeleteEntriesAsync(
                  onlySelected: true
                ).ConfigureAwait(true);
                // A null result or any item not saved is only traced; the entries were already
                // reset and deselected inside DeleteEntriesAsync.
                if(
                    res == null
                    || res.Any(x => !x.Saved)
                ) {
                  LantavoTracer.TraceWarning("Deleting Entries not successful");
                }
              }
            } catch(Exception ex) {
              LantavoTracer.TraceException(ex);
            } finally {
              // Runs even after an exception, so the command cannot stay disabled.
              _deleteEntriesCommandBusy = false;
              CalculateDeleteEntriesCommandEnabled();
            }
          }
        ));
    }

    public bool DeleteEntriesCommandEnabled {
      get => _deleteEntriesCommandEnabled;
      private set {
        if(_deleteEntriesCommandEnabled != value) {
          _deleteEntriesCommandEnabled = value;

          OnPropertyChanged(nameof(DeleteEntriesCommandEnabled));
        }
      }
    }

    /// <summary>
    /// Also called when an entry's IsNew changes and on every selection change.
    /// </summary>
    protected void CalculateDeleteEntriesCommandEnabled() {
      this.DeleteEntriesCommandEnabled = this.CanDeleteEntries(true) && !_deleteEntriesCommandBusy;
    }

    /// <summary>
    /// The parameter picks the scope: true resets only selected entries, false all of them. The
    /// command has no CanExecute; the view binds the two ResetEntriesFor*Enabled flags instead.
    /// </summary>
    public RelayCommand<bool> ResetEntriesCommand {
      get => _resetEntriesCommand
        ?? (_resetEntriesCommand = new RelayCommand<bool>(
          onlySelected => {
            try { ResetEntries(onlySelected); } catch(Exception ex) { LantavoTracer.TraceException(ex); }
          }
        ));
    }

    public bool ResetEntriesForSelectedEnabled {
      get => _resetEntriesForSelectedEnabled;
      private set {
        if(_resetEntriesForSelectedEnabled != value) {
          _resetEntriesForSelectedEnabled = value;

          OnPropertyChanged(nameof(ResetEntriesForSelectedEnabled));
        }
      }
    }

    public bool ResetEntriesForAllEnabled {
      get => _resetEntriesForAllEnabled;
      private set {
        if(_resetEntriesForAllEnabled != value) {
          _resetEntriesForAllEnabled = value;

          OnPropertyChanged(nameof(ResetEntriesForAllEnabled));
        }
      }
    }

    private void CalculateResetEntriesForSelectedEnabled() {
      this.ResetEntriesForSelectedEnabled = this.CanResetEntries(true);
    }

    private void CalculateResetEntriesForAllEnabled() {
      this.ResetEntriesForAllEnabled = this.CanResetEntries(false);
    }

    public RelayCommand SelectAllCommand {
      get => _selectAllCommand
        ?? (_selectAllCommand = new RelayCommand(
          () => {
            try { SelectEntries(LantavoSelectionMode.All); } catch(Exception ex) { LantavoTracer.TraceException(ex); }
          }
        ));
    }

    public bool SelectAllCommandEnabled {
      get => _selectAllCommandEnabled;
      private set {
        if(_selectAllCommandEnabled != value) {
          _selectAllCommandEnabled = value;

          OnPropertyChanged(nameof(SelectAllCommandEnabled));
        }
      }
    }

    private void CalculateSelectAllCommandEnabled() {
      // With 5 entries and 3 selected this is true; with 5 of 5 selected, or no entries at all, it
      // is false.
      this.SelectAllCommandEnabled = this.AllEntriesCount > 0
        && this.SelectedEntriesCount < this.AllEntriesCount;
    }

    public RelayCommand SelectNoneCommand {
      get => _selectNoneCommand
        ?? (_selectNoneCommand = new RelayCommand(
          () => {
            try { SelectEntries(LantavoSelectionMode.None); } catch(Exception ex) { LantavoTracer.TraceException(ex); }
          }
        ));
    }

    public bool SelectNoneCommandEnabled {
      get => _selectNoneCommandEnabled;
      private set {
        if(_selectNoneCommandEnabled != value) {
          _selectNoneCommandEnabled = value;

          OnPropertyChanged(nameof(SelectNoneCommandEnabled));
        }
      }
    }

    private void CalculateSelectNoneCommandEnabled() {
      // True as soon as one entry is selected.
      this.SelectNoneCommandEnabled = this.AllEntriesCount > 0
        && this.SelectedEntriesCount > 0;
    }

    public RelayCommand SelectInvertCommand {
      get => _selectInvertCommand
        ?? (_selectInvertCommand = new RelayCommand(
          () => {
            try { SelectEntries(LantavoSelectionMode.Invert); } catch(Exception ex) { LantavoTracer.TraceException(ex); }
          }
        ));
    }

    public bool SelectInvertCommandEnabled {
      get => _selectInvertCommandEnabled;
      private set {
        if(_selectInvertCommandEnabled != value) {
          _selectInvertCommandEnabled = value;

          OnPropertyChanged(nameof(SelectInvertCommandEnabled));
        }
      }
    }

    private void CalculateSelectInvertCommandEnabled() {
      // Inverting is offered whenever entries exist, even when none are selected.
      this.SelectInvertCommandEnabled = this.AllEntriesCount > 0;
    }

    /// <summary>
    /// Sorted copy of the filtered reference collection; it is also the export source.
    /// </summary>
    public ObservableCollection<TItem> VisibleItems { get; } = new ObservableCollection<TItem>();

    /// <summary>
    /// One entry per visible item, matched by Original, followed by any unsaved new entries.
    /// </summary>
    public ObservableCollection<TEditorEntry> EditorEntries { get; } = new ObservableCollection<TEditorEntry>();

    public ObservableCollection<TEditorEntry> SelectedEntries { get; } = new ObservableCollection<TEditorEntry>();

    /// <summary>
    /// Export reads VisibleItems, so unsaved edits in entries are not exported.
    /// </summary>
    protected override ObservableCollection<TItem> ExportableItems => this.VisibleItems;

    /// <summary>
    /// Replaced by HandleSelectedEntriesCollectionChanged with a new array on each selection
    /// change.
    /// </summary>
    private TEditorEntry[] _bindableSelectedEntries = Array.Empty<TEditorEntry>();

    protected LantavoItemsEditorViewModelBase(
      ILantavoUserAccountingController userAccountingController,
      bool isImportExportAllowed
    ) : base(isImportExportAllowed) {
      this.UserAccountingController = userAccountingController
        ?? throw new ArgumentNullException(nameof(userAccountingController));

      // Both handlers are detached again in Cleanup.
      EditorEntries.CollectionChanged += EditorEntries_CollectionChanged;
      SelectedEntries.CollectionChanged += SelectedEntries_CollectionChanged;
    }

    /// <summary>
    /// Runs once. Stays uninitialized, and may be retried, if the derived class returns no
    /// reference or AdditionalInitialize returns false; a retry attaches the event handler only
    /// once.
    /// </summary>
    public void Initialize() {
      if(!this._isInitialized) {
        VisibleItemsReferenceUpdatedSuccessfully -= This_VisibleItemsReferenceUpdatedSuccessfully;
        VisibleItemsReferenceUpdatedSuccessfully += This_VisibleItemsReferenceUpdatedSuccessfully;

        this._visibleItemsReference = this.ProvideVisibleItemsReference();
        if(_visibleItemsReference != null) {
          // Entries are built before AdditionalInitialize, so a derived class already sees
          // EditorEntries filled.
          this.HandleVisibleItemsReferenceCollectionChanged();
          this._isInitialized = this.AdditionalInitialize();
        }
      }
    }

    public sealed override void Cleanup() {
      // Sealed; derived classes clean up through AdditionalCleanup, which runs before
      // base.Cleanup.
      this._isInitialized = false;

      VisibleItemsReferenceUpdatedSuccessfully -= This_VisibleItemsReferenceUpdatedSuccessfully;

      if(this._visibleItemsReference != null) {
        this._visibleItemsReference = null;
      }

      SelectedEntries.CollectionChanged -= SelectedEntries_CollectionChanged;
      EditorEntries.CollectionChanged -= EditorEntries_CollectionChanged;

      this.AdditionalCleanup();
      base.Cleanup();
    }

    /// <summary>
    /// A null item gives null; otherwise a new TItem receives a full content copy.
    /// </summary>
    protected TItem Clone(TItem item) {
      TItem result = default(TItem);
      if(item != null) {
        result = new TItem();
        result.CopyContentFrom(item, LantavoFullPartialMode.Full);
      }
      return result;
    }

    /// <summary>
    /// Moves saved entries to the front in key order, leaving new entries behind them. Example:
    /// [New1, B, A] gives the order [A, B]; A moves from 2 to 0 giving [A, New1, B], then B from 2
    /// to 1 giving [A, B, New1].
    /// </summary>
    protected void ReorderEditorEntries() {
      var oldEntries = new List<TEditorEntry>();
      oldEntries.AddRange(this.EditorEntries.Where(x => !x.IsNew).OrderBy(SelectKey));
      TEditorEntry[] copy = oldEntries.ToArray();
      for(int j = 0; j < copy.Length; j++) {
        int index = this.EditorEntries.IndexOf(copy[j]);
        if(index != j) {
          this.EditorEntries.Move(index, j);
        }
      }
    }

    /// <summary>
    /// Returning null skips the whole rebuild, leaving VisibleItems and EditorEntries unchanged.
    /// </summary>
    protected virtual IEnumerable<TItem> FilterVisibleItemsForUpdate(ObservableCollection<TItem> visibleItems) => visibleItems;

    /// <summary>
    /// Called before the item is saved.
    /// </summary>
    protected virtual void PrepareItemBeforeSaved(TItem item, TSaveArgument argument) { }

    /// <summary>
    /// Items returning false count neither for CanSaveEntries nor for SaveEntriesAsync and stay
    /// edited.
    /// </summary>
    protected virtual bool CanSaveItem(TItem item, TSaveArgument argument) => true;

    /// <summary>
    /// Runs on the item of a blank entry before it is added to EditorEntries.
    /// </summary>
    protected virtual void PrepareItemAfterCreated(TItem item) { }

    /// <summary>
    /// New entries skip this check; old entries returning false are not deleted and stay listed and
    /// selected.
    /// </summary>
    protected virtual bool CanDeleteItem(TItem item) => true;

    /// <summary>
    /// Runs on the dispatcher, deferred from Entry_PropertyChanged. Overrides that skip the base
    /// call stop the delete and reset flags from following IsNew and IsEdited.
    /// </summary>
    protected virtual void HandleEntryPropertyChanged(string propertyName, TEditorEntry entry) {
      switch(propertyName) {
      case nameof(LantavoEditorEntryBase<TItem, TItem>.IsNew):
        this.CalculateDeleteEntriesCommandEnabled();
        return;
      case nameof(LantavoEditorEntryBase<TItem, TItem>.IsEdited):
        this.CalculateResetEntriesForAllEnabled();
        this.CalculateResetEntriesForSelectedEnabled();
        return;
      }
    }

    /// <summary>
    /// Hook for item property changes, also deferred to the dispatcher; the base does nothing.
    /// </summary>
    protected virtual void HandleEntryItemPropertyChanged(string propertyName, TItem item) { }

    /// <summary>
    /// Raising BindableSelectedEntries here keeps the bound view in line with selections made by
    /// the commands.
    /// </summary>
    protected virtual void HandleSelectedEntriesCollectionChanged() {
      this._bindableSelectedEntries = this.SelectedEntries.ToArray();
      this.OnPropertyChanged(nameof(BindableSelectedEntries));
      this.SelectedEntriesCount = this.SelectedEntries.Count;
      this.CalculateSelectAllCommandEnabled();
      this.CalculateSelectNoneCommandEnabled();
      this.CalculateSelectInvertCommandEnabled();
      this.CalculateDeleteEntriesCommandEnabled();
      this.CalculateResetEntriesForSelectedEnabled();
    }

    /// <summary>
    /// Returning false keeps _isInitialized false, so a later Initialize runs again.
    /// </summary>
    protected virtual bool AdditionalInitialize() => true;

    protected virtual void AdditionalCleanup() { }

    private bool CanCreateNewEntry() {
      return !ImportExportRunning();
    }

    /// <summary>
    /// New entries always count as deletable; old ones depend on CanDeleteItem.
    /// </summary>
    private bool CanDeleteEntries(bool onlySelected) {
      return !ImportExportRunning()
        && (onlySelected ? this.SelectedEntries : this.EditorEntries).AnyAndAll(x => x.IsNew || this.CanDeleteItem(x.Item));
    }

    private bool CanResetEntries(bool onlySelected) {
      return !ImportExportRunning()
        && (onlySelected ? this.SelectedEntries : this.EditorEntries).Any(x => x.IsEdited);
    }

    /// <summary>
    /// Protected so derived save commands can use the same test as SaveEntriesAsync.
    /// </summary>
    protected bool CanSaveEntries(bool onlySelected, TSaveArgument argument) {
      return !ImportExportRunning()
        && (onlySelected ? this.SelectedEntries : this.EditorEntries).Any(x => x.IsEdited && this.CanSaveItem(x.Item, argument));
    }

    private void CreateNewEntry() {
      TEditorEntry entry = this.CreateEditorEntry(null);
      this.PrepareItemAfterCreated(entry.Item);
      // A null onlySelect adds the entry without selecting it.
      this.AddEditorEntries(new TEditorEntry[] { entry }, null);
    }

    private async Task<IEnumerable<(int Id, bool Saved)>> DeleteEntriesAsync(bool onlySelected) {
      // Snapshot taken before RemoveEditorEntries changes the source collection.
      TEditorEntry[] entries = (onlySelected ? this.SelectedEntries : this.EditorEntries).ToArray();

      // With null, only the new entries among them are dropped and deselected; old entries stay
      // selected for the delete call.
      this.RemoveEditorEntries(entries, null);

      TEditorEntry[] entriesToBeDeleted = entries
        .Where(x => !x.IsNew && this.CanDeleteItem(x.Item))
        .ToArray();

      // Example: 3 selected, 1 new and 2 old with CanDeleteItem true; the new one is already gone
      // and the 2 old items go to AddOrUpdateOrDeleteItemsAsync.
      if(entriesToBeDeleted.Length != 0) {
        IEnumerable<TItem> itemsToBeDeleted = entriesToBeDeleted.Select(x => x.Item);

        IEnumerable<(int Id, bool Saved)> saveResults = await AddOrUpdateOrDeleteItemsAsync(null, itemsToBeDeleted).ConfigureAwait(true);
        // Any non-empty result resets and deselects all of these entries, whatever each Saved flag
        // says.
        if(saveResults.Any()) {
          foreach(TEditorEntry entry in entriesToBeDeleted) {
            entry.Reset();
          }
          // Passing true only deselects old entries; they leave EditorEntries when a reference
          // update no longer finds their Original.
          this.RemoveEditorEntries(entriesToBeDeleted, true);
        }
        return saveResults;
      } else {
        return Enumerable.Empty<(int Id, bool Saved)>();
      }
    }

    internal void ResetEntries(bool onlySelected) {
      // The edited set is fixed before any Reset runs.
      TEditorEntry[] entriesToBeReset = (onlySelected ? this.SelectedEntries : this.EditorEntries)
        .Where(x => x.IsEdited)
        .ToArray();

      foreach(TEditorEntry entry in entriesToBeReset) {
        entry.Reset();
      }
    }

    /// <summary>
    /// Removals from SelectedEntries happen with the handler attached, so each one recomputes
    /// counts and flags.
    /// </summary>
    internal void DeleteNewEntries(bool onlySelected) {
      TEditorEntry[] entriesToBeDeleted = (onlySelected ? this.SelectedEntries : this.EditorEntries)
        .Where(x => x.IsNew)
        .ToArray();

      foreach(TEditorEntry delEntry in entriesToBeDeleted) {
        this.EditorEntries.Remove(delEntry);
        this.SelectedEntries.Remove(delEntry);
      }
    }

    protected async Task<IEnumerable<(int Id, bool Saved)>> SaveEntriesAsync(
      bool onlySelected,
      TSaveArgument argument
    ) {
      // Only edited entries that CanSaveItem accepts take part.
      TEditorEntry[] entriesToBeSaved = (onlySelected ? this.SelectedEntries : this.EditorEntries)
        .Where(x => x.IsEdited && this.CanSaveItem(x.Item, argument))
        .ToArray();

      if(entriesToBeSaved.Length != 0) {
        foreach(TEditorEntry entry in entriesToBeSaved) {
          // Validates every candidate first, so InvalidProperties is current for the log below.
          entry.UpdateInvalidProperties(true);
        }
        TEditorEntry[] invalidEntries = entriesToBeSaved
          .Where(x => !x.IsValid)
          .ToArray();
        // Saving is all or nothing: with 3 candidates and 1 invalid, nothing is saved, "1 out of
        // 3" is traced and an empty result returned.
        if(invalidEntries.Length == 0) {
          TItem[] targets = entriesToBeSaved
            .Select(x => x.Item)
            .ToArray();
          foreach(TItem target in targets) {
            // Runs on the items themselves, not on copies, right before they are passed to the
            // save call.
            this.PrepareItemBeforeSaved(target, argument);
          }

          IEnumerable<(int Id, bool Saved)> saveResults = await AddOrUpdateOrDeleteItemsAsync(targets, null).ConfigureAwait(true);
          if(saveResults.Any()) {
            // New entries are dropped and old ones deselected; an item that then appears in the
            // reference collection gets a fresh entry from
            // HandleVisibleItemsReferenceCollectionChanged.
            this.RemoveEditorEntries(entriesToBeSaved, onlyDeselectOld: true);
          }

          return saveResults;
        } else {
          LantavoTracer.TraceDebug(
            "invalid entries when trying to save: {0} out of {1}",
            invalidEntries.Length,
            entriesToBeSaved.Length
          );
          foreach(TEditorEntry ie in invalidEntries) {
            LantavoTracer.TraceDebug(
              "   {0}: {1}.",
              ie.Item.GetType().Name,
              String.Join(", ", ie.InvalidProperties ?? new[] { "null" })
            );
          }
        }
      }
      // Also returned when nothing qualifies for saving.
      return Enumerable.Empty<(int Id, bool Saved)>();
    }

    /// <summary>
    /// onlySelect null adds to EditorEntries only, false adds and selects, true only selects.
    /// </summary>
    private void AddEditorEntries(TEditorEntry[] entries, bool? onlySelect) {

      if(onlySelect != true) {
        foreach(TEditorEntry entry in entries) {
          // The Contains check also stops handlers from being attached twice to the same entry.
          if(!EditorEntries.Contains(entry)) {
            EditorEntries.Add(entry);
            entry.PropertyChanged += this.Entry_PropertyChanged;
            entry.Item.PropertyChanged += this.EntryItem_PropertyChanged;
          }
        }
      }

      if(onlySelect.HasValue) {
        // Detached during the loop so the selection is recomputed once at the end instead of once
        // per entry.
        this.SelectedEntries.CollectionChanged -= this.SelectedEntries_CollectionChanged;
        foreach(TEditorEntry entry in entries) {
          if(!SelectedEntries.Contains(entry)) {
            SelectedEntries.Add(entry);
          }
        }
        this.SelectedEntries.CollectionChanged += this.SelectedEntries_CollectionChanged;
        this.HandleSelectedEntriesCollectionChanged();
      }
    }

    private void RemoveEditorEntries(TEditorEntry[] entries, bool? onlyDeselectOld) {
      // false removes and deselects all given entries; true removes only new ones but deselects
      // all; null removes and deselects only the new ones. Example with one new and one old entry:
      // false removes 2, true removes 1 and deselects 2, null removes and deselects 1.
      TEditorEntry[] entriesToBeRemoved = onlyDeselectOld == false ? entries
        : entries.Where(x => x.IsNew).ToArray();
      TEditorEntry[] entriesToBeDeselected = !onlyDeselectOld.HasValue ? entriesToBeRemoved
        : entries;

      this.SelectedEntries.CollectionChanged -= this.SelectedEntries_CollectionChanged;
      foreach(TEditorEntry entry in entriesToBeDeselected) {
        SelectedEntries.Remove(entry);
      }
      this.SelectedEntries.CollectionChanged += this.SelectedEntries_CollectionChanged;
      this.HandleSelectedEntriesCollectionChanged();

      // Handlers are detached before Cleanup so a removed entry no longer reaches this view model.
      foreach(TEditorEntry entry in entriesToBeRemoved) {
        entry.Item.PropertyChanged -= this.EntryItem_PropertyChanged;
        entry.PropertyChanged -= this.Entry_PropertyChanged;
        EditorEntries.Remove(entry);
        entry.Cleanup();
      }
    }

    private void SelectEntries(LantavoSelectionMode mode) {
      TEditorEntry[] entries;
      switch(mode) {
      case LantavoSelectionMode.None:
        entries = Array.Empty<TEditorEntry>();
        break;
      case LantavoSelectionMode.All:
        // Copies EditorEntries, so SelectedEntries does not share the source collection.
        TEditorEntry[] all = new TEditorEntry[this.EditorEntries.Count];
        int i = 0;
        foreach(TEditorEntry ent in this.EditorEntries) {
          all[i] = ent;
          i++;
        }
        entries = all;
        break;
      case LantavoSelectionMode.Invert:
        // Uses Except's default equality, which also collapses duplicates.
        entries = this.EditorEntries.Except(SelectedEntries).ToArray();
        break;
      default:
        LantavoTracer.TraceError("Invalid selection mode {0}", mode);
        entries = Array.Empty<TEditorEntry>();
        break;
      }

      // AddEditorEntries attaches the handler again.
      this.SelectedEntries.CollectionChanged -= this.SelectedEntries_CollectionChanged;
      this.SelectedEntries.Clear();
      // AddEditorEntries attaches the handler again.
      this.AddEditorEntries(entries, true);
      this.HandleSelectedEntriesCollectionChanged();
    }

    private void HandleVisibleItemsReferenceCollectionChanged() {
      // The reference collection passes through the filter hook before use.
      TItem[] content = FilterVisibleItemsForUpdate(this._visibleItemsReference)?.ToArray();
      //update visible items
      if(content != null) {
        this.VisibleItems.UpdateSortedCollectionFrom(content);

        TItem[] visibleItems = this.VisibleItems.ToArray();
        // Old entries whose Original is no longer visible are removed and deselected (false); new
        // entries are left alone.
        TEditorEntry[] itemsWhichNowAreNoLongerInVisibleItems = this.EditorEntries
          .Where(x => !x.IsNew && !visibleItems.Contains(x.Original))
          .ToArray();
        this.RemoveEditorEntries(itemsWhichNowAreNoLongerInVisibleItems, false);

        TItem[] originalItems = this.EditorEntries.Select(x => x.Original)
          .ToArray();
        // Visible items with no entry yet are found by comparing against every Original still
        // present.
        TItem[] itemsWhichNowAreVisible = visibleItems
          .Where(v => !originalItems.Contains(v))
          .ToArray();

        TEditorEntry[] newEntries = itemsWhichNowAreVisible
          .Select(this.CreateEditorEntry)
          .ToArray();
        // Entries created here are added without being selected.
        this.AddEditorEntries(newEntries, null);

        // Keeps saved entries sorted ahead of the new ones.
        this.ReorderEditorEntries();
      }
    }

    /// <summary>
    /// Private, so only this class subscribes; derived classes raise it through
    /// OnVisibleItemsReferenceUpdatedSuccessfully.
    /// </summary>
    private event EventHandler<EventArgs> VisibleItemsReferenceUpdatedSuccessfully;

    /// <summary>
    /// Derived classes call this when the reference collection has been updated, to trigger a
    /// rebuild on the dispatcher.
    /// </summary>
    protected void OnVisibleItemsReferenceUpdatedSuccessfully() {
      VisibleItemsReferenceUpdatedSuccessfully.Raise(this, EventArgs.Empty);
    }

    private void This_VisibleItemsReferenceUpdatedSuccessfully(object sender, EventArgs e) {
      try {
        // The rebuild runs later on the dispatcher under a wait cursor; the catch only covers
        // scheduling it.
        LantavoDispatcherHelper.RunNormalPriorityAsync(
          () => {
            using(new LantavoWaitCurser()) {
              this.HandleVisibleItemsReferenceCollectionChanged();
            }
          }
        );
      } catch(Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    private void EditorEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      try {
        // Example: 7 entries, 2 of them new, give AllEntriesCount 7, NewEntriesCount 2,
        // OldEntriesCount 5. IsNew is read at the moment the collection changes.
        this.AllEntriesCount = this.EditorEntries.Count;
        this.NewEntriesCount = this.EditorEntries.Count(x => x.IsNew);
        this.OldEntriesCount = this.AllEntriesCount - this.NewEntriesCount;
        this.CalculateSelectAllCommandEnabled();
        this.CalculateSelectNoneCommandEnabled();
        this.CalculateSelectInvertCommandEnabled();
      } catch(Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    private void SelectedEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      try {
        this.HandleSelectedEntriesCollectionChanged();
      } catch(Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    private void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        // Work is deferred to the dispatcher at normal priority; if sender is not a TEditorEntry,
        // the handler receives null.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
          this.HandleEntryPropertyChanged(e.PropertyName, sender as TEditorEntry);
        });
      } catch(Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    private void EntryItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
          this.HandleEntryItemPropertyChanged(e.PropertyName, sender as TItem);
        });
      } catch(Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    public override Collection<string> GetDirtyIssues() {
      // Without a header only the base issues are reported.
      if(this.GetDirtyIssuesHeader() == null) {
        return base.GetDirtyIssues();
      }
      var result = base.GetDirtyIssues() ?? new Collection<string>();
      if(this.EditorEntries.Any(x => x.IsEdited)) {
        // A single message is added however many entries are edited.
        result.Add(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_UnsavedChanges_Message"));
      }
      return result;
    }

    public override void ResetDirtyIssues() {
      // New entries are removed outright before the remaining edited entries are reset; the base
      // implementation is not called.
      this.DeleteNewEntries(false);
      this.ResetEntries(false);
    }
  }
}
