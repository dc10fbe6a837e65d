/*
 * Turns loose text into file names. JoinParts and BuildFileName each assemble trimmed pieces and
 * hand the result to SanitizeFileName. SanitizeFileName removes every character found in qgb() and
 * every control character, collapses whitespace, and cuts long names down from the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Reporting;

public static class FileNameBuilder {
	/// <summary>
	/// The length up to which SanitizeFileName keeps a name whole.
	/// </summary>
	public const int MaxFileNameLength = 100;

	public const string InvalidFileNameChars = "\\:{}[]|;<>?`~";

	public static string JoinParts(string prefix, string separator, IEnumerable<string> values, string suffix) {
		// A null or empty separator falls back to GetString51, but a separator made only of
		// whitespace is kept as given.
		string joiner = (string.IsNullOrEmpty(separator) ? Resources.StringDecoder.GetString51() : separator);
		List<string> list = new List<string>();
		// Blank parts are skipped rather than joined as empty, so separators never double up. For
		// example, prefix "A", values [" ", "b "] and a null suffix leave just "A" and "b".
		if (!string.IsNullOrWhiteSpace(prefix)) {
			list.Add(prefix.Trim());
		}

		// values itself must not be null, since foreach over a null sequence throws.
		foreach (string value in values) {
			if (!string.IsNullOrWhiteSpace(value)) {
				list.Add(value.Trim());
			}
		}

		if (!string.IsNullOrWhiteSpace(suffix)) {
			list.Add(suffix.Trim());
		}

		return SanitizeFileName(string.Join(joiner, list));
	}

	public static string SanitizeFileName(string name) {
		string text = new string((name ?? Resources.StringDecoder.GetString18()).Where(static (char c) => !Resources.StringDecoder.qgb().Contains(c) && !char.IsControl(c)).ToArray());
		// Splitting on whitespace with empty entries removed turns each run of whitespace into one
		// GetString52 and drops leading and trailing whitespace.
		text = string.Join(Resources.StringDecoder.GetString52(), (text ?? Resources.StringDecoder.GetString18()).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
		if (text.Length <= MaxFileNameLength) {
			return text;
		}

		// Only the tail survives: a 150-character name keeps its last 99 characters
		// (MaxFileNameLength - 1), placed behind GetString53.
		return Resources.StringDecoder.GetString53() + text.Substring(text.Length - (MaxFileNameLength - 1));
	}

	public static string BuildFileName(string prefix, string sourceName) {
		string text = (sourceName ?? Resources.StringDecoder.GetString18()).Trim();
		int markerIndex = text.IndexOf(Resources.StringDecoder.GetString59(), StringComparison.Ordinal);
		// The cut happens only when the GetString59 marker sits after the first character; a
		// marker at index 0 leaves the name whole.
		if (markerIndex > 0) {
			text = text.Substring(0, markerIndex);
		}

		string[] knownEndings = new string[4]
		{
			Resources.StringDecoder.GetString60(),
			Resources.StringDecoder.GetString61(),
			Resources.StringDecoder.GetString62(),
			Resources.StringDecoder.GetString63()
		};
		// Endings are tried in array order, ignoring case, and at most one is removed.
		foreach (string value in knownEndings) {
			if (text.EndsWith(value, StringComparison.OrdinalIgnoreCase)) {
				text = text.Substring(0, text.Length - value.Length);
				break;
			}
		}

		// The trimmed prefix is joined to the name with no separator between them.
		return SanitizeFileName((prefix ?? Resources.StringDecoder.GetString18()).Trim() + text.Trim());
	}
}
