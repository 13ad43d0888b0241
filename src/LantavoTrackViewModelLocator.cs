/*
 * Builds one Ninject kernel for the client, hands out the screen view models it resolves, and
 * opens windows when certain messages are broadcast. The static constructor fills the kernel from
 * a module plus extra bindings. Initialize must then run once to start the controllers, switch off
 * automatic user usage, watch authentication changes and apply an empty claim set. Each screen
 * view model sits in a static field: the first read resolves it and registers it with the feature
 * manager, and its Clear method cleans it up, unregisters it and sets the field back to null.
 * Instance members only subscribe to messages and forward to the static properties.
 */
namespace De.Lantavo.TrackSystem;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Client.Common;
using Client.Common.Controllers;
using Client.Common.Views;
using Client.XamlTools;
using Client.XamlTools.ViewHelpers;
using Client.XamlTools.ViewModels;
using Client.XamlTools.ViewModelHelpers;
using Client.XamlTools.Views;
using CardReader;
using CommunityToolkit.Mvvm.Messaging;
using Common;
using Common.Crypto;
using Common.Localization;
using Common.Model;
using Ninject;
using LantavoClientComponentsPortable.Controllers;
using TrackSystem.ViewModel;
using TrackSystem.Views;

/// <summary>
/// All state is static, so every instance hands out the same view models; each instance also
/// subscribes once to every message type, so one broadcast runs the matching handler once per live
/// instance.
/// </summary>
public class LantavoTrackViewModelLocator
{
    #region Methods

    /// <summary>
    /// Runs once, before the first use of the class. The module receives a flag, the default
    /// storage key, an action that adds four singleton bindings, and a list of service types that
    /// the module handles itself.
    /// </summary>
    static LantavoTrackViewModelLocator()
    {
        _ninjectModule =
            new LantavoClientNinjectModule<LantavoTrackClientSetting>(true, LantavoAccountingStorageKey.Default, decorateBindingRootAction: bindingRoot =>
            {
                // Singleton scope keeps one feature manager for the kernel's lifetime.
                // RegisterFeature, UnregisterFeature, Initialize and the authentication handler
                // each resolve it again and reach that same instance.
                bindingRoot.Bind<ILantavoFeatureManager>().To<LantavoFeatureManager>().InSingletonScope();
                bindingRoot.Bind<ILantavoCardReaderProvider>().To<LantavoWinScardReaderProvider>().InSingletonScope();
                bindingRoot.Bind<ILantavoSimpleMasterSecretDecryptionProvider>().To<LantavoSimpleMasterSecretServerProvider>().InSingletonScope();
                // The session salt interface is served by the user accounting controller class
                // through its own singleton binding here.
                bindingRoot.Bind<ILantavoChangingSessionSalt>().To<LantavoUserAccountingController>().InSingletonScope();
            },
                typeof(ILantavoWakeOnLANManager),
                typeof(ILantavoClientSettingController<LantavoTrackClientSetting>),
                typeof(ILantavoConnectionController),
                typeof(ILantavoSettingController),
                typeof(ILantavoPowerManagementController),
                typeof(ILantavoUserAccountingController),
                typeof(ILantavoMasterSecretEncryptionProvider));

        // Kernel is null until this assignment, so nothing earlier in the static constructor may
        // resolve from it.
        Kernel = new StandardKernel(_ninjectModule);

        // This replaces the ILantavoSettingController binding that the module supplies with
        // LantavoKacSettingController. It must run after the kernel is built from the module, or
        // the module's binding would win. It is kept as a singleton so every consumer shares one
        // setting controller.
        Kernel.Rebind<ILantavoSettingController>().To<LantavoKacSettingController>().InSingletonScope();
    }

