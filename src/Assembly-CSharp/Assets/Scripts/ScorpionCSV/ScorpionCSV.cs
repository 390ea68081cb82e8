/*
 * Reads and writes delimited text tables and maps them to and from objects by public property
 * name. Serialize turns a list into ScorpionCSVRow dictionaries, header row first, and hands them
 * to Write, which always uses commas. Deserialize goes the other way through Read, which picks the
 * delimiter from the header line and keys each data row's fields by header name. SplitRow handles
 * quoted fields for both header and data lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Assets.Scripts.ScorpionCSV
{
    public static class ScorpionCSV
    {
        /// <summary>
        /// Order matters: the first entry found in the header wins, and entry 0 is the only
        /// delimiter Write uses.
        /// </summary>
        public static List<char> PossibleDelimiters = new List<char>() { ',', '|', ';', '\t', ' ' };

        /// <summary>
        /// Writes a header row of property names, then one row per item. Null property values stay
        /// null and are written as empty fields.
        /// </summary>
        public static void Serialize<T>(String path, List<T> items)
        {
            List<ScorpionCSVRow> rows = new List<ScorpionCSVRow>();

            ScorpionCSVRow headers = new ScorpionCSVRow();
            var properties = typeof(T).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                headers.Columns[property.Name] = property.Name;
            }
            rows.Add(headers);
            
            foreach (T item in items)
            {
                ScorpionCSVRow row = new ScorpionCSVRow();
                foreach (PropertyInfo property in properties)
                {
                    object val = property.GetValue(item);
                    row.Columns[property.Name] = val == null ? null : val.ToString();
                }
                rows.Add(row);
            }
            Write(path, rows);
        }

        /// <summary>
        /// Read leaves out the header line, so each returned item comes from one data row.
        /// Properties with no matching column keep their default values.
        /// </summary>
        public static List<T> Deserialize<T>(String path) where T : new()
        {
            List<T> items = new List<T>();
            List<ScorpionCSVRow> rows = Read(path);

            var properties = typeof(T).GetProperties();
            foreach (ScorpionCSVRow row in rows)
            {
                T item = new T();
                items.Add(item);
                
                foreach (PropertyInfo property in properties)
                {
                    if (row.Columns.ContainsKey(property.Name))
                    {
                        if (property.PropertyType == typeof(int))
                        {
                            property.SetValue(item, Functions.ToInt(row.Columns[property.Name]));
                        }
                        else if (property.PropertyType == typeof(double))
                        {
                            property.SetValue(item, Functions.ToDouble(row.Columns[property.Name]));
                        }
                        else if (property.PropertyType == typeof(bool))
                        {
                            property.SetValue(item, Functions.ToBool(row.Columns[property.Name]));
                        }
                        else
                        {
                            // Any property type other than int, double or bool is assigned the raw
                            // string, so it must accept a string.
                            property.SetValue(item, row.Columns[property.Name]);
                        }
                    }
                }
            }

            return items;
        }

        public static List<ScorpionCSVRow> Read(String path)
        {
            List<ScorpionCSVRow> rows = new List<ScorpionCSVRow>();

            /// Read the file line by line so we can determine the delimeter, and read the header
            List<String> lines = new List<string>();
            // OpenOrCreate means a missing file is created empty and yields an empty list instead
            // of throwing.
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader reader = new StreamReader(fs))
                {
                    while (!reader.EndOfStream)
                    {
                        lines.Add(reader.ReadLine());
                    }
                }
            }
            if (lines.Count == 0)
            {
                return rows;
            }
            char delimiter = GetColumnDelimiter(lines);
            List<String> columnHeaders = SplitRow(lines[0], delimiter);

            /// parse the rows
            for (int i=1;i<lines.Count;i++)
            {
                if (String.IsNullOrWhiteSpace(lines[i]))
                {
                    continue;
                }
                ScorpionCSVRow row = new ScorpionCSVRow();
                rows.Add(row);

                // A row with fewer fields than the header makes columns[c] throw. Fields beyond
                // the header count are ignored.
                List<String> columns = SplitRow(lines[i], delimiter);
                for (int c=0; c< columnHeaders.Count; c++)
                {
                    row.Columns[columnHeaders[c]] = columns[c];
                }
            }

            return rows;
        }

        /// <summary>
        /// Column order follows the key order of the first row, and each later row is looked up by
        /// those keys. A value containing a comma is wrapped in quotes so SplitRow keeps it as one
        /// field.
        /// </summary>
        public static void Write(String path, List<ScorpionCSVRow> rows)
        {
            List<string> lines = new List<string>();
            StringBuilder buffer = new StringBuilder();
            foreach (String key in rows[0].Columns.Keys)
            {
                buffer.Append(key);
                buffer.Append(PossibleDelimiters[0]);
            }
            buffer.Length--; //zap the last comma
            lines.Add(buffer.ToString());
            buffer.Clear();

            for (int i = 1; i < rows.Count; i++)
            {
                foreach (String key in rows[0].Columns.Keys)
                {
                    String val = rows[i].Columns[key];
                    if (val != null && val.IndexOf(PossibleDelimiters[0]) >= 0)
                    {
                        val = "\"" + val + "\"";
                    }
                    buffer.Append(val == null ? "" : val);
                    buffer.Append(PossibleDelimiters[0]);
                }
                buffer.Length--; //zap the last comma
                lines.Add(buffer.ToString());
                buffer.Clear();
            }

            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Quote characters toggle quoted mode and are dropped. For `1,"a,b",2` the result is 1,
        /// a,b and 2. An empty string gives one empty column.
        /// </summary>
        private static List<String> SplitRow(String str, char delimiter)
        {
            List<String> columns = new List<string>();

            StringBuilder buffer = new StringBuilder();
            bool insideQuotes = false;
            foreach (char c in str)
            {
                if (c == '"')
                {
                    insideQuotes = !insideQuotes;
                    continue;
                }

                if (c == delimiter && !insideQuotes)
                {
                    columns.Add(buffer.ToString());
                    buffer.Clear();
                    continue;
                }

                buffer.Append(c);
            }
            columns.Add(buffer.ToString());

            return columns;
        }

        /// <summary>
        /// For the header "a;b c", neither ',' nor '|' appears, so ';' is chosen before the space.
        /// </summary>
        private static char GetColumnDelimiter(List<string> rows)
        {
            String headerRow = rows[0];

            foreach (char c in PossibleDelimiters)
            {
                if (headerRow.IndexOf(c) >= 0)
                {
                    return c;
                }
            }

            /// default if none found
            return PossibleDelimiters[0];
        }
    }
}
