// Stand-in for the CAD host: reads a small JSON model file into a document of the host API
// stand-in. Each element names its class; other keys set the members of the same name.
using System.Reflection;
using System.Text.Json;
using Autodesk.Revit.DB;

namespace RevitHost;

internal static class ModelFile
{
    private static readonly Dictionary<long, Category> Categories = new Dictionary<long, Category>();
    private static readonly Dictionary<string, Definition> Definitions = new Dictionary<string, Definition>();

    public static Document Load(string path)
    {
        using JsonDocument json = JsonDocument.Parse(File.ReadAllText(path));
        return Read(json.RootElement);
    }

    public static int Count(Document document) => new FilteredElementCollector(document).Count();

    public static string Describe(Element e) =>
        $"{e.Id} {e.GetType().Name} [{e.Category?.Name}] '{e.Name}'" +
        (e.LevelId != ElementId.InvalidElementId ? $" level {e.LevelId}" : "") +
        (e.Document.IsWorkshared && e.WorksetId.IntegerValue != 0 ? $" workset {e.WorksetId.IntegerValue}" : "") +
        string.Concat(e.Parameters.Where(p => p.HasValue).Select(p => $" {p.Definition.Name}={p.AsValueString()}"));

    private static Document Read(JsonElement model)
    {
        var document = new Document(Text(model, "title"), Text(model, "path"));
        if (model.TryGetProperty("workshared", out JsonElement shared)) document.IsWorkshared = shared.GetBoolean();
        if (model.TryGetProperty("worksets", out JsonElement worksets))
            foreach (JsonElement w in worksets.EnumerateArray())
                document.AddWorkset(new Workset(w.GetProperty("id").GetInt32(), Text(w, "name")));

        var connections = new List<(Connector, long, int)>();
        var elements = new List<Element>();
        foreach (JsonElement item in model.GetProperty("elements").EnumerateArray())
        {
            Type type = typeof(Element).Assembly.GetTypes().First(t => t.Name == Text(item, "class") && typeof(Element).IsAssignableFrom(t));
            var element = (Element)Activator.CreateInstance(type);
            foreach (JsonProperty p in item.EnumerateObject())
                Set(element, p, connections);
            elements.Add(element);
        }
        // Connections are made before the elements join the document: there, connecting is a change
        // that needs a transaction.
        foreach ((Connector connector, long owner, int index) in connections)
            connector.ConnectTo(Connectors(elements.First(e => e.Id.Value == owner)).Connectors.ElementAt(index));
        foreach (Element element in elements)
            document.Add(element);

        if (model.TryGetProperty("activeView", out JsonElement view))
            document.ActiveView = (View)document.GetElement(new ElementId(view.GetInt64()));
        return document;
    }

    private static void Set(Element element, JsonProperty p, List<(Connector, long, int)> connections)
    {
        JsonElement v = p.Value;
        switch (p.Name)
        {
            case "class": return;
            case "id": element.Id = new ElementId(v.GetInt64()); return;
            case "level": element.LevelId = new ElementId(v.GetInt64()); return;
            case "type": element.TypeId = new ElementId(v.GetInt64()); return;
            case "point": element.Location = new LocationPoint(Point(v)); return;
            case "curve": element.Location = new LocationCurve(Line.CreateBound(Point(v[0]), Point(v[1]))); return;
            case "box": element.BoundingBox = new BoundingBoxXYZ { Min = Point(v[0]), Max = Point(v[1]) }; return;
            case "solid": element.Geometry.Add(new Solid(Point(v[0]), Point(v[1]))); return;
            case "taggedIds" when element is IndependentTag tag:
                foreach (JsonElement id in v.EnumerateArray()) tag.TaggedIds.Add(new ElementId(id.GetInt64()));
                return;
            case "references" when element is Dimension dimension:
                // A reference holds only the id of the element it points at.
                foreach (JsonElement id in v.EnumerateArray()) dimension.References.Append(new Reference(new Element { Id = new ElementId(id.GetInt64()) }));
                return;
            case "params":
                foreach (JsonProperty param in v.EnumerateObject())
                    element.Parameters.Insert(Parameter(param));
                return;
            case "connectors":
                foreach (JsonElement c in v.EnumerateArray())
                {
                    Connector connector = Connectors(element).Add(
                        (ConnectorProfileType)Enum.Parse(typeof(ConnectorProfileType), Text(c, "shape")), Point(c.GetProperty("origin")), Point(c.GetProperty("dir")),
                        Number(c, "width"), Number(c, "height"), Number(c, "radius"));
                    if (c.TryGetProperty("to", out JsonElement to)) connections.Add((connector, to[0].GetInt64(), to[1].GetInt32()));
                }
                return;
        }

        PropertyInfo property = element.GetType().GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
            ?? throw new InvalidDataException($"{element.GetType().Name} has no member '{p.Name}'.");
        property.SetValue(element, Convert(property.PropertyType, v));
    }

