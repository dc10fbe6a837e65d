/*
 * Decides whether a name is excluded, using fixed lists of exact names and leading prefixes. All
 * of these lists are built from decoder strings once, when the class is first used. IsBlocked
 * consults only BlockedNames and BlockedPrefixes; the reserved-name sets and the lettered prefix
 * groups are public data that it never reads. All matching is ordinal, so every character must
 * agree exactly, including case.
 */
using System;
using System.Collections.Generic;
using Resources;

namespace App.Reporting;

public static class BlockFilter
{
    /// <summary>
    /// These names are kept apart from BlockedNames, so appearing in this set alone never makes
    /// IsBlocked return true.
    /// </summary>
    public static readonly HashSet<string> ReservedNamesPrimary = new(StringComparer.Ordinal)
    {
        StringDecoder.GetString928(),
        StringDecoder.GetString929(),
        StringDecoder.GetString930(),
        StringDecoder.GetString931(),
        StringDecoder.GetString932(),
        StringDecoder.GetString933(),
        StringDecoder.GetString934(),
        StringDecoder.GetString935(),
        StringDecoder.GetString936(),
        StringDecoder.GetString937(),
        StringDecoder.GetString938(),
    };

    public static readonly HashSet<string> ReservedNamesSecondary = new(StringComparer.Ordinal)
    {
        StringDecoder.GetString939(),
        StringDecoder.GetString940(),
        StringDecoder.GetString941(),
        StringDecoder.GetString942(),
    };

    public static readonly HashSet<string> ReservedNamesTertiary = new(StringComparer.Ordinal)
    {
        StringDecoder.GetString943(),
        StringDecoder.GetString944(),
    };

    /// <summary>
    /// A collection initializer calls Add, which returns false on a repeated value instead of
    /// throwing, so a duplicate entry here is silently absorbed. Lookup is a hash check, so a
    /// longer list does not slow IsBlocked much.
    /// </summary>
    public static readonly HashSet<string> BlockedNames = new(StringComparer.Ordinal)
    {
        StringDecoder.GetString945(),
        StringDecoder.GetString946(),
        StringDecoder.GetString947(),
        StringDecoder.GetString948(),
        StringDecoder.GetString949(),
        StringDecoder.GetString950(),
        StringDecoder.GetString951(),
        StringDecoder.GetString952(),
        StringDecoder.GetString248(),
        StringDecoder.GetString953(),
        StringDecoder.GetString954(),
        StringDecoder.GetString955(),
        StringDecoder.GetString956(),
        StringDecoder.GetString957(),
        StringDecoder.GetString958(),
        StringDecoder.GetString959(),
        StringDecoder.GetString960(),
        StringDecoder.GetString961(),
        StringDecoder.GetString962(),
        StringDecoder.GetString963(),
        StringDecoder.GetString964(),
        StringDecoder.GetString965(),
        StringDecoder.GetString966(),
        StringDecoder.GetString967(),
        StringDecoder.GetString968(),
        StringDecoder.GetString969(),
        StringDecoder.GetString970(),
        StringDecoder.GetString971(),
        StringDecoder.GetString972(),
        StringDecoder.GetString973(),
        StringDecoder.GetString974(),
        StringDecoder.GetString975(),
        StringDecoder.GetString976(),
        StringDecoder.GetString977(),
        StringDecoder.GetString978(),
        StringDecoder.GetString979(),
        StringDecoder.GetString980(),
        StringDecoder.GetString697(),
        StringDecoder.GetString981(),
        StringDecoder.GetString983(),
        StringDecoder.GetString984(),
        StringDecoder.GetString985(),
        StringDecoder.GetString986(),
        StringDecoder.GetString987(),
        StringDecoder.GetString988(),
        StringDecoder.GetString989(),
        StringDecoder.GetString990(),
        StringDecoder.GetString991(),
        StringDecoder.GetString992(),
        StringDecoder.GetString993(),
        StringDecoder.GetString994(),
        StringDecoder.GetString995(),
        StringDecoder.GetString996(),
    };

    /// <summary>
    /// Prefixes are checked in array order and the first match ends the search. Their order only
    /// changes how soon IsBlocked returns, not its result.
    /// </summary>
    public static readonly string[] BlockedPrefixes =
    {
        StringDecoder.GetString997(), StringDecoder.GetString321(), StringDecoder.GetString998(), StringDecoder.GetString999(),
    };

    /// <summary>
    /// This list is separate from BlockedPrefixes, so adding a prefix here does not make IsBlocked
    /// reject names that start with it.
    /// </summary>
    public static readonly string[] PrefixGroupB =
    {
        StringDecoder.GetString1000(), StringDecoder.GetString1001(), StringDecoder.GetString1002(),
    };

    public static readonly string[] PrefixGroupC =
    {
        StringDecoder.GetString1003(),
    };

    public static readonly string[] PrefixGroupD =
    {
        StringDecoder.GetString1004(), StringDecoder.GetString1005(), StringDecoder.GetString1006(),
    };

    public static readonly string[] PrefixGroupE =
    {
        StringDecoder.GetString1007(), StringDecoder.GetString1008(), StringDecoder.GetString1009(),
        StringDecoder.GetString1010(), StringDecoder.GetString1011(),
    };

    public static readonly string[] PrefixGroupF =
    {
        StringDecoder.GetString1012(), StringDecoder.GetString1013(), StringDecoder.GetString1014(),
        StringDecoder.GetString1015(), StringDecoder.GetString1016(),
    };

    public static readonly string[] PrefixGroupG =
    {
        StringDecoder.GetString1017(),
    };

    public static readonly string[] PrefixGroupH =
    {
        StringDecoder.GetString1018(),
    };

    public static readonly string[] PrefixGroupI =
    {
        StringDecoder.GetString1019(), StringDecoder.GetString1020(),
    };

    public static readonly string[] PrefixGroupJ =
    {
        StringDecoder.GetString1021(), StringDecoder.GetString1022(), StringDecoder.GetString1023(),
        StringDecoder.GetString1024(),
    };

    /// <summary>
    /// Tests the trimmed name against the exact set first, then against each prefix. For example,
    /// if "tmp" were a blocked prefix, " tmpFile " would trim to "tmpFile" and be blocked. "my tmp"
    /// would pass, because only the start of the name is checked.
    /// </summary>
    public static bool IsBlocked(string name)
    {
        // Null, empty and whitespace-only input all return true, so a missing name counts as
        // blocked rather than allowed.
        if (string.IsNullOrWhiteSpace(name))
        {
            return true;
        }

        // Only leading and trailing whitespace is removed. Inner spaces stay, so names that differ
        // only in inner spacing are treated as different.
        var trimmed = name.Trim();
        if (BlockedNames.Contains(trimmed))
        {
            return true;
        }

        foreach (var prefix in BlockedPrefixes)
        {
            if (trimmed.StartsWith(prefix, StringComparison.Ordinal))
            {
                return true;
            }
        }

        // Reached only when the name is not blank, is not an exact match and starts with none of
        // the prefixes.
        return false;
    }
}
