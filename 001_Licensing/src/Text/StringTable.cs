// Placeholder for the missing string resources: the real values are not recovered.
// Each member returns its own name; members used as format strings or shown by the code
// to be empty return string.Empty, and members naming a value fixed by a file format return it.
namespace App.Text;

public static class StringTable
{
    public static string GetString0() => nameof(GetString0);
    public static string GetString25() => nameof(GetString25);
    public static string GetString26() => nameof(GetString26);
    public static string GetString27() => nameof(GetString27);
    public static string GetString28() => nameof(GetString28);
    public static string GetString29() => nameof(GetString29);
    public static string GetString35() => string.Empty;
    public static string GetString37() => nameof(GetString37);
    public static string GetString38() => nameof(GetString38);
    public static string GetString39() => nameof(GetString39);
    public static string GetString40() => nameof(GetString40);
    public static string GetString41() => nameof(GetString41);
    public static string GetString42() => nameof(GetString42);
    public static string GetString43() => nameof(GetString43);
    public static string GetString48() => nameof(GetString48);
    public static string GetString50() => nameof(GetString50);
    public static string GetString51() => nameof(GetString51);
    public static string GetString66() => nameof(GetString66);
    public static string GetString67() => nameof(GetString67);
    public static string GetString68() => nameof(GetString68);
    public static string GetString69() => nameof(GetString69);
    public static string GetString70() => nameof(GetString70);
    public static string GetString71() => nameof(GetString71);
    public static string GetString79() => nameof(GetString79);
    public static string GetString84() => nameof(GetString84);
    public static string GetString87() => nameof(GetString87);
    public static string GetString95() => nameof(GetString95);
    public static string GetString96() => nameof(GetString96);
    public static string GetString97() => nameof(GetString97);
    public static string GetString99() => nameof(GetString99);
    public static string GetString101() => nameof(GetString101);
    public static string GetString102() => nameof(GetString102);
    public static string GetString103() => nameof(GetString103);
}
