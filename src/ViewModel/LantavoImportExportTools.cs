using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;

namespace De.Lantavo.TrackSystem.ViewModel
{
    public static class LantavoImportExportTools
    {
        const char FIRST_SEPARATOR = ',';
        const char SECOND_SEPARATOR = ';';

        public static bool TryImportFromCsv<TItem>(string path, out IReadOnlyList<TItem> items, out bool canceled, out bool warning,
            Func<bool> cancelOperationCallback, Func<string, char, char, ILantavoUserAccountingController, Tuple<TItem, bool>> convertFromLine,
            ILantavoUserAccountingController userAccountingController)
        {
            if (convertFromLine == null)
                throw new ArgumentNullException("convertFromLine");
            if (userAccountingController == null)
                throw new ArgumentNullException("userAccountingController");

            canceled = false;
            var error = false;
            var tmpItems = new List<TItem>();
            warning = false;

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
                        // A first line such as "sep=;" sets the primary separator to the character
                        // after "sep=" and the secondary to the other of ',' and ';'. A bare
                        // "sep=" with nothing after it is treated as data.
                        if (firstLine && readLine.Length > 4 && readLine.StartsWith("sep=", StringComparison.Ordinal))
                        {
                            currentFirstSeparator = readLine[4];
                            currentSecondSeparator = GetOtherSeparator(currentFirstSeparator);
                        }
                        else
                        {
                            // Each non-"sep=" line is passed to the converter with the current
                            // separator pair; Item1 is the parsed item (null means the line is
                            // dropped) and Item2 flags a warning.
                            Tuple<TItem, bool> parsed = convertFromLine(readLine, currentFirstSeparator, currentSecondSeparator, userAccountingController);
                            // Without a "sep=" header, a first line that fails to parse with ','
                            // is retried with the culture's list separator, which then stays in
                            // force for the rest of the file. The header line itself is never
                            // parsed as data.
                            if (firstLine && parsed.Item1 == null)
                            {
                                currentFirstSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
                                currentSecondSeparator = GetOtherSeparator(currentFirstSeparator);
                                parsed = convertFromLine(readLine, currentFirstSeparator, currentSecondSeparator, userAccountingController);
                            }
                            if (parsed.Item1 != null)
                            {
                                tmpItems.Add(parsed.Item1);
                                warning = warning || parsed.Item2;
                            }
                        }

                        // Cancellation is checked after each line, so the line just read is still
                        // processed before the loop stops.
                        if (cancelOperationCallback != null && cancelOperationCallback())
                        {
                            canceled = true;
                            break;
                        }
                        firstLine = false;
                    }
                }
            }
            catch (Exception exp)
            {
                error = true;
                LantavoTracer.TraceError("Could not import from file '{0}'. Error message: {1}.", path, exp.MessageAndType());
            }

            // Cancellation and any exception both discard the partial list, so callers get either
            // all parsed items or null.
            bool result = (!error && !canceled);
            if (!result)
                tmpItems = null;

            items = tmpItems;
            LantavoTracer.TraceInfo("Try import from file '{0}' returns {1}. canceled = {2}. ({3} items)", path, result, canceled, items != null ? items.Count : 0);

            return result;
        }

        public static bool TryExportToCsv<TItem>(string path, IEnumerable<TItem> items, out bool canceled,
            Func<bool> cancelOperationCallback, Func<TItem, char, char, string> convertToLine)
        {
            if (convertToLine == null)
                throw new ArgumentNullException("convertToLine");

            canceled = false;
            var error = false;
            // The items are materialised once so the count in the log matches what is written; a
            // null sequence exports just the header.
            var tmpItems = items != null ? items.ToList() : new List<TItem>();

            LantavoTracer.TraceInfo("Try export to file '{0}'. ({1} items)", path, tmpItems.Count);
            try
            {
                using (StreamWriter writer = File.CreateText(path))
                {
                    // The header line records ',' so that TryImportFromCsv reads this file back
                    // with the same separators.
                    writer.WriteLine("sep=" + FIRST_SEPARATOR);
                    foreach (TItem item in tmpItems)
                    {
                        string convertedLine = convertToLine(item, FIRST_SEPARATOR, SECOND_SEPARATOR);

                        // A null from the converter skips that item without writing an empty line.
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

            // A cancelled or failed export leaves no partial file; the delete is attempted even
            // when the file was never created, and its own failure is only logged.
            bool result = (!error && !canceled);
            if (!result)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception exp2)
                {
                    LantavoTracer.TraceError("Could not delete export file '{0}'. Error message: {1}.", path, exp2.MessageAndType());
                }
            }
            LantavoTracer.TraceInfo("Try export to file '{0}' returns {1}. canceled = {2}.", path, result, canceled);

            return result;
        }

        /// <summary>
        /// Maps ',' to ';' and everything else, including ';' or a culture separator such as '\t',
        /// to ','.
        /// </summary>
        static char GetOtherSeparator(char separator)
        {
            return separator == FIRST_SEPARATOR ? SECOND_SEPARATOR : FIRST_SEPARATOR;
        }
    }
}
