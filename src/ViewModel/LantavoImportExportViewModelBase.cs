namespace De.Lantavo.TrackSystem.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CommunityToolkit.Mvvm.Input;
    using Microsoft.Win32;

    using De.Lantavo.Client.XamlTools;
    using De.Lantavo.Client.XamlTools.ViewModels;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Localization;

    /// <summary>
    /// Provides functions to import and export items as CSV files.
    /// </summary> 
    public abstract class LantavoImportExportViewModelBase<TItem> : LantavoControlViewModel, IDisposable
    {
        /// <summary>
        /// Comman seperated file extension and filter.
        /// </summary>
        private const string ImportExportCsvFilter = "Comma separated files (.csv)|*.csv";

        /// <summary>Actual import items command.</summary>
        private RelayCommand<bool> _importItemsCommand;

        /// <summary>Is import items command busy.</summary>
        private bool _importItemsCommandBusy = false;

        /// <summary>Actual export items command.</summary>
        private RelayCommand _exportItemsCommand;

        /// <summary>Is export items command busy.</summary>
        private bool _exportItemsCommandBusy = false;

        /// <summary>Is import items busy.</summary>
        private int _importItemsActionActive = 0;

        /// <summary>Cancellation token import items.</summary>
        private CancellationTokenSource _importItemsActionCancellationTokenSource;

        /// <summary>Is export items busy.</summary>
        private int _exportItemsActionActive = 0;

        /// <summary>Cancellation token export items.</summary>
        private CancellationTokenSource _exportItemsActionCancellationTokenSource;

        /// <summary>
        /// Protect multi thread access for _importItemsActionCancellationTokenSource.
        /// </summary>
        private readonly object _importItemsActionCancellationTokenSourceLock = new object();

        /// <summary>
        /// Protect multi thread access for _exportItemsActionCancellationTokenSource.
        /// </summary>
        private readonly object _exportItemsActionCancellationTokenSourceLock = new object();

        /// <summary>Flag: has Dispose already been called?</summary>
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoImportExportViewModelBase{TItem}"/> class.
        /// </summary>
        /// <param name="isImportExportAllowed">Specifies if import and export are allowed.</param>
        protected LantavoImportExportViewModelBase(bool isImportExportAllowed)
        {
            IsImportExportAllowed = isImportExportAllowed;
        }

        /// <summary>
        /// Gets the items that can be exported.
        /// </summary>
        protected abstract ObservableCollection<TItem> ExportableItems { get; }

        /// <summary>
        /// Specifies if import and export are allowed.
        /// </summary>
        public bool IsImportExportAllowed { get; }

        /// <summary>
        /// Import items command.
        /// </summary>
        public RelayCommand<bool> ImportItemsCommand => _importItemsCommand ?? (_importItemsCommand = new RelayCommand<bool>(
            async (bool overwrite) =>
            {
                // Set before the await so that CanExecute reports false while this import runs,
                // until it offers its cancel: then a second call cancels it. The flag is a plain
                // bool and only the UI thread writes it.
                _importItemsCommandBusy = true;

                try
                {
                    using (new LantavoWaitCurser())
                    {
                        // ConfigureAwait(true) resumes on the UI thread, so the wait cursor is
                        // disposed and the busy flag is cleared there.
                        await ImportItemsActionAsync(overwrite).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only traced, because an async void command handler has no
                    // caller that could observe them.
                    LantavoTracer.TraceException(ex);
                }
                finally
                {
                    // Cleared on every exit path; otherwise ImportItemsCommand could never execute
                    // again.
                    _importItemsCommandBusy = false;
                }
            },
            (bool overwrite) => ImportItemsActionPossible() && (!_importItemsCommandBusy || _importItemsActionCancellationTokenSource != null)));

        /// <summary>
        /// Export items command.
        /// </summary>
        public RelayCommand ExportItemsCommand => _exportItemsCommand ?? (_exportItemsCommand = new RelayCommand(
            async () =>
            {
                // As for the import: while the export offers its cancel, a second call cancels it.
                _exportItemsCommandBusy = true;

                try
                {
                    using (new LantavoWaitCurser())
                    {
                        await ExportItemsActionAsync().ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                finally
                {
                    _exportItemsCommandBusy = false;
                }
            },
            () => ExportItemsActionPossible() && (!_exportItemsCommandBusy || _exportItemsActionCancellationTokenSource != null)));

        /// <summary>
        /// Gets a value indicating whether the system is currently busy with importing or exporting.
        /// </summary>
        /// <returns>Value indicating whether the system is currently busy with importing or exporting.</returns>
        protected bool ImportExportRunning()
        {
            // The counters are set to 1 through Interlocked.Exchange while an action runs and to 0
            // afterwards, so any nonzero value means busy.
            return _importItemsActionActive != 0 || _exportItemsActionActive != 0;
        }

        /// <summary>
        /// Returns null by default; subclasses that allow export override it to turn one item into
        /// one CSV line.
        /// </summary>
        protected virtual string ConvertToLine(TItem item, char firstSeparator, char secondSeparator)
        {
            return null;
        }

        /// <summary>
        /// The default reports failure for every line, so an import without an override produces no
        /// items.
        /// </summary>
        protected virtual (TItem Item, bool Succeeded) ConvertFromLine(string line, char firstSeparator, char secondSeparator)
        {
            return (default, false);
        }

        /// <summary>
        /// Returns one (Id, Saved) pair per processed item; the import counts as successful only if
        /// every pair has Saved set to true.
        /// </summary>
        protected abstract Task<IEnumerable<(int Id, bool Saved)>> AddOrUpdateOrDeleteItemsAsync(IEnumerable<TItem> itemsToBeSaved, IEnumerable<TItem> itemsToBeDeleted);

        private bool ImportItemsActionCancelOperationCallback()
        {
            lock (_importItemsActionCancellationTokenSourceLock)
            {
                // The source exists only while the wait cursor is shown, so the null check makes
                // the callback report false before and after that window.
                return _importItemsActionCancellationTokenSource != null && _importItemsActionCancellationTokenSource.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Import items.
        /// </summary>
        /// <param name="overwrite">Specifies if it should overwrite existing elements.</param>
        private async Task ImportItemsActionAsync(bool overwrite)
        {
            // Only import items if it is permissible.
            if (IsImportExportAllowed && Interlocked.Exchange(ref _importItemsActionActive, 1) == 0)
            {
                // The finally block resets _importItemsActionActive whatever happens, including a
                // cancelled file dialog.
                try
                {
                    LantavoTracer.TraceInfo("Import started (overwrite: {0}).", overwrite);

                    // Show import file dialog
                    OpenFileDialog openFileDialog = new OpenFileDialog
                    {
                        Filter = ImportExportCsvFilter,
                        Multiselect = false
                    };

                    // ShowDialog runs on the UI thread here, because the command awaits with
                    // ConfigureAwait(true) and nothing earlier has awaited.
                    bool? fileSelected = openFileDialog.ShowDialog();

                    // Check if file is selected and do not a bring up a cancel dialog (e.g. cancel operation)
                    if (fileSelected.HasValue && fileSelected.Value && !string.IsNullOrWhiteSpace(openFileDialog.FileName))
                    {
                        // The first callback creates the cancellation source and the second
                        // disposes it and sets it to null; both run under the lock that the cancel
                        // branch and the callback also take.
                        using (new LantavoWaitCurser(
                            () =>
                            {
                                // Enable cancel dialog
                                lock (_importItemsActionCancellationTokenSourceLock)
                                {
                                    // A fresh source is created for each run, so a cancel from an
                                    // earlier import cannot carry into this one.
                                    _importItemsActionCancellationTokenSource = new CancellationTokenSource();
                                }
                            },
                            () =>
                            {
                                // Disable cancel dialog
                                lock (_importItemsActionCancellationTokenSourceLock)
                                {
                                    // After this the field is null; code that reads the field
                                    // without the lock must not run past the end of the using
                                    // block.
                                    _importItemsActionCancellationTokenSource.Dispose();
                                    _importItemsActionCancellationTokenSource = null;
                                }
                            }))
                        {
                            try
                            {
                                // The CSV work runs on a thread-pool thread, so UI work inside it
                                // has to go through the dispatcher.
                                bool importSuccessful = await Task.Run(
                                    () =>
                                    {
                                        (bool succeeded, IReadOnlyList<TItem> list, bool cancel, bool warning) retVal = LantavoImportExportTools.TryImportFromCsv(
                                            openFileDialog.FileName,
                                            ImportItemsActionCancelOperationCallback,
                                            ConvertFromLine);

                                        bool succeeded = retVal.succeeded;

                                        if (retVal.warning)
                                        {
                                            // Warn user and ask him if he wants to continue.
                                            LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                () =>
                                                {
                                                    string title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ItemImportWarningTitle");

                                                    string message =
                                                        LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ItemImportWarning");

                                                    System.Windows.MessageBoxResult result =
                                                        System.Windows.MessageBox.Show(
                                                            message,
                                                            title,
                                                            System.Windows.MessageBoxButton.OKCancel);

                                                    // Blocking on the dispatcher task with Wait() makes
                                                    // the user's answer available before succeeded is
                                                    // tested below; choosing Cancel turns the import
                                                    // into a failure.
                                                    succeeded = succeeded && result == System.Windows.MessageBoxResult.OK;
                                                }).Wait();
                                        }

                                        // TryImportFromCsv reports cancel when the callback has
                                        // seen cancellation, so ThrowIfCancellationRequested is
                                        // expected to throw and lands in the
                                        // OperationCanceledException handler.
                                        if (retVal.cancel)
                                        {
                                            // Cancel import action because user has clicked cancel button in wait indicator dialog.
                                            _importItemsActionCancellationTokenSource.Token.ThrowIfCancellationRequested();
                                        }

                                        // A failed or declined parse saves nothing and deletes
                                        // nothing.
                                        if (succeeded)
                                        {
                                            // Add or update items
                                            IEnumerable<TItem> itemsToBeDeleted = overwrite ? ExportableItems : null;
                                            // When overwrite is true every current exportable item
                                            // is passed for deletion together with the imported
                                            // list. .Result blocks this worker thread, not the UI
                                            // thread.
                                            IEnumerable<(int Id, bool Saved)> resultList = AddOrUpdateOrDeleteItemsAsync(retVal.list, itemsToBeDeleted).Result;
                                            succeeded = resultList.All(x => x.Saved);
                                        }

                                        return succeeded;
                                    },
                                    _importItemsActionCancellationTokenSource.Token).ConfigureAwait(false);

                                if (importSuccessful)
                                {
                                    LantavoTracer.TraceInfo("Import successful. File: {0}", openFileDialog.FileName);
                                }
                                else
                                {
                                    LantavoTracer.TraceError("Import not successful. File: {0}", openFileDialog.FileName);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                LantavoTracer.TraceInfo("Import canceled. File: {0}", openFileDialog.FileName);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex, "Import threw exception. File: {0}", openFileDialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        // Import stopped by FileDialog - possible cancel.
                        LantavoTracer.TraceInfo("Import stopped by FileDialog.");
                    }
                }
                finally
                {
                    // System not busy with import items anymore.
                    Interlocked.Exchange(ref _importItemsActionActive, 0);
                }
            }
            else if (IsImportExportAllowed)
            {
                // Import is active - so this is a cancel request by user.
                LantavoTracer.TraceInfo("Cancel import.");
                lock (_importItemsActionCancellationTokenSourceLock)
                {
                    // Cancels only if a source exists, that is, while an import is inside its
                    // wait-cursor window; otherwise the request is just traced.
                    _importItemsActionCancellationTokenSource?.Cancel();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether import action is possible.
        /// </summary>
        /// <returns>Value indicating whether import action is possible.</returns>
        private bool ImportItemsActionPossible()
        {
            // Import and export exclude each other: import is offered only while no export runs.
            return _exportItemsActionActive == 0 && IsImportExportAllowed;
        }

        /// <summary>
        /// A callback to determine if the user has requested to cancel the export action.
        /// </summary>
        /// <returns>Value indicating whether cancellation of the export action was requested.</returns>
        private bool ExportItemsActionCancelOperationCallback()
        {
            lock (_exportItemsActionCancellationTokenSourceLock)
            {
                // This mirrors the import callback; the result is false outside the wait-cursor
                // window.
                return _exportItemsActionCancellationTokenSource != null && _exportItemsActionCancellationTokenSource.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Export items.
        /// </summary>
        private async Task ExportItemsActionAsync()
        {
            // Only export items if it is permissible.
            if (IsImportExportAllowed && Interlocked.Exchange(ref _exportItemsActionActive, 1) == 0)
            {
                // The finally block always clears _exportItemsActionActive, so the next command
                // call starts a new export instead of cancelling.
                try
                {
                    LantavoTracer.TraceInfo("Export started.");

                    // Show export file dialog
                    var saveFileDialog = new SaveFileDialog
                    {
                        Filter = ImportExportCsvFilter
                    };

                    bool? fileSelected = saveFileDialog.ShowDialog();

                    // Check if file is selected and do not a bring up a cancel dialog (e.g. cancel operation)
                    if (fileSelected.HasValue && fileSelected.Value && !string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                    {
                        // This has the same lifetime rule as the import: the source lives only
                        // while this using block is active.
                        using (new LantavoWaitCurser(
                            () =>
                            {
                                // Enable cancel dialog
                                lock (_exportItemsActionCancellationTokenSourceLock)
                                {
                                    _exportItemsActionCancellationTokenSource = new CancellationTokenSource();
                                }
                            },
                            () =>
                            {
                                // Disable cancel dialog
                                lock (_exportItemsActionCancellationTokenSourceLock)
                                {
                                    _exportItemsActionCancellationTokenSource.Dispose();
                                    _exportItemsActionCancellationTokenSource = null;
                                }
                            }))
                        {
                            try
                            {
                                // ExportableItems is read from the worker thread while
                                // TryExportToCsv walks it.
                                bool exportSuccessful = await Task.Run(
                                    () =>
                                    {
                                        (bool succeeded, bool cancel) retVal = LantavoImportExportTools.TryExportToCsv(
                                            saveFileDialog.FileName,
                                            ExportableItems,
                                            ExportItemsActionCancelOperationCallback,
                                            ConvertToLine);

                                        // cancel is set when the callback saw a cancel request, so
                                        // this throw turns it into OperationCanceledException.
                                        if (retVal.cancel)
                                        {
                                            // Cancel export action because user has clicked cancel button in wait indicator dialog.
                                            _exportItemsActionCancellationTokenSource.Token.ThrowIfCancellationRequested();
                                        }

                                        return retVal.succeeded;
                                    },
                                    _exportItemsActionCancellationTokenSource.Token).ConfigureAwait(false);

                                if (exportSuccessful)
                                {
                                    LantavoTracer.TraceInfo("Export successful. File: {0}", saveFileDialog.FileName);
                                }
                                else
                                {
                                    LantavoTracer.TraceError("Export not successful. File: {0}", saveFileDialog.FileName);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                LantavoTracer.TraceInfo("Export canceled. File: {0}", saveFileDialog.FileName);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex, "Export threw exception. File: {0}", saveFileDialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        // Export stopped by FileDialog - maybe cancel.
                        LantavoTracer.TraceInfo("Export stopped by FileDialog.");
                    }
                }
                finally
                {
                    // System not busy with export items anymore.
                    Interlocked.Exchange(ref _exportItemsActionActive, 0);
                }
            }
            else if (IsImportExportAllowed)
            {
                // Export is active - so this is a cancel request by user.
                LantavoTracer.TraceInfo("Cancel export.");
                lock (_exportItemsActionCancellationTokenSourceLock)
                {
                    // A second command call while an export runs sends a cancel request instead of
                    // starting another export.
                    _exportItemsActionCancellationTokenSource?.Cancel();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether export action is possible.
        /// </summary>
        /// <returns>Value indicating whether export action is possible.</returns>
        private bool ExportItemsActionPossible()
        {
            // Export is offered only while no import runs.
            return _importItemsActionActive == 0 && IsImportExportAllowed;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Sources still alive during a running action are disposed here; the
                    // wait-cursor callbacks dispose them on normal exit.
                    _exportItemsActionCancellationTokenSource?.Dispose();
                    _importItemsActionCancellationTokenSource?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
