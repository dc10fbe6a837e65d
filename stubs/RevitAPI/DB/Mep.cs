// Stand-in for the host API (Autodesk.Revit.DB, .Mechanical): MEP curves, family MEP models and
// their connectors, held in memory. Connecting two connectors links them both ways.
namespace Autodesk.Revit.DB
{
    public class MEPCurve : Element
    {
        public MEPCurve() { ConnectorManager = new ConnectorManager(this); }
        public ConnectorManager ConnectorManager { get; }
    }

    public class MEPModel
    {
        public MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
        public ConnectorManager ConnectorManager { get; }
    }

    public class ConnectorManager
    {
        private readonly Element _owner;
        internal ConnectorManager(Element owner) { _owner = owner; }
        public ConnectorSet Connectors { get; } = new ConnectorSet();

        /// <summary>
        /// The host's ConnectorManager has no such method, as an element's connectors come from its
        /// family or curve; here each new connector's Id is the number of connectors already held,
        /// so they run 0, 1, 2.
        /// </summary>
        public Connector Add(ConnectorProfileType shape, XYZ origin, XYZ direction, double width = 0, double height = 0, double radius = 0)
        {
            var connector = new Connector(_owner, Connectors.Size, shape, origin, direction, width, height, radius);
            Connectors.Insert(connector);
            return connector;
        }
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> _list = new List<Connector>();
        public int Size => _list.Count;
        public void Insert(Connector connector) { if (!_list.Contains(connector)) _list.Add(connector); }
        internal void Remove(Connector connector) => _list.Remove(connector);
        public IEnumerator<Connector> GetEnumerator() => _list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A connector of a given profile at a point; its coordinate system's Z axis points out of the element.</summary>
    public class Connector
    {
        private readonly double _width, _height, _radius;
        private readonly ConnectorSet _refs = new ConnectorSet();

        internal Connector(Element owner, int id, ConnectorProfileType shape, XYZ origin, XYZ direction, double width, double height, double radius)
        {
            Owner = owner; Id = id; Shape = shape; Origin = origin;
            _width = width; _height = height; _radius = radius;
            XYZ z = direction.Normalize();
            XYZ x = Math.Abs(z.Z) < 0.9 ? new XYZ(-z.Y, z.X, 0).Normalize() : XYZ.BasisX;
            XYZ y = z.CrossProduct(x);
            CoordinateSystem = Transform.CreateTranslation(origin);
            CoordinateSystem.BasisX = x; CoordinateSystem.BasisY = y; CoordinateSystem.BasisZ = z;
        }

        public Element Owner { get; }
        public int Id { get; }
        public ConnectorProfileType Shape { get; }
        public ConnectorType ConnectorType { get; set; } = ConnectorType.End;
        public XYZ Origin { get; }
        public Transform CoordinateSystem { get; }
        public double Width => Shape != ConnectorProfileType.Round ? _width : throw new InvalidOperationException("A round connector has no width.");
        public double Height => Shape != ConnectorProfileType.Round ? _height : throw new InvalidOperationException("A round connector has no height.");
        public double Radius => Shape == ConnectorProfileType.Round ? _radius : throw new InvalidOperationException("Only a round connector has a radius.");
        public bool IsConnected => _refs.Size > 0;
        public ConnectorSet AllRefs => _refs;

        /// <summary>In a document, connecting is a change of the model: it needs the open transaction and is undone on roll-back.</summary>
        public void ConnectTo(Connector other)
        {
            Owner.Document?.Modify($"connected {Owner.Id} connector {Id} to {other.Owner.Id} connector {other.Id}", () =>
            {
                _refs.Remove(other);
                other._refs.Remove(this);
            });
            _refs.Insert(other);
            other._refs.Insert(this);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        /// <summary>
        /// Read-only here, whereas the host's Duct.DuctType can also be set to change the duct's
        /// type.
        /// </summary>
        public DuctType DuctType => Document?.GetElement(TypeId) as DuctType;
    }

    public class FlexDuct : MEPCurve
    {
        public FlexDuctType FlexDuctType => Document?.GetElement(TypeId) as FlexDuctType;
    }

    public class DuctType : ElementType
    {
        /// <summary>
        /// Settable here, while the host's DuctType.Shape can only be read.
        /// </summary>
        public ConnectorProfileType Shape { get; set; }
    }

    public class FlexDuctType : ElementType
    {
        public ConnectorProfileType Shape { get; set; }
    }
}
