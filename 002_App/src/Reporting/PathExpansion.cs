using System;
using Resources;

namespace Reporting;

/// <summary>
/// Expands environment variables in configured paths.
/// </summary>
public static class PathExpansion
{
    /// <summary>
    /// A null path is replaced before expansion, so no null ever reaches
    /// ExpandEnvironmentVariables.
    /// </summary>
    static string Expand(string path) => Environment.ExpandEnvironmentVariables(path ?? StringDecoder.GetString18());
}