    /// <summary>
    /// WeakReferenceMessenger holds recipients weakly, so these registrations do not keep the
    /// locator alive. Each lambda ignores the recipient argument and routes to the static overload
    /// for its message type.
    /// </summary>
    public LantavoTrackViewModelLocator()
    {
        WeakReferenceMessenger.Default.Register<LantavoSetPasswordMessageObject>(this, (r, m) => { HandleMessageObject(m); });
        WeakReferenceMessenger.Default.Register<LantavoAuthenticationMessageObject>(this, (r, m) => { HandleMessageObject(m); });
        WeakReferenceMessenger.Default.Register<LantavoConnectionSettingMessageObject>(this, (r, m) => { HandleMessageObject(m); });
        // The messenger delivers by the type argument used in Send. A sender must send with
        // IEnumerable<LantavoUser> as that type; a List<LantavoUser> sent as List<LantavoUser>
        // would not reach this handler.
        WeakReferenceMessenger.Default.Register<IEnumerable<LantavoUser>>(this, (r, m) => { HandleMessageObject(m); });
        WeakReferenceMessenger.Default.Register<LantavoJoiningAndLeavingDomainSettingMessageObject>(this, (r, m) => { HandleMessageObject(m); });
    }

    /// <summary>
    /// Must be called once after the static constructor and before screens rely on claims. The
    /// steps run in order: start the controllers, set the accounting flags, attach the handler,
    /// apply an empty claim set, then build the server status view model.
    /// </summary>
    internal static void Initialize()
    {
        // The controllers are started from the same kernel the view models resolve from, so later
        // resolutions get controllers that are already initialized.
        LantavoClientNinjectModule.InitializeControllers<LantavoTrackClientSetting>(Kernel);

        var userAccountingController = Kernel.Get<ILantavoUserAccountingController>();
        // Both automatic usage flags are turned off before the authentication handler is attached
        // and before any view model exists.
        userAccountingController.IsAutomaticGuestUsageAllowedByClient = false;
        userAccountingController.IsAutomaticCurrentWindowsUserUsageAllowedByClient = false;

        Kernel.Get<ILantavoUserAccountingController>().PropertyChanged += UserAccountingController_PropertyChanged;

        // An empty claim set is the starting state. The handler below applies the same empty set
        // again whenever Authentication goes back to null.
        Kernel.Get<ILantavoFeatureManager>().ApplyFeatures(new LantavoClaimSet());

        // The server status view model is built eagerly, not on first read, and registers with the
        // feature manager only after the empty claim set has been applied.
        CreateServerStatusViewModel();
    }

    /// <summary>
    /// The main view model is released first, then the setting screens, the user, role and group
    /// lists, the log-on screens, the server views, the user import and the connection setting
    /// windows. Each Clear call does nothing when its screen was never created, so this is safe to
    /// call at any time.
    /// </summary>
    public static void Cleanup()
    {
        ClearMainViewModel();

        ClearAccountingSettingViewModel();
        ClearDomainSettingViewModel();
        ClearCardReaderSettingViewModel();

        ClearUsersViewModel();
        ClearRolesViewModel();
        ClearGroupsViewModel();

        ClearLogOnViewModel();
        ClearUserLogOnWindowViewModel();

        ClearServerStatusViewModel();
        ClearServerConnectionViewModel();

        ClearUserImportViewModel();
        ClearClientConnectionSettingWindowViewModel();
        ClearClientConnectionSettingControlViewModel();
    }

    /// <summary>
    /// Feature parts are registered against the ILantavoFeaturePart interface, and unregistration
    /// uses the same key. Keep both calls in step.
    /// </summary>
    private static void RegisterFeature(ILantavoFeaturePart feature)
    {
        // Every registered view model is unregistered through UnregisterFeature in its Clear
        // method. CreateAccountingItemsViewModel is the one case where the caller must do this
        // through ClearAccountingItemsViewModel.
        Kernel.Get<ILantavoFeatureManager>().Register<ILantavoFeaturePart>(feature);
    }

    private static void UnregisterFeature(ILantavoFeaturePart feature)
    {
        Kernel.Get<ILantavoFeatureManager>().Unregister<ILantavoFeaturePart>(feature);
    }

