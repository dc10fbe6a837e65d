namespace Embedded;

/// <summary>Whether the level copier moves one level's elements to another, or reassigns all levels.</summary>
internal enum CopyMode
{
    AllLevels,
    LevelToLevel
}
