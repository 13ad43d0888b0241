/*
 * Parses the command line once in the static constructor and stores the result in static fields,
 * then uses it in HandleStartupAsync to run an optional unattended import. The static constructor
 * interprets switches before anything else, because the splash screen choice and the locator setup
 * depend on whether parsing failed or `-A` was given. When parsing succeeded, HandleStartupAsync
 * selects a connection, waits for log on and retries authentication. It then parses every CSV file
 * given by `-f` switches before saving roles, users and accounting items in append or overwrite
 * mode. Each step first checks IsNormalOrNoExitCode, so the first failure skips all later work,
 * and the method's result is null when no exit code was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.TrackSystem.ViewModel;
using Ninject;

namespace De.Lantavo.TrackSystem
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
        : LantavoMutexApplication<LantavoAppMainWindow>
    {
        #region Private Instance Fields

        /// <summary>
        /// Completed with true by ConnectionController_LogOnSuccessful, or at once when the
        /// controller is already logged on. Because TrySetResult only succeeds once, whichever
        /// completion comes first decides the awaited value, and a false result is treated as the
        /// log on timing out.
        /// </summary>
        private readonly TaskCompletionSource<bool> _logOnCompletion = new();

        #endregion

        #region Constructors

        #pragma warning disable CA1810 // Initialize reference type static fields inline
        /// <summary>
        /// Runs once before App is first used. Argument interpretation must come first, since the
        /// splash screen and the locator initialization below read its error code and silent flag.
        /// </summary>
        static App()
        #pragma warning restore CA1810 // Initialize reference type static fields inline
        {
            // Fills the static switch fields and, on any problem, _interpretationErrorCode and
            // _interpretationErrorMessage.
            InterpretCommandLineArguments();

            // The splash image is used only for an interactive run with valid arguments; a silent
            // run or a parse error passes null.
            var splashScreenImageFile = _interpretationErrorCode is null && !_silent
                ? "LantavoAccountingSplashScreen.png"
                : null;
            
            // None of the tracing, localization, dispatcher or locator setup below runs when
            // TryCreateMutex returns false.
            if (TryCreateMutex(Assembly.GetExecutingAssembly(), splashScreenImageFile))
            {
                LantavoTracer.Init(new LantavoTracerCore());

                LantavoTracer.TraceInfo("Mutex '{0}' created.", MutexName);

                if (CommandLineArguments.Any())
                {
                    var loggedArguments = CommandLineArguments.ToList();
                    // The argument that directly follows `-p` is replaced by "***", so `-A -i host
                    // -u user -p secret` is traced as `-A -i host -u user -p ***`.
                    LantavoTracer.TraceInfo("command line arguments: {0}", string.Join(" ", loggedArguments.Select((x, i) => i > 0 && loggedArguments[i - 1] == PasswordSwitch ? "***" : x)));
                }

                LantavoLocalizationTools.DefineTracing();

                LantavoDispatcherHelper.Initialize(new LantavoDispatcherWrapper());

                if (_interpretationErrorCode is null)
                {
                    // The view model locator is set up only when the arguments parsed without
                    // error.
                    LantavoTrackViewModelLocator.Initialize();
                }
            }
        }
       
        #endregion

        #region Private Class Fields

        /// <summary>
        /// Every switch starts with this prefix, and GetSwitchData also uses it to tell a following
        /// switch from switch data.
        /// </summary>
        private const string SwitchIndicator = "-";

        // Format: -A
        private const string SilentSwitch = $"{SwitchIndicator}A";

        // Format: -i" "host
        private const string HostnameSwitch = $"{SwitchIndicator}i";

        // Format: -u" "username
        private const string UsernameSwitch = $"{SwitchIndicator}u";

        // Format: -p" "password
        private const string PasswordSwitch = $"{SwitchIndicator}p";

        // Format: -a[" "[yes | no]]
        private const string AppendSwitch = $"{SwitchIndicator}a";

        // Format: -o[" "[yes | no]]
        private const string OverwriteSwitch = $"{SwitchIndicator}o";

        // Format: -f"{id}" "fileName"
        private const string FileSwitch = $"{SwitchIndicator}f";

        // Format: -f"r" "fileName"
        private const string FileRolesSubSwitch = "r";

        /// <summary>
        /// 180000 ms, traced as 180 seconds when log on does not complete in time.
        /// </summary>
        private const int LogOnTimeoutMilliseconds = 180000;

        /// <summary>
        /// Each failed attempt is followed by a 1 second delay, so up to 20 attempts are made
        /// before the run ends with ExitCode.Error.
        /// </summary>
        private const int AuthenticationAttemptsMaximum = 20;

        /// <summary>
        /// Key in _files for the users file, reached by `-f0`, since the parser stores numeric ids
        /// as given.
        /// </summary>
        private const int UsersTagId = 0;

        /// <summary>
        /// Key in _files for the roles file given by `-fr`; being negative, it can never be
        /// produced by a numeric `-f` switch, which must be non-negative.
        /// </summary>
        private const int RolesTagId = -1;

        /// <summary>
        /// Used only when neither `-a` nor `-o` set _append.
        /// </summary>
        private const bool AppendDefault = true;

        /// <summary>
        /// Identifier used for authentication when no `-u` switch was given.
        /// </summary>
        private const string UserDefault = "Administrator";

        /// <summary>
        /// Null while parsing succeeds; once set, the parse loop stops and HandleStartupAsync
        /// returns this code without logging on or importing.
        /// </summary>
        private static ExitCode? _interpretationErrorCode;

        private static string? _interpretationErrorMessage;

        private static bool _silent;

        private static string? _hostname;

        private static string? _username;

        private static string? _password;

        /// <summary>
        /// Null when neither `-a` nor `-o` was given; the last of these switches wins, because each
        /// assignment replaces the previous value.
        /// </summary>
        private static bool? _append;

        /// <summary>
        /// Maps a tag id to a file name; repeating a `-f` switch with the same id replaces the
        /// earlier file name.
        /// </summary>
        private static readonly Dictionary<int, string> _files = new();

        #endregion
        
        #region Protected Methods

        /// <summary>
        /// The exit code starts as the parse error, as Normal for a silent run, or as null for an
        /// interactive one, and any later failure changes it to Error. The controllers'
        /// finalization tasks are awaited before their data is read. Because of
        /// ConfigureAwait(false), the code after the first await may continue on a thread-pool
        /// thread.
        /// </summary>
        protected override async Task<int?> HandleStartupAsync()
        {
            LantavoTracer.TraceInfo("Command line arguments handling...");

            ExitCode? exitCode = null;

            if (_interpretationErrorCode is not null)
            {
                exitCode = _interpretationErrorCode;

                LantavoTracer.TraceError(_interpretationErrorMessage ?? "Error during interpretation of command line arguments.");
            }
            else if (_silent)
            {
                exitCode = ExitCode.Normal;
            }

            // Keeps the stored culture name in step with later culture changes made while the
            // application runs.
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;

            var clientSettingController = LantavoTrackViewModelLocator.Kernel.Get<ILantavoClientSettingController<LantavoTrackClientSetting>>();
            var connectionController = LantavoTrackViewModelLocator.Kernel.Get<ILantavoConnectionController>();
            var userAccountingController = LantavoTrackViewModelLocator.Kernel.Get<ILantavoUserAccountingController>();

            // Restores the culture saved in the client setting before the controllers are awaited.
            if (clientSettingController?.ClientSetting?.CultureName is not null)
            {
                LantavoLocalization.SetCurrentCulture(clientSettingController.ClientSetting.CultureName, false);
            }

            LantavoTracer.TraceInfo("Awaiting constructor finalization tasks...");
            // Each controller's construction work is awaited before its settings, connection or
            // accounts are used below.
            await clientSettingController.ConstructorFinalizationTask.ConfigureAwait(false);
            await connectionController.ConstructorFinalizationTask.ConfigureAwait(false);
            await userAccountingController.ConstructorFinalizationTask.ConfigureAwait(false);
            LantavoTracer.TraceInfo("Constructor finalization tasks completed.");

            // Connection selection runs only when `-i` was given and no error has occurred so far.
            if (_hostname is not null && IsNormalOrNoExitCode(exitCode))
            {
                LantavoTracer.TraceInfo("Connection setting... Host: '{0}'", _hostname);

                var formerActivated = clientSettingController.ClientSetting.ActiveConnectionSetting;

                // A connection whose DisplayName equals the host text wins over one whose
                // ServerHost equals it; for `-i alpha`, a connection named alpha is chosen even if
                // another has alpha as its server host.
                var activated = clientSettingController.ClientSetting.ConnectionSettings.FirstOrDefault(x => x.DisplayName == _hostname)
                             ?? clientSettingController.ClientSetting.ConnectionSettings.FirstOrDefault(x => x.ServerHost == _hostname);

                if (activated is null)
                {
                    exitCode = ExitCode.Error;

                    LantavoTracer.TraceError("No connection found. Host: '{0}'", _hostname);
                }
                else
                {
                    // Activation goes by display name, so the result is read back and compared
                    // with the connection that was found.
                    clientSettingController.ClientSetting.SetActiveConnectionSetting(activated.DisplayName);

                    if (activated != clientSettingController.ClientSetting.ActiveConnectionSetting)
                    {
                        exitCode = ExitCode.Error;

                        LantavoTracer.TraceThisCannotHappen("Setting connection '{1}' failed. Host: '{0}'", _hostname, activated.DisplayName);
                    }
                    else if (activated != formerActivated)
                    {
                        LantavoTracer.TraceInfo("Connection set to '{1}' (from '{2}'). Host: '{0}'", _hostname, activated.DisplayName, formerActivated?.DisplayName);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Connection set to '{1}'. Host: '{0}'", _hostname, activated.DisplayName);
                    }
                }
            }

            // Remains false when no password was given, which also skips every import below.
            var authenticated = false;

            if (_password is not null)
            {
                if (IsNormalOrNoExitCode(exitCode))
                {
                    LantavoTracer.TraceInfo("Logging on...");

                    // Subscribing before checking IsLoggedOn means a log on that completes between
                    // the two steps still completes _logOnCompletion.
                    connectionController.LogOnSuccessful += ConnectionController_LogOnSuccessful;

                    if (connectionController.IsLoggedOn)
                    {
                        _logOnCompletion.TrySetResult(true);
                    }

                    // Waits for log on for at most LogOnTimeoutMilliseconds.
                    if (!await _logOnCompletion.TrySetResultAfterTimeout(false, LogOnTimeoutMilliseconds).ConfigureAwait(false))
                    {
                        exitCode = ExitCode.Error;
                        
                        LantavoTracer.TraceError("Not logged on within {0} seconds.", LogOnTimeoutMilliseconds / 1_000.0);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Logged on.");
                    }

                    // The handler is removed whether log on succeeded or timed out.
                    connectionController.LogOnSuccessful -= ConnectionController_LogOnSuccessful;
                }

                if (IsNormalOrNoExitCode(exitCode))
                {
                    LantavoTracer.TraceInfo("Authenticating...");

                    var credential = new LantavoCredential
                    {
                        Identifier = _username ?? UserDefault,
                        Password = _password ?? string.Empty
                    };

                    // The format string references only positions {1} and {2}, so the password
                    // passed at position 0 is not referenced by it.
                    var credentialString = LantavoTracer.Format("User: '{1}'{2}.", credential.Password, credential.Identifier, _username is null ? " (default)" : "");

                    // While attempts run, an authentication request from the controller is only
                    // traced as a warning.
                    userAccountingController.UserAuthenticationRequired += UserAccountingController_UserAuthenticationRequired;

                    var authenticationAttemptsCounter = 0;

                    // The counter is increased before each attempt: after the first failure the
                    // trace reads "Authentication #1 failed", and after 20 failures the loop ends
                    // with the counter at 20.
                    while (!authenticated && authenticationAttemptsCounter < AuthenticationAttemptsMaximum)
                    {
                        if (authenticationAttemptsCounter > 0)
                        {
                            LantavoTracer.TraceInfo("Authentication #{0} failed. Reattempting...", authenticationAttemptsCounter);
                        }

                        authenticationAttemptsCounter++;

                        authenticated = await userAccountingController.TryAuthenticateUserAsync(credential).ConfigureAwait(false);

                        if (!authenticated)
                        {
                            // The 1 second pause follows only a failed attempt, so a success exits
                            // the loop at once.
                            await Task.Delay(1_000).ConfigureAwait(false);
                        }
                    }

                    if (!authenticated)
                    {
                        exitCode = ExitCode.Error;

                        LantavoTracer.TraceWarning("Maximum number of authentication attempts reached: {0}.", AuthenticationAttemptsMaximum);

                        LantavoTracer.TraceError("Authentication #{0} failed. {1}", authenticationAttemptsCounter, credentialString);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Authentication #{0} succeeded. {1}", authenticationAttemptsCounter, credentialString);
                    }

                    userAccountingController.UserAuthenticationRequired -= UserAccountingController_UserAuthenticationRequired;
                }
            }

            if (authenticated && _files.Count > 0) // Use 'authenticated' instead of the more strict 'IsNormalOrNoExitCode(exitCode)'
            {
                LantavoTracer.TraceInfo("Awaiting connection finalization tasks...");
                // The connection finalization tasks are awaited before AvailableFeatures,
                // AvailableRoles, AccountingFields and VisibleUsers are read below.
                await clientSettingController.ConnectionFinalizationTask.ConfigureAwait(false);
                await connectionController.ConnectionFinalizationTask.ConfigureAwait(false);
                await userAccountingController.ConnectionFinalizationTask.ConfigureAwait(false);
                LantavoTracer.TraceInfo("Connection finalization tasks completed.");

                // All files are parsed into these maps before anything is saved, so one failed
                // parse sets Error and skips every later parse and every save.
                var rolesToImport = new Dictionary<int, IReadOnlyList<LantavoRole>>();
                var userItems = new Dictionary<int, IReadOnlyList<LantavoUser>>();
                var accountingItems = new Dictionary<int, IReadOnlyList<LantavoAccountingItem>>();

                if (IsNormalOrNoExitCode(exitCode) && _files.TryGetValue(RolesTagId, out var filenameRoles))
                {
                    LantavoTracer.TraceInfo("{0} importing... File: {1}", "Roles", filenameRoles);

                    // Feature names in the roles file are resolved by DisplayName against
                    // AvailableFeatures; a name with no match is passed to the converter as null.
                    var (succeeded, items, _, _) = LantavoImportExportTools.TryImportFromCsv<LantavoRole>(
                        filenameRoles,
                        null,
                        (line, firstSeparator, secondSeparator) => LantavoImportExportTools.ConvertRoleFromLine(
                            line, firstSeparator, secondSeparator, name => userAccountingController.AvailableFeatures.FirstOrDefault(x => x.DisplayName == name)
                        )
                    );

                    if (!succeeded)
                    {
                        exitCode = ExitCode.Error;

                        LantavoTracer.TraceError("{0} import failed.", "Roles");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("{0} import succeeded. ({1} items)", "Roles", items.Count);
                    }

                    // Items are stored even when parsing failed; the save step then skips them
                    // because of the Error exit code.
                    rolesToImport[RolesTagId] = items;
                }

                if (IsNormalOrNoExitCode(exitCode) && _files.TryGetValue(UsersTagId, out var filenameUsers))
                {
                    LantavoTracer.TraceInfo("{0} importing... File: {1}", "Users", filenameUsers);

                    // Role names in the users file are looked up in AvailableRoles as it stands
                    // before this run saves the imported roles at the roles save step.
                    var (succeeded, items, _, _) = LantavoImportExportTools.TryImportFromCsv<LantavoUser>(
                        filenameUsers,
                        null,
                        (line, firstSeparator, secondSeparator) => LantavoImportExportTools.ConvertUserFromLine(
                            line, firstSeparator, secondSeparator, name => userAccountingController.AvailableRoles.FirstOrDefault(x => x.DisplayName == name)
                        )
                    );

                    if (!succeeded)
                    {
                        exitCode = ExitCode.Error;

                        LantavoTracer.TraceError("{0} import failed.", "Users");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("{0} import succeeded. ({1} items)", "Users", items.Count);
                    }

                    userItems[UsersTagId] = items;
                }

                // Only accounting fields whose TagId has a matching `-f` switch are imported.
                foreach (var field in userAccountingController.AccountingFields)
                {
                    if (IsNormalOrNoExitCode(exitCode) && _files.TryGetValue(field.TagId, out var filenameAccountingField))
                    {
                        LantavoTracer.TraceInfo("{0} importing... File: {1}", field.DisplayName, filenameAccountingField);

                        // Accounting item lines are converted without any name lookup.
                        var (succeeded, items, _, _) = LantavoImportExportTools.TryImportFromCsv<LantavoAccountingItem>(filenameAccountingField, null, LantavoImportExportTools.ConvertAccountingItemFromLine);

                        if (!succeeded)
                        {
                            exitCode = ExitCode.Error;

                            LantavoTracer.TraceError("{0} import failed.", field.DisplayName);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("{0} import succeeded. ({1} items)", field.DisplayName, items.Count);
                        }

                        accountingItems[field.TagId] = items;
                    }
                }

                // One mode applies to roles, users and every accounting field alike.
                var append = _append ?? AppendDefault;

                // Saves run in a fixed order: roles first, then users, then each accounting field.
                if (IsNormalOrNoExitCode(exitCode) && rolesToImport.TryGetValue(RolesTagId, out var rs))
                {
                    LantavoTracer.TraceInfo("{0} {1}{2} triggering...", "Roles", append ? "append" : "overwrite", _append is null ? " (default)" : "");

                    var removableOldRoles = append ? null : userAccountingController.AvailableRoles; // Pass full list to trigger delete of old items. Use null to trigger append.

                    await userAccountingController.SaveOrDeleteRolesAsync(rs, removableOldRoles).ConfigureAwait(false);
                }

                if (IsNormalOrNoExitCode(exitCode) && userItems.TryGetValue(UsersTagId, out var us))
                {
                    LantavoTracer.TraceInfo("{0} {1}{2} triggering...", "Users", append ? "append" : "overwrite", _append is null ? " (default)" : "");

                    var removableOldUsers = append ? null : userAccountingController.VisibleUsers; // Pass full list to trigger delete of old items. Use null to trigger append.

                    await userAccountingController.SaveOrDeleteUsersAsync(us, removableOldUsers).ConfigureAwait(false);
                }

                foreach (var field in userAccountingController.AccountingFields)
                {
                    if (IsNormalOrNoExitCode(exitCode) && accountingItems.TryGetValue(field.TagId, out var ais))
                    {
                        LantavoTracer.TraceInfo("{0} {1}{2} triggering...", field.DisplayName, append ? "append" : "overwrite", _append is null ? " (default)" : "");

                        var removableOldAccountingItems = append ? null : field.Items; // Pass full list to trigger delete of old items. Use null to trigger append.

                        // The field's TagId tells the controller which field the items belong to.
                        await userAccountingController.SaveOrDeleteAccountingItemsAsync(ais, removableOldAccountingItems, field.TagId).ConfigureAwait(false);
                    }
                }

                if (IsNormalOrNoExitCode(exitCode))
                {
                    LantavoTracer.TraceInfo("{0} {1}{2} triggering done.", "All", append ? "append" : "overwrite", _append is null ? " (default)" : "");
                }

                // Collects `-f` ids that match neither users, roles nor any accounting field; for
                // example `-f7` with no field of TagId 7 is reported as ignored, and nothing is
                // imported for it.
                var ignoredFileSwitches = _files.Where(kv => kv.Key != UsersTagId && kv.Key != RolesTagId && !userAccountingController.AccountingFields.Any(x => kv.Key == x.TagId)).Select(kv => kv.Key);

                if (ignoredFileSwitches.Any())
                {
                    LantavoTracer.TraceWarning("Ignored command line switches: {0}.", string.Join(", ", ignoredFileSwitches.Select(id => $"{FileSwitch}{id}")));
                }
            }

            // A null or Normal exit code is traced as information; any other is traced as a
            // warning.
            if (!IsNormalOrNoExitCode(exitCode))
            {
                LantavoTracer.TraceWarning("Command line arguments handling exit code: {0}.", GetExitCodeExplanation(exitCode));
            }
            else
            {
                LantavoTracer.TraceInfo("Command line arguments handling exit code: {0}.", GetExitCodeExplanation(exitCode));
            }

            // Null is returned only when no exit code was set, which for a run without an error
            // means an interactive start.
            return exitCode is null ? null : (int)exitCode;
        }
        #endregion

        #region Private Class Methods

        /// <summary>
        /// Enforces the rules between switches: arguments are accepted only together with `-A`, and
        /// a silent run also needs `-i`, `-p`, `-a` or `-o`, and at least one `-f` switch, while
        /// `-u` is optional.
        /// </summary>
        private static void InterpretCommandLineArguments()
        {
            // This check runs before parsing, so when it sets an error the parse loop does not run
            // at all.
            if (CommandLineArguments.Any() && !CommandLineArguments.Contains(SilentSwitch))
            {
                _interpretationErrorMessage = LantavoTracer.Format("Missing command line switch {0}.", SilentSwitch);

                _interpretationErrorCode = ExitCode.CommandLineError;
            }

            InterpretCommandLineArgumentsDoIt();

            if (_interpretationErrorCode is null && _silent)
            {
                if (_hostname is null || _password is null || _append is null || _files.Count == 0)
                {
                    _interpretationErrorMessage = LantavoTracer.Format("Missing command line arguments for switch {0}.", SilentSwitch);

                    _interpretationErrorCode = ExitCode.CommandLineError;
                }
            }

            if (_interpretationErrorCode is null && !_silent && _files.Count > 0)
            {
                _interpretationErrorMessage = LantavoTracer.Format("Missing command line switch {0}.", SilentSwitch);

                _interpretationErrorCode = ExitCode.CommandLineError;
            }
        }

        /// <summary>
        /// Consumes a copy of the arguments from the front; GetSwitchData removes the data it takes
        /// from the same list, so the next loop pass sees the next switch. Switch names are matched
        /// exactly and case-sensitively, and the loop stops at the first error.
        /// </summary>
        private static void InterpretCommandLineArgumentsDoIt()
        {
            var arguments = CommandLineArguments.ToList();

            while (_interpretationErrorCode is null && arguments.Count > 0)
            {
                var argument = arguments[0];

                arguments.RemoveAt(0);

                switch (argument)
                {
                    case SilentSwitch:

                        _silent = true;

                        continue;

                    case HostnameSwitch:

                        _hostname = GetSwitchData(argument, arguments, null);

                        continue;

                    case UsernameSwitch:

                        _username = GetSwitchData(argument, arguments, null);

                        continue;

                    case PasswordSwitch:

                        _password = GetSwitchData(argument, arguments, null);

                        continue;

                    case AppendSwitch:

                        // A bare `-a` followed by another switch or by nothing counts as "yes", so
                        // `-a -f0 users.csv` sets append mode.
                        _append = InterpretYesNoData(argument, GetSwitchData(argument, arguments, "yes"));

                        continue;

                    case OverwriteSwitch:

                        // The answer is inverted: `-o` or `-o yes` sets _append to false and `-o
                        // no` sets it to true, while invalid data leaves it null and sets an
                        // error.
                        _append = InterpretYesNoData(argument, GetSwitchData(argument, arguments, "yes")) is bool b ? !b : null;

                        continue;

                    default:

                        var valid = false;

                        // `-f3` stores tag id 3 and `-fr` stores the roles file. `-f-2` parses as
                        // -2, is rejected by the non-negative check, and is then reported as
                        // invalid, as is a bare `-f`.
                        if (argument.StartsWith(FileSwitch, StringComparison.Ordinal))
                        {
                            if (int.TryParse(argument.Substring(FileSwitch.Length), out var id) && id >= 0) // Allow all non-negative tag ids
                            {
                                // With no default, the next argument is taken even when it starts
                                // with "-", so `-f0 -x.csv` stores "-x.csv" as the file name.
                                _files[id] = GetSwitchData(argument, arguments, null);

                                valid = true;
                            }
                            else if (string.Equals(argument.Substring(FileSwitch.Length), FileRolesSubSwitch, StringComparison.Ordinal))
                            {
                                _files[RolesTagId] = GetSwitchData(argument, arguments, null);

                                valid = true;
                            }
                        }

                        if (!valid)
                        {
                            _interpretationErrorMessage = LantavoTracer.Format("Invalid command line switch {0}.", argument);

                            _interpretationErrorCode = ExitCode.InvalidArgumentError;
                        }

                        continue;
                }
            }
        }

        /// <summary>
        /// Returns null for null data. Matching ignores case, so "Yes" and "NO" are accepted, while
        /// any other text such as "maybe" sets LookupParameterError and returns null.
        /// </summary>
        private static bool? InterpretYesNoData(string currentArgument, string? data)
        {
            if (data is null)
            {
                return null;
            }

            switch (data.ToUpperInvariant())
            {
                case "YES":

                    return true;

                case "NO":

                    return false;

                default:

                    _interpretationErrorMessage = LantavoTracer.Format("Wrong data for command line switch {0}.", currentArgument);

                    _interpretationErrorCode = ExitCode.LookupParameterError;

                    return null;
            }
        }

        /// <summary>
        /// With defaultData given, the default is returned when the list is empty or the next
        /// argument starts with "-"; otherwise the next argument is removed and returned. Without a
        /// default, a missing argument is the only failure: for `-i` as the last argument,
        /// LookupParameterError is set and null is returned.
        /// </summary>
        private static string? GetSwitchData(string currentArgument, List<string> remainingArguments, string? defaultData)
        {
            var isNextSwitch = remainingArguments.Count == 0 || remainingArguments.First().StartsWith(SwitchIndicator, StringComparison.Ordinal);

            if (defaultData is not null && isNextSwitch)
            {
                return defaultData;
            }

            if (remainingArguments.Count > 0)
            {
                var data = remainingArguments[0];
                remainingArguments.RemoveAt(0);
                return data;
            }
            
            _interpretationErrorMessage = LantavoTracer.Format("Missing data for command line switch {0}.", currentArgument);

            _interpretationErrorCode = ExitCode.LookupParameterError;

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the new culture name into the client setting and backs the setting up. Any
        /// exception is caught and traced, so it does not reach the code that raised the change.
        /// </summary>
        private void Localization_StaticPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
                {
                    var clientSettingController = LantavoTrackViewModelLocator.Kernel.Get<ILantavoClientSettingController<LantavoTrackClientSetting>>();

                    clientSettingController.ClientSetting.CultureName = LantavoLocalization.CurrentCulture.Culture.Name;

                    clientSettingController.BackupClientSetting();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Later calls have no effect once _logOnCompletion has completed, including completion by
        /// the timeout.
        /// </summary>
        private void ConnectionController_LogOnSuccessful(object? sender, LantavoLogOnSuccessfulEventArgs e)
        {
            _logOnCompletion.TrySetResult(true);
        }

        private void UserAccountingController_UserAuthenticationRequired(object? sender, EventArgs e)
        {
            LantavoTracer.TraceWarning("From UserAccountingController: User needs to be authenticated to continue working.");
        }

        /// <summary>
        /// Calls the locator's Cleanup before the final trace message is written.
        /// </summary>
        private void Application_Exit(object? sender, ExitEventArgs e)
        {
            LantavoTrackViewModelLocator.Cleanup();

            LantavoTracer.TraceInfo("Leaving Application_Exit event handler.");
        }

        #endregion
    }
}