    /// <summary>
    /// Opens or activates the set-password window owned by the main window. Any exception is traced
    /// and swallowed, so the sender of the message never sees it.
    /// </summary>
    private static void HandleMessageObject(LantavoSetPasswordMessageObject messageObject)
    {
        try
        {
            // With a null message, null is passed instead of the message's PrepareWindow member.
            LantavoWindowSingleton<LantavoSetPasswordWindow>.CreateOrActivateOwnedByMainWindow(true, messageObject?.PrepareWindow);
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Only a message whose AccountingItem is null opens the log-on window. Any other message is
    /// ignored. A null message throws inside the try and is only traced.
    /// </summary>
    private static void HandleMessageObject(LantavoAuthenticationMessageObject messageObject)
    {
        try
        {
            if (messageObject.AccountingItem == null)
            {
                LantavoWindowSingleton<LantavoUserLogOnWindow>.CreateOrActivateOwnedByMainWindow(false);
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Add must carry no setting and Edit must carry one. A mismatch only logs a warning and opens
    /// no window. Modes other than these two fall through the switch and do nothing.
    /// </summary>
    private static void HandleMessageObject(LantavoConnectionSettingMessageObject messageObject)
    {
        try
        {
            switch (messageObject.Mode)
            {
                case LantavoConnectionSettingMessageMode.Add:
                {
                    if (messageObject.Setting is null)
                    {
                        // Reading the static property creates the control view model if it is
                        // missing. Because it is shared between openings, its original setting is
                        // set to null for Add before the window shows it.
                        ClientConnectionSettingControlViewModelStatic.SetOriginalConnectionSetting(null);

                        LantavoWindowSingleton<LantavoClientConnectionSettingWindow>.CreateOrActivateOwnedByMainWindow(true);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("For adding, the ClientConnectionSetting should be null.");
                    }

                    break;
                }

                case LantavoConnectionSettingMessageMode.Edit:
                {
                    if (messageObject.Setting is not null)
                    {
                        // The setting is handed to the control view model before the window opens,
                        // so the window binds to it from the start.
                        ClientConnectionSettingControlViewModelStatic.SetOriginalConnectionSetting(messageObject.Setting);

                        LantavoWindowSingleton<LantavoClientConnectionSettingWindow>.CreateOrActivateOwnedByMainWindow(true);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("For editing, the ClientConnectionSetting must not be null.");
                    }

                    break;
                }
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// An empty sequence does nothing. A null sequence throws from Any, and that exception is
    /// traced. Any and ClearAndAdd each enumerate the sequence, so a lazy sequence is evaluated
    /// twice.
    /// </summary>
    private static void HandleMessageObject(IEnumerable<LantavoUser> messageObject)
    {
        try
        {
            if (messageObject.Any())
            {
                // Reading UserImportViewModelStatic creates the import view model on first use.
                // Its list is replaced with the received users before the window opens.
                UserImportViewModelStatic.Users.ClearAndAdd(messageObject);

                LantavoWindowSingleton<LantavoUserImportWindow>.CreateOrActivateOwnedByMainWindow(true);
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// The message's contents are not read; receiving it only opens or activates the domain
    /// join-and-leave window.
    /// </summary>
    private static void HandleMessageObject(LantavoJoiningAndLeavingDomainSettingMessageObject messageObject)
    {
        try
        {
            LantavoWindowSingleton<LantavoJoiningAndLeavingDomainSettingWindow>.CreateOrActivateOwnedByMainWindow(true);
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Reacts only to the "Authentication" property. Log-off, where Authentication is null, applies
    /// an empty claim set. Log-on applies the user's claims and then, if the user has a language
    /// set, switches the UI culture.
    /// </summary>
    private static void UserAccountingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            // This is a plain string match, so renaming the property on the controller would stop
            // this branch from ever running.
            if (e.PropertyName == "Authentication")
            {
                var userAccountingController = Kernel.Get<ILantavoUserAccountingController>();
                var featureManager = Kernel.Get<ILantavoFeatureManager>();

                if (userAccountingController.Authentication == null)
                {
                    featureManager.ApplyFeatures(new LantavoClaimSet());
                }
                else
                {
                    featureManager.ApplyFeatures(new LantavoClaimSet(userAccountingController.Authentication.Claims.ToArray()));

                    // A null or empty language leaves the current culture unchanged. For example,
                    // a Language of "de-DE" queues SetCurrentCulture("de-DE", false).
                    string cultureName = userAccountingController.Authentication?.User?.Language;

                    if (!string.IsNullOrEmpty(cultureName))
                    {
                        // The culture change is queued on the dispatcher at normal priority and is
                        // not awaited. An exception inside it is not caught by the catch below.
                        LantavoDispatcherHelper.RunNormalPriorityAsync<bool?>(() => LantavoLocalization.SetCurrentCulture(cultureName, false));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    #endregion

    /// <summary>
    /// Assigned only in the static constructor; every resolution in the class goes through this
    /// kernel.
    /// </summary>
    internal static IKernel Kernel { get; private set; }

    /// <summary>
    /// Kept only so the kernel can be built from it in the static constructor.
    /// </summary>
    private static readonly LantavoClientNinjectModule<LantavoTrackClientSetting> _ninjectModule;

    #region LantavoAppMainViewModel

    /// <summary>
    /// Null before the first read and again after ClearMainViewModel.
    /// </summary>
    private static LantavoAppMainViewModel _mainViewModel;

    /// <summary>
    /// A read after ClearMainViewModel builds and registers a new instance.
    /// </summary>
    public static LantavoAppMainViewModel MainViewModelStatic
    {
        get
        {
            if (_mainViewModel is null)
            {
                CreateMainViewModel();
            }

            return _mainViewModel;
        }
    }

    /// <summary>
    /// Instance property for XAML binding; it forwards to the static property, so all instances
    /// share one view model.
    /// </summary>
    public LantavoAppMainViewModel MainViewModel => MainViewModelStatic;

    /// <summary>
    /// Resolving a concrete class that has no explicit binding makes Ninject create a new instance,
    /// so each Create after a Clear yields a fresh object.
    /// </summary>
    public static void CreateMainViewModel()
    {
        if (_mainViewModel is null)
        {
            _mainViewModel = Kernel.Get<LantavoAppMainViewModel>();

            RegisterFeature(_mainViewModel);
        }
    }

    public static void ClearMainViewModel()
    {
        if (_mainViewModel is not null)
        {
            // Cleanup runs before the view model is unregistered. Setting the field to null
            // afterwards lets the next read rebuild it.
            _mainViewModel.Cleanup();

            UnregisterFeature(_mainViewModel);
            _mainViewModel = null;
        }
    }

    #endregion

    #region LantavoLogOnViewModel

    private static LantavoLogOnViewModel _logOnViewModel;

    public static LantavoLogOnViewModel LogOnViewModelStatic
    {
        get
        {
            if (_logOnViewModel is null)
            {
                CreateLogOnViewModel();
            }

            return _logOnViewModel;
        }
    }

    public LantavoLogOnViewModel LogOnViewModel => LogOnViewModelStatic;

    /// <summary>
    /// Unlike the main view model, the create and clear methods here are private, so only the
    /// property and Cleanup reach them.
    /// </summary>
    private static void CreateLogOnViewModel()
    {
        if (_logOnViewModel is null)
        {
            _logOnViewModel = Kernel.Get<LantavoLogOnViewModel>();

            // Both properties are set before RegisterFeature, so the view model is configured
            // before the feature manager first sees it.
            _logOnViewModel.WindowsIdentityMode = false;
            _logOnViewModel.DoSendCheckDirtyIssuesMessage = true;

            RegisterFeature(_logOnViewModel);
        }
    }

    private static void ClearLogOnViewModel()
    {
        if (_logOnViewModel is not null)
        {
            _logOnViewModel.Cleanup();

            UnregisterFeature(_logOnViewModel);
            _logOnViewModel = null;
        }
    }

    #endregion

    #region LantavoServerStatusViewModel

    private static LantavoServerStatusViewModel _serverStatusViewModel;

    public static LantavoServerStatusViewModel ServerStatusViewModelStatic
    {
        get
        {
            if (_serverStatusViewModel is null)
            {
                CreateServerStatusViewModel();
            }

            return _serverStatusViewModel;
        }
    }

    public LantavoServerStatusViewModel ServerStatusViewModel => ServerStatusViewModelStatic;

    /// <summary>
    /// Initialize creates this view model. After a clear, the next read of
    /// ServerStatusViewModelStatic or a call to CreateServerStatusViewModel rebuilds it.
    /// </summary>
    public static void ClearServerStatusViewModel()
    {
        if (_serverStatusViewModel is not null)
        {
            _serverStatusViewModel.Cleanup();

            UnregisterFeature(_serverStatusViewModel);
            _serverStatusViewModel = null;
        }
    }

    public static void CreateServerStatusViewModel()
    {
        if (_serverStatusViewModel is null)
        {
            _serverStatusViewModel = Kernel.Get<LantavoServerStatusViewModel>();

            RegisterFeature(_serverStatusViewModel);
        }
    }

    #endregion

    #region LantavoUsersViewModel

    private static LantavoUsersViewModel _usersViewModel;

    public static LantavoUsersViewModel UsersViewModelStatic
    {
        get
        {
            if (_usersViewModel is null)
            {
                CreateUsersViewModel();
            }

            return _usersViewModel;
        }
    }

    public LantavoUsersViewModel UsersViewModel => UsersViewModelStatic;

    /// <summary>
    /// Initialize runs between resolution and registration. If it throws, the field is already set,
    /// so later reads return this instance without retrying and it is not registered.
    /// </summary>
    private static void CreateUsersViewModel()
    {
        if (_usersViewModel is null)
        {
            _usersViewModel = Kernel.Get<LantavoUsersViewModel>();
            _usersViewModel.Initialize();

            RegisterFeature(_usersViewModel);
        }
    }

    /// <summary>
    /// Same order as every Clear method: Cleanup, then unregister, then null the field.
    /// </summary>
    private static void ClearUsersViewModel()
    {
        if (_usersViewModel is not null)
        {
            _usersViewModel.Cleanup();

            UnregisterFeature(_usersViewModel);
            _usersViewModel = null;
        }
    }

    #endregion

    #region LantavoRolesViewModel

    private static LantavoRolesViewModel _rolesViewModel;

    public static LantavoRolesViewModel RolesViewModelStatic
    {
        get
        {
            if (_rolesViewModel is null)
            {
                CreateRolesViewModel();
            }

            return _rolesViewModel;
        }
    }

    public LantavoRolesViewModel RolesViewModel => RolesViewModelStatic;

    /// <summary>
    /// Follows the same resolve, Initialize, register order as the users view model.
    /// </summary>
    private static void CreateRolesViewModel()
    {
        if (_rolesViewModel is null)
        {
            _rolesViewModel = Kernel.Get<LantavoRolesViewModel>();
            _rolesViewModel.Initialize();

            RegisterFeature(_rolesViewModel);
        }
    }

    private static void ClearRolesViewModel()
    {
        if (_rolesViewModel is not null)
        {
            _rolesViewModel.Cleanup();

            UnregisterFeature(_rolesViewModel);
            _rolesViewModel = null;
        }
    }

    #endregion

    #region LantavoGroupsViewModel

    private static LantavoGroupsViewModel _groupsViewModel;

    public static LantavoGroupsViewModel GroupsViewModelStatic
    {
        get
        {
            if (_groupsViewModel is null)
            {
                CreateGroupsViewModel();
            }

            return _groupsViewModel;
        }
    }

    public LantavoGroupsViewModel GroupsViewModel => GroupsViewModelStatic;

    /// <summary>
    /// Follows the same resolve, Initialize, register order as the users view model.
    /// </summary>
    private static void CreateGroupsViewModel()
    {
        if (_groupsViewModel is null)
        {
            _groupsViewModel = Kernel.Get<LantavoGroupsViewModel>();
            _groupsViewModel.Initialize();

            RegisterFeature(_groupsViewModel);
        }
    }

    private static void ClearGroupsViewModel()
    {
        if (_groupsViewModel is not null)
        {
            _groupsViewModel.Cleanup();

            UnregisterFeature(_groupsViewModel);
            _groupsViewModel = null;
        }
    }

    #endregion

    #region Container

    /// <summary>
    /// Not cached: each call builds a new instance for the given container, and the caller owns it.
    /// The local is set to null once it moves to result, so the finally block disposes it only when
    /// Initialize or RegisterFeature throws. That exception still propagates, and nothing is
    /// returned.
    /// </summary>
    public static LantavoAccountingItemsViewModel CreateAccountingItemsViewModel(LantavoAccountingFieldContainer container)
    {
        LantavoAccountingItemsViewModel result = null;
        LantavoAccountingItemsViewModel lantavoAccountingItemsViewModel = null;

        try
        {
            lantavoAccountingItemsViewModel = new LantavoAccountingItemsViewModel(Kernel.Get<ILantavoUserAccountingController>(), container);
            lantavoAccountingItemsViewModel.Initialize();

            RegisterFeature(lantavoAccountingItemsViewModel);

            result = lantavoAccountingItemsViewModel;
            lantavoAccountingItemsViewModel = null;
        }
        finally
        {
            lantavoAccountingItemsViewModel?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Counterpart to CreateAccountingItemsViewModel. It cleans up and unregisters but does not
    /// dispose, and there is no field to clear. A null argument does nothing.
    /// </summary>
    public static void ClearAccountingItemsViewModel(LantavoAccountingItemsViewModel accountingItemsViewModel)
    {
        if (accountingItemsViewModel is not null)
        {
            accountingItemsViewModel.Cleanup();

            UnregisterFeature(accountingItemsViewModel);
        }
    }

    #endregion

    #region LantavoAccountingSettingViewModel

    private static LantavoAccountingSettingViewModel _accountingSettingViewModel;

    public static LantavoAccountingSettingViewModel AccountingSettingViewModelStatic
    {
        get
        {
            if (_accountingSettingViewModel is null)
            {
                CreateAccountingSettingViewModel();
            }

            return _accountingSettingViewModel;
        }
    }

    public LantavoAccountingSettingViewModel AccountingSettingViewModel => AccountingSettingViewModelStatic;

    /// <summary>
    /// Initialized before registration, like the other setting screens.
    /// </summary>
    private static void CreateAccountingSettingViewModel()
    {
        if (_accountingSettingViewModel is null)
        {
            _accountingSettingViewModel = Kernel.Get<LantavoAccountingSettingViewModel>();
            _accountingSettingViewModel.Initialize();

            RegisterFeature(_accountingSettingViewModel);
        }
    }

    private static void ClearAccountingSettingViewModel()
    {
        if (_accountingSettingViewModel is not null)
        {
            _accountingSettingViewModel.Cleanup();

            UnregisterFeature(_accountingSettingViewModel);
            _accountingSettingViewModel = null;
        }
    }

    #endregion

    #region LantavoDomainSettingViewModel

    private static LantavoDomainSettingViewModel _domainSettingViewModel;

    public static LantavoDomainSettingViewModel DomainSettingViewModelStatic
    {
        get
        {
            if (_domainSettingViewModel is null)
            {
                CreateDomainSettingViewModel();
            }

            return _domainSettingViewModel;
        }
    }

    public LantavoDomainSettingViewModel DomainSettingViewModel => DomainSettingViewModelStatic;

    /// <summary>
    /// Initialized before registration, like the other setting screens.
    /// </summary>
    private static void CreateDomainSettingViewModel()
    {
        if (_domainSettingViewModel is null)
        {
            _domainSettingViewModel = Kernel.Get<LantavoDomainSettingViewModel>();
            _domainSettingViewModel.Initialize();

            RegisterFeature(_domainSettingViewModel);
        }
    }

    private static void ClearDomainSettingViewModel()
    {
        if (_domainSettingViewModel is not null)
        {
            _domainSettingViewModel.Cleanup();

            UnregisterFeature(_domainSettingViewModel);
            _domainSettingViewModel = null;
        }
    }

    #endregion

    #region LantavoCardReaderSettingViewModel

    private static LantavoCardReaderSettingViewModel _cardReaderSettingViewModel;

    public static LantavoCardReaderSettingViewModel CardReaderSettingViewModelStatic
    {
        get
        {
            if (_cardReaderSettingViewModel is null)
            {
                CreateCardReaderSettingViewModel();
            }

            return _cardReaderSettingViewModel;
        }
    }

    public LantavoCardReaderSettingViewModel CardReaderSettingViewModel => CardReaderSettingViewModelStatic;

    /// <summary>
    /// Initialized before registration, like the other setting screens.
    /// </summary>
    private static void CreateCardReaderSettingViewModel()
    {
        if (_cardReaderSettingViewModel is null)
        {
            _cardReaderSettingViewModel = Kernel.Get<LantavoCardReaderSettingViewModel>();
            _cardReaderSettingViewModel.Initialize();

            RegisterFeature(_cardReaderSettingViewModel);
        }
    }

    private static void ClearCardReaderSettingViewModel()
    {
        if (_cardReaderSettingViewModel is not null)
        {
            _cardReaderSettingViewModel.Cleanup();

            UnregisterFeature(_cardReaderSettingViewModel);
            _cardReaderSettingViewModel = null;
        }
    }

    #endregion

    #region LantavoUserImportViewModel

    private static LantavoUserImportViewModel _userImportViewModel;

    public static LantavoUserImportViewModel UserImportViewModelStatic
    {
        get
        {
            if (_userImportViewModel is null)
            {
                CreateUserImportViewModel();
            }

            return _userImportViewModel;
        }
    }

    public LantavoUserImportViewModel UserImportViewModel => UserImportViewModelStatic;

    /// <summary>
    /// No Initialize call is made here. The users-list message handler fills its Users collection
    /// before opening the import window.
    /// </summary>
    private static void CreateUserImportViewModel()
    {
        if (_userImportViewModel is null)
        {
            _userImportViewModel = Kernel.Get<LantavoUserImportViewModel>();

            RegisterFeature(_userImportViewModel);
        }
    }

    private static void ClearUserImportViewModel()
    {
        if (_userImportViewModel is not null)
        {
            _userImportViewModel.Cleanup();

            UnregisterFeature(_userImportViewModel);
            _userImportViewModel = null;
        }
    }

    #endregion

    #region LantavoUserLogOnWindowViewModel

    private static LantavoUserLogOnWindowViewModel _userLogOnWindowViewModel;

    public static LantavoUserLogOnWindowViewModel UserLogOnWindowViewModelStatic
    {
        get
        {
            if (_userLogOnWindowViewModel is null)
            {
                CreateUserLogOnWindowViewModel();
            }

            return _userLogOnWindowViewModel;
        }
    }

    public LantavoUserLogOnWindowViewModel UserLogOnWindowViewModel => UserLogOnWindowViewModelStatic;

    public static void ClearUserLogOnWindowViewModel()
    {
        if (_userLogOnWindowViewModel is not null)
        {
            _userLogOnWindowViewModel.Cleanup();

            UnregisterFeature(_userLogOnWindowViewModel);
            _userLogOnWindowViewModel = null;
        }
    }

    /// <summary>
    /// Resolved and registered without further setup. Unlike the log-on view model, its create and
    /// clear methods are public.
    /// </summary>
    public static void CreateUserLogOnWindowViewModel()
    {
        if (_userLogOnWindowViewModel is null)
        {
            _userLogOnWindowViewModel = Kernel.Get<LantavoUserLogOnWindowViewModel>();

            RegisterFeature(_userLogOnWindowViewModel);
        }
    }

    #endregion

    #region ServerConnectionViewModel

    private static LantavoServerConnectionViewModel _serverConnectionViewModel;

    public static LantavoServerConnectionViewModel ServerConnectionViewModelStatic
    {
        get
        {
            if (_serverConnectionViewModel is null)
            {
                CreateServerConnectionViewModel();
            }

            return _serverConnectionViewModel;
        }
    }

    public LantavoServerConnectionViewModel ServerConnectionViewModel => ServerConnectionViewModelStatic;

    public static void ClearServerConnectionViewModel()
    {
        if (_serverConnectionViewModel is not null)
        {
            _serverConnectionViewModel.Cleanup();

            UnregisterFeature(_serverConnectionViewModel);
            _serverConnectionViewModel = null;
        }
    }

    /// <summary>
    /// Resolved and registered without further setup; Cleanup clears it together with the server
    /// status view model.
    /// </summary>
    public static void CreateServerConnectionViewModel()
    {
        if (_serverConnectionViewModel is null)
        {
            _serverConnectionViewModel = Kernel.Get<LantavoServerConnectionViewModel>();

            RegisterFeature(_serverConnectionViewModel);
        }
    }

    #endregion

    #region LantavoClientConnectionSettingWindowViewModel

    private static LantavoClientConnectionSettingWindowViewModel _clientConnectionSettingWindowViewModel;

    public static LantavoClientConnectionSettingWindowViewModel ClientConnectionSettingWindowViewModelStatic
    {
        get
        {
            if (_clientConnectionSettingWindowViewModel is null)
            {
                CreateClientConnectionSettingWindowViewModel();
            }

            return _clientConnectionSettingWindowViewModel;
        }
    }

    public LantavoClientConnectionSettingWindowViewModel ClientConnectionSettingWindowViewModel
        => ClientConnectionSettingWindowViewModelStatic;

    public static void ClearClientConnectionSettingWindowViewModel()
    {
        if (_clientConnectionSettingWindowViewModel is not null)
        {
            _clientConnectionSettingWindowViewModel.Cleanup();

            UnregisterFeature(_clientConnectionSettingWindowViewModel);
            _clientConnectionSettingWindowViewModel = null;
        }
    }

    /// <summary>
    /// Held separately from the control view model below. Cleanup clears the window view model
    /// first, then the control.
    /// </summary>
    public static void CreateClientConnectionSettingWindowViewModel()
    {
        if (_clientConnectionSettingWindowViewModel is null)
        {
            _clientConnectionSettingWindowViewModel = Kernel.Get<LantavoClientConnectionSettingWindowViewModel>();

            RegisterFeature(_clientConnectionSettingWindowViewModel);
        }
    }

    #endregion

    #region LantavoClientConnectionSettingControlViewModel

    private static LantavoClientConnectionSettingControlViewModel _clientConnectionSettingControlViewModel;

    public static LantavoClientConnectionSettingControlViewModel ClientConnectionSettingControlViewModelStatic
    {
        get
        {
            if (_clientConnectionSettingControlViewModel is null)
            {
                CreateClientConnectionSettingControlViewModel();
            }

            return _clientConnectionSettingControlViewModel;
        }
    }

    public LantavoClientConnectionSettingControlViewModel ClientConnectionSettingControlViewModel
        => ClientConnectionSettingControlViewModelStatic;

    public static void ClearClientConnectionSettingControlViewModel()
    {
        if (_clientConnectionSettingControlViewModel is not null)
        {
            _clientConnectionSettingControlViewModel.Cleanup();

            UnregisterFeature(_clientConnectionSettingControlViewModel);
            _clientConnectionSettingControlViewModel = null;
        }
    }

    /// <summary>
    /// The connection setting message handler reads this instance to pass in the setting to add or
    /// edit, so it is created on the first such message if it is not already present.
    /// </summary>
    public static void CreateClientConnectionSettingControlViewModel()
    {
        if (_clientConnectionSettingControlViewModel is null)
        {
            _clientConnectionSettingControlViewModel = Kernel.Get<LantavoClientConnectionSettingControlViewModel>();

            RegisterFeature(_clientConnectionSettingControlViewModel);
        }
    }

    #endregion
}
