namespace Embedded;

/// <summary>Whether elements move from one chosen level to another, or every element gets its nearest level.</summary>
internal enum LevelChangeMode
{
    All,
    Pair
}