    private static object Convert(Type type, JsonElement v)
    {
        if (type == typeof(string)) return v.GetString();
        if (type == typeof(double)) return v.GetDouble();
        if (type == typeof(int)) return v.GetInt32();
        if (type == typeof(bool)) return v.GetBoolean();
        if (type.IsEnum) return Enum.Parse(type, v.GetString());
        if (type == typeof(ElementId)) return new ElementId(v.GetInt64());
        if (type == typeof(WorksetId)) return new WorksetId(v.GetInt32());
        if (type == typeof(XYZ)) return Point(v);
        if (type == typeof(Category)) return Category(v);
        if (type == typeof(BoundingBoxXYZ)) return new BoundingBoxXYZ { Min = Point(v[0]), Max = Point(v[1]) };
        if (type == typeof(Outline)) return new Outline(Point(v[0]), Point(v[1]));
        if (type == typeof(Transform)) return Transform.CreateTranslation(Point(v));
        if (type == typeof(Document)) return Read(v);
        if (type == typeof(ExternalFileReference))
            return new ExternalFileReference(Text(v, "path"), (LinkedFileStatus)Enum.Parse(typeof(LinkedFileStatus), Text(v, "status")));
        throw new InvalidDataException($"No reader for {type.Name}.");
    }

    /// <summary>A category by built-in name ("OST_Rooms"), or {"id": -2000011, "name": "Walls"}.</summary>
    private static Category Category(JsonElement v)
    {
        var bic = v.ValueKind == JsonValueKind.String
            ? (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), v.GetString())
            : (BuiltInCategory)v.GetProperty("id").GetInt64();
        if (!Categories.TryGetValue((long)bic, out Category category))
        {
            // The name is the enum name less "OST_", so OST_PipeCurves is called "PipeCurves",
            // where Revit calls that category "Pipes".
            string name = v.ValueKind == JsonValueKind.String ? v.GetString().Substring(4) : Text(v, "name");
            // A category given by enum name is always Model here, even OST_TextNotes or
            // OST_Dimensions, which are annotation categories in Revit.
            var kind = v.ValueKind == JsonValueKind.Object && v.TryGetProperty("annotation", out _) ? CategoryType.Annotation : CategoryType.Model;
            category = new Category(bic, name, kind) { AllowsBoundParameters = kind == CategoryType.Model };
            Categories[(long)bic] = category;
        }
        return category;
    }

    /// <summary>A text value is a string parameter, a number a double (feet), {"int": n} an integer, {"id": n} an element id.</summary>
    private static Parameter Parameter(JsonProperty p)
    {
        if (!Definitions.TryGetValue(p.Name, out Definition definition))
        {
            definition = Enum.TryParse(p.Name, out BuiltInParameter bip) ? new Definition(bip, p.Name) : new Definition(p.Name);
            Definitions[p.Name] = definition;
        }
        JsonElement v = p.Value;
        if (v.ValueKind == JsonValueKind.String) return new Parameter(definition, StorageType.String, v.GetString());
        // Storage follows the JSON value, not the parameter, while in Revit each built-in
        // parameter has one fixed storage type.
        if (v.ValueKind == JsonValueKind.Number) return new Parameter(definition, StorageType.Double, v.GetDouble());
        if (v.TryGetProperty("int", out JsonElement i)) return new Parameter(definition, StorageType.Integer, i.GetInt32());
        return new Parameter(definition, StorageType.ElementId, new ElementId(v.GetProperty("id").GetInt64()));
    }

    private static ConnectorManager Connectors(Element element) => element switch
    {
        MEPCurve curve => curve.ConnectorManager,
        FamilyInstance instance => (instance.MEPModel ??= new MEPModel(instance)).ConnectorManager,
        _ => throw new InvalidDataException($"{element.GetType().Name} has no connectors.")
    };

    private static XYZ Point(JsonElement v) => new XYZ(v[0].GetDouble(), v[1].GetDouble(), v[2].GetDouble());
    private static double Number(JsonElement v, string name) => v.TryGetProperty(name, out JsonElement n) ? n.GetDouble() : 0;
    private static string Text(JsonElement v, string name) => v.TryGetProperty(name, out JsonElement t) ? t.GetString() : "";
}
