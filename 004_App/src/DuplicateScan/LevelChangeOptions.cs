/*
 * Holds the choices returned by the safe level change dialog. It uses a pair or all-levels mode,
 * and ApplyAll, ChangeModel and ConfirmFirst default to true.
 */
using Embedded;

namespace DuplicateScan
{
    internal sealed class LevelChangeOptions
    {
        public LevelChangeMode Mode { get; set; }
        public long SourceId { get; set; }
        public long TargetId { get; set; }
        public ElevationRuleKind ElevationRule { get; set; }
        public bool ApplyAll { get; set; } = true;
        public bool KeepOffsets { get; set; }
        public bool ChangeModel { get; set; } = true;
        public bool ReplaceDuplicates { get; set; }
        public bool ConfirmFirst { get; set; } = true;
    }
}
