/*
 * Immutable description of one check: a name, a description, a priority, a low and a high bound,
 * and required and enabled flags. All are fixed at construction and exposed through getter
 * methods, and ToString returns just the name.
 */
namespace App.Reporting
{
    public sealed class CheckRecord
    {
        private readonly string _name;
        private readonly string _description;
        private readonly int _priority;
        private readonly double _low;
        private readonly double _high;
        private readonly bool _required;
        private readonly bool _enabled;

        /// <summary>
        /// Private, so records can be built only from inside this class; nothing is validated, so
        /// low may exceed high and the strings may be null.
        /// </summary>
        private CheckRecord(string name, string description, int priority, double low, double high, bool required, bool enabled)
        {
            _name = name;
            _description = description;
            _priority = priority;
            _low = low;
            _high = high;
            _required = required;
            _enabled = enabled;
        }

        public string GetName() => _name;

        public string GetDescription() => _description;

        public int GetPriority() => _priority;

        public double GetLow() => _low;

        public double GetHigh() => _high;

        public bool IsRequired() => _required;

        public bool IsEnabled() => _enabled;

        public override string ToString() => GetName();
    }
}
