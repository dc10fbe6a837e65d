namespace Embedded;

/// <summary>
/// Collects the rows of an offline model export; each getter returns the live list the exporter adds to.
/// </summary>
internal sealed class ExportSink
{
    private readonly List<ProjectInfoRecord> _projectInfo = new();
    private readonly List<ConnectorRecord> _connectors = new();
    private readonly List<WorksetRecord> _worksets = new();

    public List<ProjectInfoRecord> GetProjectInfo() => _projectInfo;

    public List<ConnectorRecord> GetConnectors() => _connectors;

    public List<WorksetRecord> GetWorksets() => _worksets;
}
