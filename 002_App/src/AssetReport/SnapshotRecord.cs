/*
 * Pairs a timestamp with a file list through get and set methods; the list stays null until
 * SetFiles runs.
 */
using System.IO.Compression;
using System.Text.Json;

namespace AssetReport;

public sealed class SnapshotRecord
{
    DateTime timestamp;
    List<string> files;

    public DateTime GetTimestamp() => timestamp;
    public void SetTimestamp(DateTime a) => timestamp = a;

    public List<string> GetFiles() => files;
    public void SetFiles(List<string> a) => files = a;
}
