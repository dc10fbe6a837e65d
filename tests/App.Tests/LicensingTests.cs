using System.Windows.Forms;
using AlriLin.Licensing;
using App.Text;
using LicenseServer;

namespace App.Tests;

public class LicensingTests
{
    private static RefusingServer StartStandIn()
    {
        var server = new RefusingServer();
        Environment.SetEnvironmentVariable(StringTable.GetString50(), server.BaseUrl);
        return server;
    }

    [Fact]
    public void RequestLoginCode_GetsTheServiceRefusalWithStatusAndErrorCode()
    {
        using var server = StartStandIn();

        var ex = Assert.Throws<LicenseApiException>(() => LicenseApiClient.RequestLoginCode("ana@example.test"));

        Assert.Equal(401, ex.GetStatusCode());
        Assert.Equal("not_authorized", ex.GetDetail());
        Assert.Contains(StringTable.GetString43(), ex.Message);
    }

    [Fact]
    public void SignOut_ClearsTheSavedSessionThoughTheServiceRefuses()
    {
        using var server = StartStandIn();
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.GetString25(), StringTable.GetString71());
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "session");

        // Presses the dialog's sign-out button once it is open; closes it on a later tick if that failed.
        int ticks = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            var form = Application.OpenForms[Application.OpenForms.Count - 1];
            if (ticks++ == 0) form.AcceptButton.PerformClick(); else form.Close();
        };
        timer.Start();
        DialogHandlers.Show(new LicenseStatus(), new SavedLogin { Token = "session-token" });

        Assert.Equal(1, ticks);
        Assert.False(File.Exists(path));
    }
}
