/*
 * Base for settings editors whose single item is built from controller state, not chosen from a
 * list. The first ProvideOriginalItemReference call creates OriginalItem, which the derived
 * UpdateFromUserAccountingController then fills. The same method runs again on every user
 * accounting controller change and whenever an editor entry is reset. The subscription made in the
 * constructor is removed in AdditionalCleanup.
 */
#region Usings

using De.Lantavo.Client.XamlTools;
using System;
using System.ComponentModel;
using Ninject;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Controllers;

#endregion Usings

namespace De.Lantavo.TrackSystem.ViewModel
{
    /// <summary>
    /// Basis-Klasse für ViewModels zum Bearbeiten von Einstellungen. Diese beziehen sich immer auf den aktuell angemeldeten Benutzer. 
    /// </summary>
    public abstract class LantavoControllerSettingEditorViewModelBase<TItem,TEditorEntry>
        : LantavoItemEditorViewModelBase<TItem, TEditorEntry>
        where TItem : class, ILantavoManipulateContent<TItem, LantavoFullPartialMode>, INotifyPropertyChanged, new()
        where TEditorEntry : LantavoEditorEntryBase<TItem, TItem>
    {
        /// <summary>
        /// Copies the current controller state into the given item. Derived classes are called with
        /// OriginalItem, which may still be null.
        /// </summary>
        protected abstract void UpdateFromUserAccountingController(TItem item);

        /// <summary>
        /// Stays null until ProvideOriginalItemReference creates it, and is then reused for the
        /// lifetime of this view model.
        /// </summary>
        protected TItem OriginalItem { get; private set; }

        protected LantavoControllerSettingEditorViewModelBase(
            ILantavoUserAccountingController userAccountingController)
            : base(userAccountingController)
        {
            OriginalItem = null;
            UserAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;
        }

        /// <summary>
        /// Resetting refills the item from the current controller state rather than from a stored
        /// copy.
        /// </summary>
        protected virtual void ResetItem(TItem item)
        {
            UpdateFromUserAccountingController(item);
        }

        /// <summary>
        /// Hook run after OriginalItem has been refreshed. By default it does nothing.
        /// </summary>
        protected virtual void HandleUserAccountingControllerPropertyChanged(string propertyName)
        {

        }

        #region LantavoItemEditorViewModelBase

        protected override TItem ProvideOriginalItemReference()
        {
            // The item is created and filled only once, and later calls return the same instance.
            if (OriginalItem == null)
            {
                OriginalItem = new TItem();
                UpdateFromUserAccountingController(OriginalItem);
            }
            return OriginalItem;
        }

        #endregion LantavoItemEditorViewModelBase

        #region LantavoViewModelBase

        protected override void AdditionalCleanup()
        {
            UserAccountingController.PropertyChanged -= UserAccountingController_PropertyChanged;
            base.AdditionalCleanup();
        }

        #endregion LantavoViewModelBase

        #region Event handling

        private void UserAccountingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The refresh is queued through the dispatcher helper, so OriginalItem is updated
                // first and the derived hook runs afterwards with the changed property's name.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateFromUserAccountingController(OriginalItem);

                    HandleUserAccountingControllerPropertyChanged(e.PropertyName);
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion Event handling
    }
}
