/*
 * Reads delimited text one line at a time into a reusable row list. ReadRow splits each line on
 * the separator and unquotes fields wrapped in double quotes, where a doubled quote stands for
 * one. It overwrites cells left in the row from earlier calls and trims any surplus, so one CsvRow
 * can be reused for every line.
 */
namespace Garrolor.Utils {
  using System;
  using System.Collections.Generic;
  using System.IO;

  public class CsvFileReader : StreamReader {
    readonly char _separator;

    public CsvFileReader(Stream stream, char separator = ',') : base(stream) {
      this._separator = separator;
    }

    public CsvFileReader(string filename, char separator = ',') : base(filename) {
      this._separator = separator;
    }

    public bool ReadRow(CsvRow row) {
      row.LineText = this.ReadLine();
      // End of stream and an empty line both return false, so a blank line ends a read loop just
      // as the end of the file does.
      if (string.IsNullOrEmpty(row.LineText)) {
        return false;
      }
      var pos = 0;
      var rows = 0;
      while (pos < row.LineText.Length) {
        string value;
        if (row.LineText[pos] == '"') {
          pos++;
          var start = pos;
          while (pos < row.LineText.Length) {
            // A quote followed by another quote is an escaped quote and scanning continues.
            // Otherwise pos steps back onto the closing quote, so the substring excludes it.
            if (row.LineText[pos] == '"') {
              pos++;
              if (pos >= row.LineText.Length || row.LineText[pos] != '"') {
                pos--;
                break;
              }
            }
            pos++;
          }
          value = row.LineText.Substring(start, pos - start);
          // For example, "a""b",c gives a"b as the first field.
          value = value.Replace("\"\"", "\"");
        } else {
          var start = pos;
          while (pos < row.LineText.Length && row.LineText[pos] != this._separator) {
            pos++;
          }
          value = row.LineText.Substring(start, pos - start);
        }
        // Existing cells are overwritten before new ones are added, so a reused row does not grow
        // on every call.
        if (rows < row.Count) {
          row[rows] = value;
        } else {
          row.Add(value);
        }
        rows++;
        // Anything between a closing quote and the next separator is skipped, so "x"y,z gives x
        // and z.
        while (pos < row.LineText.Length && row.LineText[pos] != this._separator) {
          pos++;
        }
        if (pos < row.LineText.Length) {
          pos++;
        }
      }
      // Cells left over from a longer previous row are removed, so Count equals the number of
      // fields in this line.
      while (row.Count > rows) {
        row.RemoveAt(rows);
      }
      return row.Count > 0;
    }
  }

  public class CsvRow : List<string> {
    public string LineText { get; set; }
  }
}
