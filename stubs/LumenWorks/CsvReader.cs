// Stand-in for LumenWorks.Framework.IO.Csv (fast CSV reader): the members src calls, parsing handed on to CsvHelper. Not the real package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CsvHelper;

namespace LumenWorks.Framework.IO.Csv
{
    [Flags]
    public enum ValueTrimmingOptions
    {
        None = 0,
        UnquotedOnly = 1,
        QuotedOnly = 2,
        All = UnquotedOnly | QuotedOnly
    }

    // Enumerates the records of a CSV text as string arrays; with hasHeaders the first record is the header and is not
    // enumerated. Quoted fields follow RFC 4180 (a doubled quote is a quote); records may have any number of fields.
    public class CsvReader : IEnumerable<string[]>, IDisposable
    {
        private readonly CsvHelper.CsvReader reader;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
        {
            var options = new CsvReaderOptions
            {
                Separator = delimiter,
                HasHeader = hasHeaders,
                Mode = CsvMode.Rfc4180,
                Quote = quote,
                // '\0' means: no comment lines.
                CommentPrefix = comment != '\0' ? comment : (char?)null,
                TrimWhitespace = (trimmingOptions & ValueTrimmingOptions.UnquotedOnly) != 0,
                TrimInsideQuotes = (trimmingOptions & ValueTrimmingOptions.QuotedOnly) != 0,
                SkipEmptyLines = true,
            };
            this.reader = CsvHelper.CsvReader.Create(reader, options, false);
        }

        public IEnumerator<string[]> GetEnumerator()
        {
            while (reader.Read())
            {
                yield return reader.Current.ToArray();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
