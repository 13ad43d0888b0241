/*
 * Adds activation-aware saving, toggling and password setting to a generic editor for accounting
 * items. Two parameterless commands save the edited entries, passing true or false as the active
 * target, and PrepareItemBeforeSaved writes the bool save argument into each item's IsActive. Each
 * save command has a busy flag and a bindable enabled property, recalculated when the flag flips
 * and when entries change. ToggleActivationCommand flips a stored item's active state and saves
 * that single item at once through AddOrUpdateOrDeleteItemsAsync, but only after the virtual
 * interceptor agrees. SetPasswordCommand sends a message carrying a callback that connects a
 * password window to the item.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.TrackSystem.ViewModel
{
    public abstract class LantavoAccountingItemsEditorViewModelBase<TItem, TEditorEntry> : LantavoItemsEditorViewModelBase<TItem, TEditorEntry, bool>
        where TItem : class, ILantavoAccountingItem, ILantavoCompareWith<TItem>, ILantavoManipulateContent<TItem, LantavoFullPartialMode>, INotifyPropertyChanged, new()
        where TEditorEntry : LantavoEditorEntryBase<TItem, TItem>
    {
        /// <summary>
        /// Gives other code the property name to match in PropertyChanged notifications without
        /// writing a string literal.
        /// </summary>
        public static readonly string SaveEntriesInactivatedCommandEnabledPropertyName = nameof(SaveEntriesInactivatedCommandEnabled);

        private RelayCommand _saveEntriesActivatedCommand;

        private bool _saveEntriesActivatedCommandBusy;

        private bool _saveEntriesActivatedCommandEnabled;

        private RelayCommand _saveEntriesInactivatedCommand;

        private bool _saveEntriesInactivatedCommandBusy;

        private bool _saveEntriesInactivatedCommandEnabled;

        private RelayCommand<TEditorEntry> _toggleActivationCommand;

        private bool _toggleActivationCommandBusy;

        private RelayCommand<TEditorEntry> _setPasswordCommand;

        /// <summary>
        /// Created on first access and reused afterwards, so every binding shares one instance.
        /// </summary>
        public RelayCommand SaveEntriesActivatedCommand => _saveEntriesActivatedCommand ?? (_saveEntriesActivatedCommand = new RelayCommand(async () =>
        {
            // The busy flag only feeds the enabled calculation, which runs when it is set and
            // cleared; it does not stop a direct second call.
            _saveEntriesActivatedCommandBusy = true;
            CalculateSaveEntriesActivatedCommandEnabled();
            try
            {
                // The wait cursor is disposed when the using block ends, whether the save succeeds
                // or throws.
                using (new LantavoWaitCurser())
                {
                    // ConfigureAwait(true) resumes on the captured context, so the finally block
                    // raises PropertyChanged on the thread that started the command.
                    var saveResults = await SaveEntriesAsync( /*confirm*/false, /*activeTarget*/true).ConfigureAwait(true);
                    // A null result, or any tuple whose second value is false, counts as a failed
                    // save; this is only traced and is not shown to the user.
                    if (saveResults == null || saveResults.Any(x => !x.Item2))
                    {
                        LantavoTracer.TraceWarning("Save entries activated not successful");
                    }
                }
            }
            catch (Exception exc)
            {
                // The lambda runs as async void, so an exception that escaped it could not be
                // awaited by the caller; here it is traced and swallowed.
                LantavoTracer.TraceException(exc);
            }
            finally
            {
                _saveEntriesActivatedCommandBusy = false;
                CalculateSaveEntriesActivatedCommandEnabled();
            }
        }));

        /// <summary>
        /// Item property changes recalculate only the activated command's state; the inactivated
        /// one is updated on IsEdited changes and around its own run.
        /// </summary>
        protected override void HandleEntryItemPropertyChanged(string propertyName, TItem item)
        {
            base.HandleEntryItemPropertyChanged(propertyName, item);
            CalculateSaveEntriesActivatedCommandEnabled();
        }

        /// <summary>
        /// Bindable flag; the private setter raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool SaveEntriesActivatedCommandEnabled
        {
            get => _saveEntriesActivatedCommandEnabled;

            private set
            {
                if (_saveEntriesActivatedCommandEnabled != value)
                {
                    _saveEntriesActivatedCommandEnabled = value;
                    OnPropertyChanged(nameof(SaveEntriesActivatedCommandEnabled));
                }
            }
        }

        private void CalculateSaveEntriesActivatedCommandEnabled()
        {
            // Enabled when the base reports that entries can be saved with confirm false and
            // active target true, and no activated save is running.
            SaveEntriesActivatedCommandEnabled = CanSaveEntries(false, true) && !_saveEntriesActivatedCommandBusy;
        }

        /// <summary>
        /// Mirrors SaveEntriesActivatedCommand but saves with active target false, so saved items
        /// end up inactive.
        /// </summary>
        public RelayCommand SaveEntriesInactivatedCommand => _saveEntriesInactivatedCommand ?? (_saveEntriesInactivatedCommand = new RelayCommand(async () =>
        {
            _saveEntriesInactivatedCommandBusy = true;
            CalculateSaveEntriesInactivatedCommandEnabled();
            try
            {
                using (new LantavoWaitCurser())
                {
                    var saveResults = await SaveEntriesAsync( /*confirm*/false, /*activeTarget*/false).ConfigureAwait(true);
                    if (saveResults == null || saveResults.Any(x => !x.Item2))
                    {
                        LantavoTracer.TraceWarning("Save Entries inactivated not successful");
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
            finally
            {
                _saveEntriesInactivatedCommandBusy = false;
                CalculateSaveEntriesInactivatedCommandEnabled();
            }
        }));

        public bool SaveEntriesInactivatedCommandEnabled
        {
            get => _saveEntriesInactivatedCommandEnabled;

            private set
            {
                if (_saveEntriesInactivatedCommandEnabled != value)
                {
                    _saveEntriesInactivatedCommandEnabled = value;
                    OnPropertyChanged(nameof(SaveEntriesInactivatedCommandEnabled));
                }
            }
        }

        private void CalculateSaveEntriesInactivatedCommandEnabled()
        {
            SaveEntriesInactivatedCommandEnabled = CanSaveEntries(false, false) && !_saveEntriesInactivatedCommandBusy;
        }

        /// <summary>
        /// This busy flag is not fed into an enabled property; it is read only by the CanExecute
        /// predicate passed as the second argument.
        /// </summary>
        public RelayCommand<TEditorEntry> ToggleActivationCommand => _toggleActivationCommand ?? (_toggleActivationCommand = new RelayCommand<TEditorEntry>(async (TEditorEntry entry) =>
        {
            _toggleActivationCommandBusy = true;
            try
            {
                using (new LantavoWaitCurser())
                {
                    var success = await ToggleActivationAsync(entry).ConfigureAwait(true);
                    if (!success)
                    {
                        LantavoTracer.TraceWarning("Toggle Activation not successful");
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
            finally
            {
                _toggleActivationCommandBusy = false;
            }
        }, entry => CanToggleActivation() && !_toggleActivationCommandBusy));

        /// <summary>
        /// Only entries whose item derives from LantavoPasswordAccountingBase have an effect; a
        /// null entry or any other item type does nothing.
        /// </summary>
        public RelayCommand<TEditorEntry> SetPasswordCommand => _setPasswordCommand ?? (_setPasswordCommand = new RelayCommand<TEditorEntry>(
                      (entry) =>
                      {
                          try
                          {
                              var item = entry?.Item;
                              if (item is LantavoPasswordAccountingBase protectedItem)
                              {
                                  // The window is not created here: the message carries this setup
                                  // action to the recipient that shows the window, which calls it
                                  // with the control.
                                  Action<LantavoSetPasswordWindow, bool> setPwAction = (control, created) =>
                                  {
                                      control.InvalidPassword = pw =>
                                      {
                                          // InvalidPassword reports true when the item rejects the
                                          // entered password.
                                          return !protectedItem.IsValidPassword(pw);
                                      };

                                      control.HandlePassword = pw =>
                                      {
                                          // A null password from the window leaves the current
                                          // password unchanged.
                                          protectedItem.Password = pw ?? protectedItem.Password;
                                      };
                                  };
                                  WeakReferenceMessenger.Default.Send(new LantavoSetPasswordMessageObject(setPwAction));
                              }
                          }
                          catch (Exception ex)
                          {
                              LantavoTracer.TraceException(ex);
                          }
                      }));

        protected LantavoAccountingItemsEditorViewModelBase(ILantavoUserAccountingController userAccountingController, bool isImportExportAllowed)
            : base(userAccountingController, isImportExportAllowed)
        {
        }

        /// <summary>
        /// Hook for derived classes to veto a toggle; returning false makes ToggleActivationAsync
        /// return false without changing anything.
        /// </summary>
        protected virtual bool ToggleActivationInterceptor(TEditorEntry entry)
        {
            return true;
        }

        #region LantavoItemsEditorViewModelBase Overrides

        /// <summary>
        /// New items get an id one below the smallest id among new entries, or -1 when there are
        /// none; e.g. new ids -1 and -3 give -4. They also start inactive.
        /// </summary>
        protected override void PrepareItemAfterCreated(TItem item)
        {
            base.PrepareItemAfterCreated(item);
            var entryIds = EditorEntries.Where(x => x.IsNew).Select(x => x.Item.Id).ToArray();
            item.Id = (entryIds.Length > 0 ? entryIds.Min() : 0) - 1;
            item.IsActive = false;
        }

        protected override void PrepareItemBeforeSaved(TItem item, bool argument)
        {
            base.PrepareItemBeforeSaved(item, argument);
            // The bool save argument decides the stored active state, so the two save commands
            // store items as active or inactive.
            item.IsActive = argument;
        }

        protected override bool CanDeleteItem(TItem item)
        {
            return base.CanDeleteItem(item);
        }

        protected override void HandleEntryPropertyChanged(string propertyName, TEditorEntry entry)
        {
            base.HandleEntryPropertyChanged(propertyName, entry);
            // IsEdited decides whether there is anything to save, so both save commands are
            // recalculated.
            if (propertyName == nameof(LantavoEditorEntryBase<TItem, TItem>.IsEdited))
            {
                CalculateSaveEntriesActivatedCommandEnabled();
                CalculateSaveEntriesInactivatedCommandEnabled();
            }
        }

        #endregion LantavoItemsEditorViewModelBase Overrides

        #region Commands

        private bool CanToggleActivation()
        {
            // Toggling is blocked while an import or export is running.
            return !ImportExportRunning();
        }

        /// <summary>
        /// Interceptor veto returns false; a null entry returns true with no action; a new entry is
        /// only made inactive locally; a stored entry is flipped and saved, and the first result's
        /// flag is returned. An empty result makes First throw, which the command's catch traces.
        /// </summary>
        private async Task<bool> ToggleActivationAsync(TEditorEntry entry)
        {
            if (ToggleActivationInterceptor(entry))
            {
                if (entry != null)
                {
                    if (entry.IsNew)
                    {
                        entry.Item.IsActive = false;
                    }
                    else
                    {
                        // The flip is applied to Original, not to the edited copy in Item, so
                        // pending edits of that entry are not included in this save.
                        entry.Original.IsActive = !entry.Original.IsActive;
                        if (entry.Original is LantavoPasswordAccountingBase protectedItem)
                        {
                            // do not send the password ...
                            protectedItem.Password = null;
                        }
                        var saveResults = await AddOrUpdateOrDeleteItemsAsync(new TItem[] { entry.Original }, null).ConfigureAwait(false);
                        return saveResults.First().Item2;
                    }
                }
                return true;
            }
            return false;
        }

        #endregion Commands
    }
}
