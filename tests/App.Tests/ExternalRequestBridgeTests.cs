/*
 * Checks the HTTP bridge that runs named tools against a Revit session, and two of those tools
 * called directly. Host builds the same document for each test: a room numbered 101 spanning 0..10
 * ft that holds only the desk (id 2), wall 3 just beyond the room's x edge, and wall 4 about 90 ft
 * away. The bridge test reads the port and token from the port file, posts JSON tool calls and
 * raises host Idling while it waits. The other tests call RevitHelpers.ExecuteTool without HTTP
 * and read element ids from the result.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace App.Tests;

public class ExternalRequestBridgeTests
{
    private static readonly Category Walls = new Category((BuiltInCategory)(-2000011), "Walls");
    private static readonly Category Furniture = new Category((BuiltInCategory)(-2000080), "Furniture");

    /// <summary>A room 0..10 x 0..10 x 0..3 (feet) holding a desk, a wall 2 ft outside it, and a wall far away.</summary>
    private static UIApplication Host(out Document doc)
    {
        doc = new Document("Bridge test");
        var room = new Room { Id = new ElementId(1), Name = "Office", Category = new Category(BuiltInCategory.OST_Rooms, "Rooms"),
            BoundingBox = Box(0, 0, 0, 10, 10, 3) };
        room.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.ROOM_NUMBER, "Number"), StorageType.String, "101"));
        doc.Add(room);
        doc.Add(new FamilyInstance { Id = new ElementId(2), Name = "Desk", Category = Furniture, Location = new LocationPoint(new XYZ(5, 5, 0)), BoundingBox = Box(4, 4, 0, 6, 6, 1) });
        doc.Add(new Wall { Id = new ElementId(3), Name = "Near", Category = Walls, BoundingBox = Box(12, 0, 0, 13, 10, 3) });
        doc.Add(new Wall { Id = new ElementId(4), Name = "Far", Category = Walls, BoundingBox = Box(100, 0, 0, 101, 10, 3) });
        return CommandHarness.Host(doc);
    }

    private static BoundingBoxXYZ Box(double x0, double y0, double z0, double x1, double y1, double z1) =>
        new BoundingBoxXYZ { Min = new XYZ(x0, y0, z0), Max = new XYZ(x1, y1, z1) };

    /// <summary>
    /// Expects the elements array to be present, so it is only used on answers that succeeded.
    /// </summary>
    private static long[] Ids(JsonNode result) =>
        result[StringTable.ElementsKey()].AsArray().Select(e => (long)e[StringTable.IdKey()]).ToArray();

    /// <summary>Posts a tool call to the bridge named by the port file, idling the host until the answer comes.</summary>
    private static (HttpStatusCode, JsonNode) Post(UIApplication app, string tool, JsonObject arguments, bool withToken = true)
    {
        // The port file is read on every call, so Initialize must run before the first Post.
        var portFile = JsonNode.Parse(File.ReadAllText(ExternalRequestBridge.GetPortFilePath()));
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + (int)portFile["port"] + "/")
        {
            Content = new StringContent(new JsonObject { ["name"] = tool, ["arguments"] = arguments }.ToJsonString(), Encoding.UTF8, "application/json")
        };
        // With withToken false the Authorization header is left off entirely, and the bridge
        // answers 401.
        if (withToken) request.Headers.Add("Authorization", "Bearer " + (string)portFile["token"]);
        var send = client.SendAsync(request);
        var deadline = DateTime.UtcNow.AddSeconds(20);
        // SendAsync runs on its own while this thread raises the host's Idling event every 5 ms,
        // so work the bridge leaves to idle callbacks can run and produce the answer. After 20 s
        // the loop stops, and send.Result then waits out the client's own 20 s timeout.
        while (!send.IsCompleted && DateTime.UtcNow < deadline)
        {
            app.RaiseIdling();
            Thread.Sleep(5);
        }
        var response = send.Result;
        return (response.StatusCode, JsonNode.Parse(response.Content.ReadAsStringAsync().Result));
    }

    [Fact]
    public void Bridge_RunsToolFromPortFileWithToken_RefusesOthers()
    {
        var app = Host(out _);
        ExternalRequestBridge.Initialize(app);
        try
        {
            Assert.True(ExternalRequestBridge.IsListenerActive());
            var (status, answer) = Post(app, StringTable.SpaceToolName(), new JsonObject { [StringTable.SpaceKey()] = "101" });
            Assert.Equal(HttpStatusCode.OK, status);
            // Room 101's box is 0..10 x 0..10 x 0..3, so only the desk (4..6) falls inside it;
            // both walls start at x 12 or beyond.
            Assert.Equal(new long[] { 2 }, Ids(answer["result"]));

            (status, answer) = Post(app, StringTable.SpaceToolName(), new JsonObject { [StringTable.SpaceKey()] = "101" }, withToken: false);
            Assert.Equal(HttpStatusCode.Unauthorized, status);
            Assert.Null(answer["result"]);

            (status, _) = Post(app, "no-such-tool", new JsonObject());
            Assert.Equal(HttpStatusCode.NotFound, status);
        }
        finally
        {
            // Detach runs in finally so that a failed assert still stops the listener; the check
            // after it expects the port file to be gone.
            ExternalRequestBridge.Detach();
        }
        Assert.False(File.Exists(ExternalRequestBridge.GetPortFilePath()));
    }

    [Fact]
    public void NearbyQuery_GrowsBoxByRadius_LeavesOutSources()
    {
        var app = Host(out _);
        JsonNode Nearby(long radiusMm) => RevitHelpers.ExecuteTool(app, StringTable.NearbyToolName(),
            new JsonObject { [StringTable.ElementIdsKey()] = new JsonArray(3L), [StringTable.RadiusKey()] = radiusMm });

        // Wall 3 is the source and is left out at every radius. At 1000 mm the grown box already
        // passes the room's edge at x 10 (2 ft, 609.6 mm away), yet the answer stays empty, so the
        // room is not counted.
        Assert.Empty(Ids(Nearby(0)));
        // The desk's box ends 6 ft (1829 mm) before the wall's: 1000 mm falls short, 2000 mm reaches it.
        Assert.Empty(Ids(Nearby(1000)));
        var wide = Nearby(2000);
        Assert.Equal(new long[] { 2 }, Ids(wide));
        // The count key agrees with the array: 1 for the desk. Wall 4, 87 ft past wall 3, stays
        // out.
        Assert.Equal(1, (int)wide[StringTable.CountKey()]);
    }

    [Fact]
    public void SpaceQuery_FindsLinkedRoomInHostCoordinates_AndRefusesUnknownNames()
    {
        var app = Host(out var doc);
        var linked = new Document("Architecture");
        var room = new Room { Id = new ElementId(1), Category = new Category(BuiltInCategory.OST_Rooms, "Rooms"), BoundingBox = Box(0, 0, 0, 10, 10, 3) };
        room.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.ROOM_NUMBER, "Number"), StorageType.String, "201"));
        linked.Add(room);
        // The link shifts its document 95 ft along x, so linked room 201's box 0..10 becomes
        // 95..105 in host coordinates. That range contains wall 4 (100..101) but not the desk or
        // wall 3.
        doc.Add(new RevitLinkInstance { Id = new ElementId(9), Name = "Architecture.rvt", LinkDocument = linked, TotalTransform = Transform.CreateTranslation(new XYZ(95, 0, 0)) });

        var result = RevitHelpers.ExecuteTool(app, StringTable.SpaceToolName(), new JsonObject { [StringTable.SpaceKey()] = "201" });
        Assert.Equal(new long[] { 4 }, Ids(result));
        // A room number found in neither document makes the tool throw ArgumentException instead
        // of returning an empty list.
        Assert.Throws<ArgumentException>(() => RevitHelpers.ExecuteTool(app, StringTable.SpaceToolName(), new JsonObject { [StringTable.SpaceKey()] = "999" }));
    }
}
