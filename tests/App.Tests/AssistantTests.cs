using System.Text.Json.Nodes;
using System.Windows.Forms;
using AlriLin.Core;
using AlriLin.Revit.VoiceAssistant;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ChatService;
using static App.Tests.CommandHarness;

namespace App.Tests;

/// <summary>The assistant's window against the chat service stand-in.</summary>
public class AssistantTests
{
    /// <summary>Room 101 (0..10 x 0..10 x 0..3 ft) holding desk 2.</summary>
    private static UIApplication Host(out Document doc)
    {
        // ChatHistory is keyed by this title, so a new Guid gives each run an empty history.
        doc = new Document("Assistant test " + Guid.NewGuid().ToString("N"));
        var room = new Room { Id = new ElementId(1), Category = new Category(BuiltInCategory.OST_Rooms, "Rooms"),
            BoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(10, 10, 3) } };
        // The number "101" is what the space tool's "=101" query in the tool test matches.
        room.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.ROOM_NUMBER, "Number"), StorageType.String, "101"));
        doc.Add(room);
        doc.Add(new FamilyInstance { Id = new ElementId(2), Name = "Desk", Category = new Category((BuiltInCategory)(-2000080), "Furniture"),
            Location = new LocationPoint(new XYZ(5, 5, 0)), BoundingBox = new BoundingBoxXYZ { Min = new XYZ(4, 4, 0), Max = new XYZ(6, 6, 1) } });
        return CommandHarness.Host(doc);
    }

    /// <summary>Presses the assistant's button with the client pointed at the stand-in; returns the window it opened.</summary>
    private static AssistantForm Open(UIApplication app, ChatServer chat)
    {
        Environment.SetEnvironmentVariable(StringTable.ChatServiceUrlVariable(), chat.Url);
        string message = null;
        Assert.Equal(Result.Succeeded, new AssistantCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet()));
        // Single fails if no window opened, or more than one did.
        return Application.OpenForms.OfType<AssistantForm>().Single();
    }

    /// <summary>Types the text and presses Send.</summary>
    private static void Send(Form form, string text)
    {
        All(form).OfType<TextBox>().Single().Text = text;
        All(form).OfType<Button>().Single(b => b.Text == StringTable.SendButtonText()).PerformClick();
    }

    /// <summary>The saved history once the service has answered in text, idling the host meanwhile.</summary>
    private static List<JsonNode> Answered(UIApplication app, Form form, string session)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (DateTime.UtcNow < deadline)
        {
            Application.DoEvents();
            // Idle turns are raised as the host loop does, so work the add-in leaves for the host
            // can run while the test waits.
            app.RaiseIdling();
            var messages = new ChatHistory(session).GetMessages().ToList();
            // An assistant message that only asks for a tool has no content here. The wait
            // therefore goes on past it until the text answer that follows the tool result.
            if (messages.Count > 0 && (string)messages.Last()["role"] == "assistant" && messages.Last()["content"] != null) return messages;
            Thread.Sleep(10);
        }
        // The window's labels go into the message, so a timeout shows the status the window
        // reached.
        throw new TimeoutException(string.Join(" | ", All(form).OfType<Label>().Select(l => l.Text)));
    }

    private static string[] Roles(List<JsonNode> messages) => messages.Select(m => (string)m["role"]).ToArray();

    [Fact]
    public void Button_OpensWindow_TypedMessageIsAnsweredAndKept_SecondPressCloses()
    {
        using var chat = new ChatServer();
        var app = Host(out var doc);
        WithKey("user-key", () =>
        {
            try
            {
                var form = Open(app, chat);
                Send(form, "hello 42");
                var messages = Answered(app, form, doc.Title);
                Assert.Equal(new[] { "user", "assistant" }, Roles(messages));
                Assert.Contains("hello 42", (string)messages[1]["content"]);

                string message = null;
                // A second press of the same button closes the open window instead of opening
                // another.
                new AssistantCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet());
                Assert.Empty(Application.OpenForms.OfType<AssistantForm>());
            }
            finally
            {
                // Under Mono the closed window leaves messages that would end the next modal dialog at once.
                AssistantCommand.CloseBadge();
                Application.DoEvents();
                new ChatHistory(doc.Title).Clear();
            }
        });
    }

    [Fact]
    public void MessageNamingTool_ToolRunsInHost_AndItsResultGoesBackToTheService()
    {
        using var chat = new ChatServer();
        var app = Host(out var doc);
        // The bridge gets the host app so the requested tool runs there, and it is detached in the
        // finally block.
        ExternalRequestBridge.Initialize(app);
        WithKey("user-key", () =>
        {
            try
            {
                var form = Open(app, chat);
                Send(form, StringTable.SpaceToolName() + " " + StringTable.SpaceKey() + "=101");
                var messages = Answered(app, form, doc.Title);
                Assert.Equal(new[] { "user", "assistant", "tool", "assistant" }, Roles(messages));
                string result = (string)messages[2]["content"];
                // The tool result lists only element 2: the desk, whose box of 4..6 ft lies inside
                // room 101's box of 0..10 ft.
                Assert.Equal(new long[] { 2 }, JsonNode.Parse(result)[StringTable.ElementsKey()].AsArray().Select(e => (long)e[StringTable.IdKey()]));
                // The final answer quotes the tool result back.
                Assert.Contains(result, (string)messages[3]["content"]);
            }
            finally
            {
                // Under Mono the closed window leaves messages that would end the next modal dialog at once.
                AssistantCommand.CloseBadge();
                Application.DoEvents();
                ExternalRequestBridge.Detach();
                new ChatHistory(doc.Title).Clear();
            }
        });
    }

    [Fact]
    public void SendWithoutKey_ShowsTheMessageAndOpensTheSettings_AsksNothing()
    {
        using var chat = new ChatServer();
        var app = Host(out var doc);
        // An empty key makes Send stop before anything goes to the service.
        WithKey("", () =>
        {
            try
            {
                var form = Open(app, chat);
                // The settings dialog is noted and closed once it is open.
                string settings = null;
                // The handler returns null, and Drive returns once the settings dialog has been
                // seen and closed.
                Drive(() => { Send(form, "hello"); return 0; }, null, f => { settings = f.Text; return null; });

                Assert.Equal(StringTable.SettingsText(), settings);
                Assert.Contains(All(form).OfType<Label>(), l => l.Text == StringTable.MissingKeyMessage());
                // Nothing reached the history, and closing the settings without entering anything
                // leaves the key store empty.
                Assert.False(new ChatHistory(doc.Title).HasMessages());
                Assert.False(new KeyStore().HasKey());
            }
            finally
            {
                // Under Mono the closed window leaves messages that would end the next modal dialog at once.
                AssistantCommand.CloseBadge();
                Application.DoEvents();
            }
        });
    }
}
