// BCL members that the code calls and net48 lacks, written over what net48 has.
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

internal static class NetFrameworkPolyfills
{
    /// <summary>
    /// Keeps one ArgumentCollection per ProcessStartInfo without keeping the info alive; an entry
    /// goes away once its info is garbage collected.
    /// </summary>
    private static readonly ConditionalWeakTable<ProcessStartInfo, ArgumentCollection> Arguments = new();

    extension(SHA256)
    {
        public static byte[] HashData(byte[] source)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(source);
        }
    }

    extension(RandomNumberGenerator)
    {
        public static byte[] GetBytes(int count)
        {
            // A fresh array of count bytes is filled from a new generator, disposed after use;
            // count 0 gives an empty array.
            var bytes = new byte[count];
            using var rng = RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }
    }

    extension(Math)
    {
        // Below min gives min, above max gives max, else value; e.g. Clamp(5, 0, 3) is 3 and
        // Clamp(-1, 0, 3) is 0.
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
    }

    /// <summary>
    /// GetValue creates the collection on the first access for an info and returns that same one
    /// afterwards, so arguments accumulate.
    /// </summary>
    extension(ProcessStartInfo info)
    {
        /// <summary>Arguments added one by one; each change is written, quoted, into Arguments.</summary>
        public Collection<string> ArgumentList => Arguments.GetValue(info, i => new ArgumentCollection(i));
    }

    private sealed class ArgumentCollection(ProcessStartInfo info) : Collection<string>
    {
        protected override void InsertItem(int index, string item)
        {
            base.InsertItem(index, item);
            // The whole Arguments string is rebuilt from every item in order; an argument is
            // quoted when empty or holding a space, tab or double quote, with inner quotes
            // escaped, e.g. items a and b c give: a "b c", and an empty item gives "".
            info.Arguments = string.Join(" ", this.Select(a => a.Length > 0 && a.IndexOfAny([' ', '\t', '"']) < 0 ? a : "\"" + a.Replace("\"", "\\\"") + "\""));
        }
    }

    extension(nint)
    {
        public static nint Zero => 0;
    }

    // 002 HtmlReport/AssetReport/App.Reporting, 002 Reporting/Reporting2
    extension(Encoding)
    {
        /// <summary>ISO-8859-1: each byte is one character.</summary>
        public static Encoding Latin1 => Encoding.GetEncoding(28591);
    }

    extension(char)
    {
        // Only '0' through '9' count, unlike char.IsDigit, which also accepts other Unicode
        // decimal digits.
        public static bool IsAsciiDigit(char c) => c >= '0' && c <= '9';
    }

    extension(string text)
    {
        // An empty value is found at index 0, so it always counts as contained.
        public bool Contains(string value, StringComparison comparisonType) => text.IndexOf(value, comparisonType) >= 0;
        public bool StartsWith(char value) => text.Length > 0 && text[0] == value;
        public bool EndsWith(char value) => text.Length > 0 && text[text.Length - 1] == value;
        public string[] Split(char separator, StringSplitOptions options) => text.Split([separator], options);
    }

    extension<TSource>(IEnumerable<TSource> source)
    {
        /// <summary>The first element with the largest key; default for an empty sequence.</summary>
        public TSource MaxBy<TKey>(Func<TSource, TKey> keySelector)
        {
            var comparer = Comparer<TKey>.Default;
            using var e = source.GetEnumerator();
            if (!e.MoveNext()) return default;
            TSource best = e.Current;
            TKey bestKey = keySelector(best);
            while (e.MoveNext())
            {
                TKey key = keySelector(e.Current);
                // Strict greater-than keeps the earliest of equal keys; e.g. keys 2, 5, 5 return
                // the element holding the first 5.
                if (comparer.Compare(key, bestKey) > 0) { best = e.Current; bestKey = key; }
            }
            return best;
        }
    }

    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }

    extension(System.Buffers.Binary.BinaryPrimitives)
    {
        // Reads the bits as a little-endian int, then reinterprets them as a float; GetBytes and
        // ToSingle both use the machine's byte order, so the bits arrive unchanged.
        public static float ReadSingleLittleEndian(ReadOnlySpan<byte> source) =>
            BitConverter.ToSingle(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(source)), 0);

        public static double ReadDoubleLittleEndian(ReadOnlySpan<byte> source) =>
            BitConverter.Int64BitsToDouble(System.Buffers.Binary.BinaryPrimitives.ReadInt64LittleEndian(source));
    }

    extension<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
    {
        public TValue GetValueOrDefault(TKey key) => dictionary.TryGetValue(key, out TValue value) ? value : default;
        public bool TryAdd(TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key)) return false;
            dictionary.Add(key, value);
            return true;
        }
    }

    /// <summary>
    /// The setter drops what it is given, and the getter always reads false.
    /// </summary>
    extension(System.Windows.Forms.FolderBrowserDialog dialog)
    {
        /// <summary>net48's folder dialog always shows its description inside the dialog, never as the title.</summary>
        public bool UseDescriptionForTitle { get => false; set { } }
    }

    extension(StringBuilder builder)
    {
        // Appends nothing itself and returns the same builder; text reaches it only through the
        // handler's AppendLiteral and AppendFormatted.
        public StringBuilder Append(ref AppendInterpolatedStringHandler handler) => builder;
    }

    /// <summary>StringBuilder.AppendInterpolatedStringHandler, which net48 lacks: each part goes straight into the builder.</summary>
    internal readonly struct AppendInterpolatedStringHandler
    {
        private readonly StringBuilder builder;
        public AppendInterpolatedStringHandler(int literalLength, int formattedCount, StringBuilder builder) => this.builder = builder;
        public void AppendLiteral(string value) => builder.Append(value);
        /// <summary>
        /// The value goes to Append as object, so it is written with ToString and no format; null
        /// appends nothing.
        /// </summary>
        public void AppendFormatted<T>(T value) => builder.Append(value);
    }
}
