// Placeholder for the missing string resources: the real values are not recovered.
// Each member returns its own name; members used as format strings or shown by the code
// to be empty return string.Empty, and members naming a value fixed by a file format return it.
namespace Text;

public static class StringTable
{
    public static string GetString7() => nameof(GetString7);
    public static string GetString22() => nameof(GetString22);
    public static string GetString23() => nameof(GetString23);
    public static string GetString74() => nameof(GetString74);
    public static string GetString75() => nameof(GetString75);
    public static string GetString76() => nameof(GetString76);
    public static string GetString77() => nameof(GetString77);
    public static string GetString78() => nameof(GetString78);
    public static string GetString79() => nameof(GetString79);
    public static string GetString80() => nameof(GetString80);
    public static string GetString81() => nameof(GetString81);
    public static string GetString82() => nameof(GetString82);
    public static string GetString83() => nameof(GetString83);
    public static string GetString84() => nameof(GetString84);
    public static string GetString85() => nameof(GetString85);
}
