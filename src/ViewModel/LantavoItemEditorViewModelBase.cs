/*
 * Edits a single item through an editor entry that wraps it, and saves the item through a subclass
 * hook. Initialize gets the original item from the subclass, wraps it with CreateEditorEntry and
 * subscribes to change notifications of both the entry and its item. Cleanup removes those
 * subscriptions. When the entry's IsEdited changes, the dispatcher reruns the checks that set
 * ResetEntryEnabled and SaveEntryCommandEnabled. Saving validates the entry first and only then
 * passes the item to AddOrUpdateItemAsync. Until Initialize succeeds, EditorEntry is null, so
 * reset and save do nothing.
 */
namespace De.Lantavo.TrackSystem.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading.Tasks;

    using CommunityToolkit.Mvvm.Input;

    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Client.XamlTools;
    using De.Lantavo.Client.XamlTools.ViewModels;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Localization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Provides functions to show edit entries of any given entity and persist them.
    /// </summary>
    /// <typeparam name="TItem">The type of the entity to be edited</typeparam> 
    public abstract class LantavoItemEditorViewModelBase<TItem, TEditorEntry> : LantavoControlViewModel
        where TItem : class, ILantavoManipulateContent<TItem, LantavoFullPartialMode>, INotifyPropertyChanged, new()
        where TEditorEntry : LantavoEditorEntryBase<TItem, TItem>
    {
        /// <summary>
        /// Placeholder used when no invalid properties are known.
        /// </summary>
        private static readonly string[] NullInvalidProperties = new string[] { "null" };

        /// <summary>
        /// Flag.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Reference to item.
        /// </summary>
        private TItem _originalItemReference;

        /// <summary>
        /// Command to reset the entry.
        /// </summary>
        private RelayCommand _resetEntryCommand = null;

        /// <summary>
        /// Backing field for ResetEntryEnabled; write it only through the property so listeners get
        /// a change notification.
        /// </summary>
        private bool _resetEntryEnabled;
        
        private RelayCommand _saveEntryCommand;

        /// <summary>
        /// True from the start to the end of a save; CalculateSaveEntryCommandEnabled folds it in
        /// so the save flag reads false while a save runs.
        /// </summary>
        private bool _saveEntryCommandBusy = false;

        private bool _saveEntryCommandEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoItemEditorViewModelBase{TItem, TEditorEntry}" /> class.
        /// </summary>
        /// <param name="userAccountingController">User accounting controller.</param>
        protected LantavoItemEditorViewModelBase(ILantavoUserAccountingController userAccountingController)
        {
            UserAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));
            _isInitialized = false;
        }

        protected ILantavoUserAccountingController UserAccountingController { get; }

        /// <summary>
        /// Gets editor entry.
        /// </summary>
        public TEditorEntry EditorEntry { get; private set; }

        /// <summary>
        /// Gets a command to reset the current entry.
        /// </summary>
        public RelayCommand ResetEntryCommand
        {
            get
            {
                // Created on first access and reused; it has no CanExecute predicate, so its
                // availability is published separately through ResetEntryEnabled.
                return _resetEntryCommand ?? (_resetEntryCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            ResetEntry();
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from a reset are traced and swallowed, so they never
                            // leave the command.
                            LantavoTracer.TraceException(ex);
                        }
                    }));
            }
        }

        /// <summary>
        /// Equals the name of the SaveEntryCommandEnabled property, so it matches PropertyName in
        /// that property's change notifications.
        /// </summary>
        public static readonly string SaveEntryCommandEnabledPropertyName = "SaveEntryCommandEnabled";

        /// <summary>
        /// Gets or sets a value indicating whether the reset of the current entry is enabled.
        /// </summary>
        public bool ResetEntryEnabled
        {
            get
            {
                return _resetEntryEnabled;
            }

            private set
            {
                // Compare first so a notification is raised only on a real change.
                if (_resetEntryEnabled != value)
                {
                    _resetEntryEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        private void CalculateResetEntryEnabled()
        {
            // Before Initialize, EditorEntry is null and CanResetEntry yields true, so reset shows
            // as enabled even though ResetEntry then does nothing.
            ResetEntryEnabled = CanResetEntry();
        }

        public RelayCommand SaveEntryCommand
        {
            get
            {
                return _saveEntryCommand ?? (_saveEntryCommand = new RelayCommand(
                    async () =>
                    {
                        // Set the busy flag and recompute before the await, so the enabled flag
                        // drops before the save begins.
                        _saveEntryCommandBusy = true;
                        CalculateSaveEntryCommandEnabled();

                        try
                        {
                            using (new LantavoWaitCurser())
                            {
                                // ConfigureAwait(true) resumes on the captured context, which is
                                // where the finally block then updates the bound flag.
                                bool saved = await SaveEntryAsync().ConfigureAwait(true);

                                if (!saved)
                                {
                                    LantavoTracer.TraceWarning("Save Entries not successful");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        finally
                        {
                            // Runs on failure too, so the save becomes available again after an
                            // exception.
                            _saveEntryCommandBusy = false;
                            CalculateSaveEntryCommandEnabled();
                        }
                    }));
            }
        }

        public bool SaveEntryCommandEnabled
        {
            get
            {
                return _saveEntryCommandEnabled;
            }
            private set
            {
                if (_saveEntryCommandEnabled != value)
                {
                    _saveEntryCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// For example, with IsEdited true and no save running the result is true; while a save
        /// runs, _saveEntryCommandBusy makes it false.
        /// </summary>
        protected void CalculateSaveEntryCommandEnabled()
        {
            // Recomputed when IsEdited changes and when a save starts or ends.
            SaveEntryCommandEnabled = CanSaveEntry() && !_saveEntryCommandBusy;
        }

        /// <summary>
        /// Initialize the editor entry.
        /// </summary>
        public void Initialize()
        {
            if (!_isInitialized)
            {
                // A null item leaves _isInitialized false, so a later Initialize call tries again.
                _originalItemReference = ProvideOriginalItemReference();

                if (_originalItemReference != null)
                {
                    EditorEntry = CreateEditorEntry(_originalItemReference);

                    // Attach PropertyChanged to editor entry.
                    EditorEntry.PropertyChanged += EditorEntry_PropertyChanged;

                    // Attach PropertyChanged to editor entry's item.
                    EditorEntry.Item.PropertyChanged += EditorEntryItem_PropertyChanged;

                    // If AdditionalInitialize returns false, the instance stays uninitialized, and
                    // the next Initialize call repeats the whole setup with a fresh entry.
                    _isInitialized = AdditionalInitialize();
                }
            }
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        public sealed override void Cleanup()
        {
            // Clearing the flag lets Initialize run again after cleanup.
            _isInitialized = false;

            if (EditorEntry != null)
            {
                // Remove PropertyChanged from editor entry.
                EditorEntry.PropertyChanged -= EditorEntry_PropertyChanged;

                // Remove PropertyChanged from editor entry's item.
                if (EditorEntry.Item != null)
                {
                    EditorEntry.Item.PropertyChanged -= EditorEntryItem_PropertyChanged;
                }
            }

            AdditionalCleanup();

            // The base cleanup runs last, after the handlers are detached and the subclass hook
            // has run.
            base.Cleanup();
        }

        /// <summary>
        /// Create editor entry by original item.
        /// </summary>
        /// <param name="original">Original item.</param>
        /// <returns>Newly created editor entry.</returns>
        protected abstract TEditorEntry CreateEditorEntry(TItem original);

        /// <summary>
        /// By default only IsEdited triggers recomputation; overrides should call base to keep the
        /// reset and save flags current.
        /// </summary>
        protected virtual void HandleEditorEntryPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                // nameof yields just "IsEdited", so the generic arguments have no effect on the
                // match.
                case (nameof(LantavoEditorEntryBase<TItem, TItem>.IsEdited)):
                    CalculateResetEntryEnabled();
                    CalculateSaveEntryCommandEnabled();
                    break;

                default:
                    break;
            }
        }

        protected virtual void HandleEditorEntryItemPropertyChanged(string propertyName)
        {
        }

        protected virtual bool AdditionalInitialize()
        {
            return true;
        }

        protected virtual void AdditionalCleanup()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the reset of the entries is possible.
        /// </summary>
        /// <returns>Value indicating whether the reset of the entries is possible.</returns>
        private bool CanResetEntry()
        {
            // A null entry gives true here but false in CanSaveEntry, so before Initialize reset
            // reads as enabled and save as disabled.
            return EditorEntry?.IsEdited ?? true;
        }

        private bool CanSaveEntry()
        {
            return EditorEntry?.IsEdited ?? false;
        }

        /// <summary>
        /// Resets the entries into the state before the current edit session.
        /// </summary>
        private void ResetEntry()
        {
            // Reset runs only when there is an entry with edits to discard.
            if (EditorEntry != null && EditorEntry.IsEdited)
            {
                EditorEntry.Reset();
            }
        }

        private Task<bool> SaveEntryAsync()
        {
            if (EditorEntry != null)
            {
                // Refresh validation before reading IsValid, so the check reflects the current
                // values.
                EditorEntry.UpdateInvalidProperties(true);

                if (EditorEntry.IsValid)
                {
                    return AddOrUpdateItemAsync(EditorEntry.Item);
                }

                LantavoTracer.TraceDebug("invalid entry when trying to save:");
                // When InvalidProperties is null, the placeholder array is logged, so the line
                // shows "null" instead of nothing.
                LantavoTracer.TraceDebug("   {0}: {1}.", EditorEntry.Item.GetType().Name, string.Join(", ", EditorEntry.InvalidProperties ?? NullInvalidProperties));
                // A false result makes SaveEntryCommand log a warning; the entry stays edited.
                return Task.FromResult(false);
            }

            LantavoTracer.TraceWarning("entry is null");
            return Task.FromResult(false);
        }
        
        protected abstract Task<bool> AddOrUpdateItemAsync(TItem item);

        private void EditorEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The returned task is not awaited, so this handler returns at once and the change
                // is handled later by the dispatcher.
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        HandleEditorEntryPropertyChanged(e.PropertyName);
                    });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void EditorEntryItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Same pattern as for the entry: the item's changes are passed to the overridable
                // hook without waiting for it.
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        HandleEditorEntryItemPropertyChanged(e.PropertyName);
                    });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A null header returns the base issues unchanged. Otherwise the unsaved-changes message
        /// is added when the entry is edited: for example, an empty base list and IsEdited true
        /// give one issue.
        /// </summary>
        public override Collection<string> GetDirtyIssues()
        {
            if (GetDirtyIssuesHeader() == null)
            {
                return base.GetDirtyIssues();
            }

            // The base may return null; a new collection is used then.
            var dirtyIssues = base.GetDirtyIssues() ?? new Collection<string>();

            if (EditorEntry != null && EditorEntry.IsEdited)
            {
                dirtyIssues.Add(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_UnsavedChanges_Message"));
            }

            return dirtyIssues;
        }

        public override void ResetDirtyIssues()
        {
            // Discards the edits by resetting the entry; before Initialize this does nothing.
            EditorEntry?.Reset();
        }

        /// <summary>
        /// Called by Initialize until it returns a non-null item that completes initialization.
        /// </summary>
        protected abstract TItem ProvideOriginalItemReference();
    }
}
