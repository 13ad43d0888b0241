/*
 * Reads and writes CSV files of items through per-line converters supplied by the caller, and
 * provides such converters for accounting items, roles and users. Import opens the file, settles
 * the separator pair from a "sep=" header or from the first line, hands each line to the converter
 * and keeps the non-null items. Export writes a "sep=," header and then one line per item. Both
 * poll an optional cancel callback after each line and trace their progress. Both turn file
 * exceptions into a failed result instead of throwing. The role and user readers take an extra
 * lookup argument, so a lambda that binds it is needed to fit the import's converter signature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem.ViewModel
{
    public static class LantavoImportExportTools
    {
        /// <summary>
        /// The default separator and the one export always uses; SECOND_SEPARATOR joins list names
        /// inside a single field.
        /// </summary>
        const char FIRST_SEPARATOR = ',';
        const char SECOND_SEPARATOR = ';';

        /// <summary>
        /// Items is non-null only when no exception occurred and the operation was not canceled.
        /// Warning is true if any kept item came back with Succeeded false. A null or missing path
        /// throws inside the try and so ends as Succeeded false.
        /// </summary>
        public static (bool Succeeded, IReadOnlyList<TItem> Items, bool Canceled, bool Warning) TryImportFromCsv<TItem>(string path,
            Func<bool> cancelOperationCallback, Func<string, char, char, (TItem Item, bool Succeeded)> convertFromLine)
        {
            // This check runs outside the try, so this exception reaches the caller, unlike file
            // errors.
            if (convertFromLine == null)
                throw new ArgumentNullException("convertFromLine");

            var canceled = false;
            var error = false;
            var tmpItems = new List<TItem>();
            var warning = false;

            LantavoTracer.TraceInfo("Try import from file '{0}'.", path);
            try
            {
                using (StreamReader reader = File.OpenText(path))
                {
                    char currentFirstSeparator = FIRST_SEPARATOR;
                    char currentSecondSeparator = GetOtherSeparator(currentFirstSeparator);

                    string readLine;
                    var firstLine = true;
                    while (!reader.EndOfStream)
                    {
                        readLine = reader.ReadLine();
                        // The header counts only on the first line and needs a character after
                        // "sep=". For example, "sep=;" gives ';' as first separator and ',' as
                        // second. A "sep=" line further down is handed to the converter as data.
                        if (firstLine && readLine.Length > 4 && readLine.StartsWith("sep=", StringComparison.Ordinal))
                        {
                            currentFirstSeparator = readLine[4];
                            currentSecondSeparator = GetOtherSeparator(currentFirstSeparator);
                        }
                        else
                        {
                            // Each non-"sep=" line is passed to the converter with the current
                            // separator pair; Item1 is the parsed item (null means the line is
                            // dropped) and a false Item2 flags a warning.
                            (TItem Item, bool Succeeded) parsed = convertFromLine(readLine, currentFirstSeparator, currentSecondSeparator);
                            // Without a "sep=" header, a first line that fails to parse with ','
                            // is retried with the culture's list separator, which then stays in
                            // force for the rest of the file if the retry parses; else ',' stays.
                            // The header line itself is never parsed as data.
                            if (firstLine && parsed.Item1 == null)
                            {
                                // Only the first character of the culture's list separator is
                                // used. With a culture whose separator is ';' the pair becomes ';'
                                // and ','.
                                currentFirstSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
                                currentSecondSeparator = GetOtherSeparator(currentFirstSeparator);
                                parsed = convertFromLine(readLine, currentFirstSeparator, currentSecondSeparator);
                                if (parsed.Item1 == null)
                                {
                                    currentFirstSeparator = FIRST_SEPARATOR;
                                    currentSecondSeparator = GetOtherSeparator(currentFirstSeparator);
                                }
                            }
                            if (parsed.Item1 != null)
                            {
                                tmpItems.Add(parsed.Item1);
                                warning = warning || !parsed.Item2;
                            }
                        }

                        // Cancellation is polled after every line, header included. A cancel after
                        // the last line still discards everything read.
                        if (cancelOperationCallback != null && cancelOperationCallback())
                        {
                            canceled = true;
                            break;
                        }
                        // This is cleared after the first line whichever branch ran. After a
                        // header, the first data line therefore gets no culture fallback.
                        firstLine = false;
                    }
                }
            }
            catch (Exception exp)
            {
                error = true;
                LantavoTracer.TraceError("Could not import from file '{0}'. Error message: {1}.", path, exp.MessageAndType());
            }

            // When the result is false the collected items are dropped, even if the converter
            // already produced some.
            bool result = (!error && !canceled);
            if (!result)
                tmpItems = null;

            LantavoTracer.TraceInfo("Try import from file '{0}' returns {1}. canceled = {2}. ({3} items)", path, result, canceled, tmpItems != null ? tmpItems.Count : 0);

            return (result, tmpItems, canceled, warning);
        }

        public static (bool Succeeded, bool Canceled) TryExportToCsv<TItem>(string path, IEnumerable<TItem> items,
            Func<bool> cancelOperationCallback, Func<TItem, char, char, string> convertToLine)
        {
            if (convertToLine == null)
                throw new ArgumentNullException("convertToLine");

            var canceled = false;
            var error = false;
            // The items are materialized once, so the traced count matches what is iterated. Null
            // items yields a file holding only the header.
            var tmpItems = items != null ? items.ToList() : new List<TItem>();

            LantavoTracer.TraceInfo("Try export to file '{0}'. ({1} items)", path, tmpItems.Count);
            try
            {
                // File.CreateText replaces the content of an existing file at path.
                using (StreamWriter writer = File.CreateText(path))
                {
                    // This header lets the import's "sep=" branch pick ',' back up without the
                    // culture fallback.
                    writer.WriteLine("sep=" + FIRST_SEPARATOR);
                    foreach (TItem item in tmpItems)
                    {
                        string convertedLine = convertToLine(item, FIRST_SEPARATOR, SECOND_SEPARATOR);

                        // A converter returning null skips that item without writing an empty
                        // line.
                        if (convertedLine != null)
                            writer.WriteLine(convertedLine);

                        if (cancelOperationCallback != null && cancelOperationCallback())
                        {
                            canceled = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                error = true;
                LantavoTracer.TraceError("Could not export to file '{0}'. Error message: {1}.", path, exp.MessageAndType());
            }

            bool result = (!error && !canceled);
            // After an error or a cancel, the partly written file is deleted. A failure to delete
            // is only traced and does not change the result.
            if (!result)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception exp)
                {
                    LantavoTracer.TraceError("Could not delete export file '{0}'. Error message: {1}.", path, exp.MessageAndType());
                }
            }
            LantavoTracer.TraceInfo("Try export to file '{0}' returns {1}. canceled = {2}.", path, result, canceled);

            return (result, canceled);
        }

        // Line forms (the second separator joins the names of a list):
        //   accounting item: DisplayName, IsActive, Password
        //   role:            DisplayName, IsActive, feature names
        //   user:            DisplayName, IsActive, LastName, FirstName, Email, CardNumber, Language, role names, Password
        // A line without a name, or with an IsActive that is no bool, is dropped; an empty password
        // keeps the stored one; an unknown feature or role name is left out and marks a warning.

        public static string ConvertAccountingItemToLine(LantavoAccountingItem item, char firstSeparator, char secondSeparator)
        {
            // Booleans are written through ToString as "True" or "False", which bool.TryParse
            // reads back, and null values become empty fields. Fields are not quoted, so a round
            // trip holds only while the values contain no separator.
            return string.Join(firstSeparator, item.DisplayName, item.IsActive, item.Password);
        }

        public static (LantavoAccountingItem, bool) ConvertAccountingItemFromLine(string line, char firstSeparator, char secondSeparator)
        {
            // With count 3, any fields past the third are cut off and missing ones read as empty.
            string[] fields = SplitLine(line, firstSeparator, 3, out bool isActive);
            if (fields == null)
                return (null, false);
            return (new LantavoAccountingItem { DisplayName = fields[0], IsActive = isActive, Password = NullIfEmpty(fields[2]) }, true);
        }

        public static string ConvertRoleToLine(LantavoRole item, char firstSeparator, char secondSeparator)
        {
            // For example, a role "Admins" with features Read and Write becomes
            // "Admins,True,Read;Write".
            return string.Join(firstSeparator, item.DisplayName, item.IsActive, string.Join(secondSeparator, item.Features.Select(x => x.DisplayName)));
        }

        public static (LantavoRole, bool) ConvertRoleFromLine(string line, char firstSeparator, char secondSeparator, Func<string, LantavoFeature> featureByName)
        {
            // Here fields[2] holds the feature list joined with the second separator.
            string[] fields = SplitLine(line, firstSeparator, 3, out bool isActive);
            if (fields == null)
                return (null, false);
            var role = new LantavoRole { DisplayName = fields[0], IsActive = isActive };
            bool succeeded = AddByName(role.Features, fields[2], secondSeparator, featureByName);
            return (role, succeeded);
        }

        public static string ConvertUserToLine(LantavoUser item, char firstSeparator, char secondSeparator)
        {
            return string.Join(firstSeparator, item.DisplayName, item.IsActive, item.LastName, item.FirstName, item.Email, item.CardNumber, item.Language,
                string.Join(secondSeparator, item.Roles.Select(x => x.DisplayName)), item.Password);
        }

        public static (LantavoUser, bool) ConvertUserFromLine(string line, char firstSeparator, char secondSeparator, Func<string, LantavoRole> roleByName)
        {
            // For example, "Ann,,Lee,Ann,,,,Staff," gives an active user with empty Email and
            // CardNumber, a null Language and Password, and a lookup of "Staff".
            string[] fields = SplitLine(line, firstSeparator, 9, out bool isActive);
            if (fields == null)
                return (null, false);
            var user = new LantavoUser
            {
                DisplayName = fields[0], IsActive = isActive, LastName = fields[2], FirstName = fields[3], Email = fields[4],
                CardNumber = fields[5], Language = NullIfEmpty(fields[6]), Password = NullIfEmpty(fields[8])
            };
            bool succeeded = AddByName(user.Roles, fields[7], secondSeparator, roleByName);
            return (user, succeeded);
        }

        /// <summary>
        /// The line's fields, padded with empty ones to count; null when the name is empty or
        /// IsActive (second field, true when empty) is no bool.
        /// </summary>
        static string[] SplitLine(string line, char separator, int count, out bool isActive)
        {
            // Padding before Take means short lines still yield exactly count entries. For
            // example, "Bob" with count 3 gives "Bob", "" and "". Each field is trimmed, and a
            // null line behaves like an empty one, which is then rejected for its empty name.
            string[] fields = (line ?? "").Split(separator).Concat(Enumerable.Repeat("", count)).Take(count).Select(x => x.Trim()).ToArray();
            // This preset matters because an empty second field short-circuits TryParse and must
            // leave the item active.
            isActive = true;
            // A failed TryParse writes false into isActive, but the fields are null in that case,
            // so the value is not used.
            return fields[0].Length > 0 && (fields[1].Length == 0 || bool.TryParse(fields[1], out isActive)) ? fields : null;
        }

        static bool AddByName<T>(ICollection<T> target, string names, char separator, Func<string, T> byName) where T : class
        {
            bool succeeded = true;
            // The names argument must be non-null; fields coming from SplitLine never are. Blank
            // and padded entries are dropped, so "Read; ;Write" looks up only "Read" and "Write".
            // A name given twice is looked up and added twice.
            foreach (string name in names.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // A null result from the lookup counts as unknown. That marks a warning but does
                // not stop the remaining names.
                T found = byName(name);
                if (found == null)
                {
                    LantavoTracer.TraceWarning("Unknown name '{0}' left out.", name);
                    succeeded = false;
                }
                else
                    target.Add(found);
            }
            return succeeded;
        }

        static string NullIfEmpty(string value)
        {
            // Empty is mapped to null so the readers leave Password and Language unset rather than
            // setting them to an empty string.
            return value.Length == 0 ? null : value;
        }

        static char GetOtherSeparator(char separator)
        {
            // Any separator other than ',' is paired with ','. For example, ';' gives ',' and a
            // tab also gives ','.
            return separator == FIRST_SEPARATOR ? SECOND_SEPARATOR : FIRST_SEPARATOR;
        }
    }
}
