/*
 * Checks the licensing client against a local server whose base URL is set in an environment
 * variable before each test. A refused request must surface as an exception, and sign-out must
 * still clear the saved session.
 */
using AlriLin.Licensing;
using App.Text;
using LicenseServer;
using static App.Tests.CommandHarness;

namespace App.Tests;

public class LicensingTests
{
    private static RefusingServer StartStandIn()
    {
        var server = new RefusingServer();
        // The variable is set for the whole process and is not reset afterwards, so later code in
        // the process sees the same URL.
        Environment.SetEnvironmentVariable(StringTable.GetString50(), server.BaseUrl);
        return server;
    }

    [Fact]
    public void RequestLoginCode_GetsTheServiceRefusalWithStatusAndErrorCode()
    {
        using var server = StartStandIn();

        var ex = Assert.Throws<LicenseApiException>(() => LicenseApiClient.RequestLoginCode("ana@example.test"));

        // The exception carries the HTTP status, the service's error code and a message containing
        // a fixed text.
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

        // Presses the dialog's sign-out button once it is open; a dialog still open after that is noted and closed.
        bool stayed = false;
        Drive(() => { DialogHandlers.Show(new LicenseStatus(), new SavedLogin { Token = "session-token" }); return 0; }, null,
            f => f.AcceptButton, _ => { stayed = true; return null; });

        Assert.False(stayed);
        // The saved session file is deleted even though the service refused the sign-out.
        Assert.False(File.Exists(path));
    }
}
