using UnityEngine;
using System;
using System.Collections.Generic;

public class CSVReader {
    public CSVReader() {
    }

    /// <summary>
    /// CSV 파일을 읽기위한 목적으로 탭과 곡선으로 분리하여 배열을 넘겨준다. 맨 마지막 배열은 null을 넘겨줌
    /// </summary>
    /// <param name="csvText"></param>
    public static string[][] SplitCsvGrid_noSkipEmptyCol(string csvText) {
        return SplitCsvGrid_noSkipEmptyCol(csvText, new char[] { '\t' });
    }

    public static string[][] SplitCsvGrid_noSkipEmptyCol(string csvText, char[] columnSplitter) {
        string[] lines = csvText.Split('\n');
        // One slot more than the line count; the last entry stays null.
        string[][] result = new string[lines.Length + 1][];

        for (int i = 0; i < lines.Length; i++) {
            // 우측 line skip 문자 trim
            string line = lines[i].TrimEnd();

            string[] splitted = line.Split(columnSplitter);

            for (int j = 0; j < splitted.Length; j++) {
                string str = splitted[j];
                // Doubled quotes collapse before the outer quotes are stripped: "a""b" becomes
                // a"b.
                str = str.Replace("\"\"", "\"");

                if (str.Length > 0 && str[0] == '\"') {
                    str = str.Substring(1);
                }
                if (str.Length > 0 && str[str.Length - 1] == '\"') {
                    str = str.Substring(0, str.Length - 1);
                }

                splitted[j] = str;
            }

            result[i] = splitted;
        }

        return result;
    }

	/// <summary>
	/// CSV 파일을 읽기위한 목적으로 탭과 곡선으로 분리하여 배열을 넘겨준다. 맨 마지막 배열은 null을 넘겨줌
	/// </summary>
	/// <param name="csvText"></param>
	public static string[][] SplitCsvGrid(string csvText) {
		// '\r' acts as a splitter, so CRLF endings leave an empty cell, which is then dropped.
		return SplitCsvGrid(csvText, new char[] { '\t', '\r' });
	}

	public static string[][] SplitCsvGrid(string csvText, char[] columnSplitter) {
		string[] lines = csvText.Split('\n');

		List<string[]> rows = new List<string[]>();
		rows.Clear();

		for (int i = 0; i < lines.Length; i++) {
			string line = lines[i];

			string[] splitted = line.Split(columnSplitter);

			int validCount = 0;

			for (int j = 0; j < splitted.Length; j++) {
				string str = splitted[j];
				str = str.Replace("\"\"", "\"");

				if (str.Length > 0 && str[0] == '\"') {
					str = str.Substring(1);
				}
				if (str.Length > 0 && str[str.Length - 1] == '\"') {
					str = str.Substring(0, str.Length - 1);
				}

				if (str.Length > 0) {
					validCount++;
				}

				splitted[j] = str;
			}

			// Rows with no non-empty cell are skipped, so row indexes stop matching line numbers.
			if (validCount > 0) {
				string[] cells = new string[validCount];
				// Empty cells are removed, so later cells shift left out of their columns.
				for (int k = 0, m = 0; m < splitted.Length && k < validCount; m++) {
					if (splitted[m].Length > 0) {
						cells[k++] = splitted[m];
					}
				}

				rows.Add(cells);
			}
		}

		string[][] result = new string[rows.Count+1][];

		for (int i = 0; i < rows.Count; i++) {
			result[i] = rows[i];
		}
		return result;
	}
}
