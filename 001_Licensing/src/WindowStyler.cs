using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using App.Text;

namespace AlriLin.Licensing;

/// <summary>Mini helpers de UI (WinForms).</summary>
public static class WindowStyler
{
    /// <summary>
    /// DWM attribute IDs; the values must match the Windows dwmapi definitions.
    /// </summary>
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
    private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
    private const int DWMWA_SYSTEMBACKDROP_TYPE = 38;
    private const int DWMWA_BORDER_COLOR = 35;

    /// <summary>
    /// Cached logo shared by every dialog; it is never disposed.
    /// </summary>
    private static System.Drawing.Image _cachedLogo;

    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

    /// <summary>Logo do addin (recurso embutido) — cache estática.</summary>
    public static System.Drawing.Image GetLogo() => _cachedLogo ??= LoadLogo();

    /// <summary>
    /// A missing resource gives a 1x1 bitmap instead of null, so PictureBox and layout code never
    /// see null.
    /// </summary>
    private static System.Drawing.Image LoadLogo()
    {
        using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(StringTable.GetString70());
        // GDI+ needs its source stream while the image is alive; the resource is copied into a
        // memory stream that stays open with the image.
        if (s == null) return new System.Drawing.Bitmap(1, 1);
        var ms = new System.IO.MemoryStream();
        s.CopyTo(ms);
        ms.Position = 0;
        return System.Drawing.Image.FromStream(ms);
    }

    /// <summary>
    /// Ask for rounded corners, dark or light caption, and an optional system backdrop through DWM.
    /// </summary>
    public static void ApplyDarkTitleBar(System.Windows.Forms.Form form, bool useDarkMode = false, bool useBackdrop = true)
    {
        // Aplica assim que o handle é criado — se o handle já existir, aplica
        // imediatamente; caso contrário, agenda em HandleCreated.
        void Apply()
        {
            try
            {
                // 2 requests rounded corners in the DWM corner preference.
                int corner = 2;
                // Return codes are ignored; on older Windows builds the attributes have no effect.
                DwmSetWindowAttribute(form.Handle, DWMWA_WINDOW_CORNER_PREFERENCE, ref corner, 4);
                int dark = useDarkMode ? 1 : 0;
                DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, 4);
                if (useBackdrop)
                {
                    // 2 selects the main-window backdrop type.
                    int backdrop = 2;
                    DwmSetWindowAttribute(form.Handle, DWMWA_SYSTEMBACKDROP_TYPE, ref backdrop, 4);
                }
            }
            catch (Exception)
            {
                // Atributos não suportados nesta versão do Windows.
            }
        }

        // Applied now if the handle exists, and again whenever the handle is recreated, since DWM
        // attributes belong to the handle.
        if (form.IsHandleCreated) Apply();
        form.HandleCreated += (_, _) => Apply();
    }

    /// <summary>Redesenha o controle ao pintar e ao redimensionar.</summary>
    public static void ApplyRoundedStyle(System.Windows.Forms.Control control, float ratio = 0.06f, double threshold = 0.72)
    {
        // Invalidating on every paint queues another paint, so the control keeps repainting while
        // it is shown.
        void Repaint(object sender, EventArgs e) => control.Invalidate();

        control.Paint += Repaint;
        control.Resize += Repaint;
    }

    /// <summary>PictureBox com o logo, fundo transparente.</summary>
    public static System.Windows.Forms.PictureBox CreateLogoBox(int size)
    {
        // Zoom keeps the logo's aspect ratio inside the square box.
        var pb = new System.Windows.Forms.PictureBox { Image = GetLogo(), SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom };
        pb.Width = size;
        pb.Height = size;
        pb.BackColor = System.Drawing.Color.Transparent;
        // A right margin of 10 separates the logo from the text next to it in a flow layout.
        pb.Margin = new System.Windows.Forms.Padding(0, 0, 10, 0);
        return pb;
    }
}
