/*
 * Holds category switches and a schema export config; a new instance starts with conduits and
 * fittings enabled, the rest disabled.
 */
namespace DuplicateScan
{
    internal sealed class ExportSettings2
    {
        public RevitSchema.ExportConfig Config { get; set; }
        public bool ExportPipes2 { get; set; }
        public bool ExportDucts2 { get; set; }
        public bool ExportConduits2 { get; set; }
        public bool ExportTrays2 { get; set; }
        public bool ExportFittings2 { get; set; }

        public ExportSettings2()
        {
            Config = new RevitSchema.ExportConfig();
            ExportConduits2 = true;
            ExportFittings2 = true;
        }
    }
}
