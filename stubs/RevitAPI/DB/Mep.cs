// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// MEP curves, family MEP models, connectors and systems. A connector names the system it belongs
// to; an electrical circuit lists its loads in Elements.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType { End = 1, Curve = 2, Physical = 19, Logical = 64 }

    public enum Domain { DomainUndefined = 0, DomainHvac, DomainPiping, DomainElectrical, DomainCableTrayConduit }

    public enum MEPSystemClassification
    {
        UndefinedSystemClassification = 0,
        SupplyAir,
        ReturnAir,
        ExhaustAir,
        OtherAir,
        SupplyHydronic,
        ReturnHydronic,
        DataCircuit,
        PowerCircuit,
        Telephone,
        Security,
        FireAlarm,
        NurseCall,
        Controls,
        Communication,
        CondensateDrain,
        Sanitary,
        Vent,
        Storm,
        DomesticHotWater,
        DomesticColdWater,
        Recirculation,
        OtherPipe,
        FireProtectWet,
        FireProtectDry,
        FireProtectPreaction,
        FireProtectOther,
        SwitchTopology,
        Fitting,
        Global,
        PowerBalanced,
        PowerUnBalanced,
        CableTrayConduit
    }

    /// <summary>A pipe, duct, cable tray or conduit run.</summary>
    public class MEPCurve : Element
    {
        /// <summary>
        /// In Revit both properties are read-only and filled by the model. Here they are settable,
        /// so a model can be built by hand.
        /// </summary>
        public ConnectorManager ConnectorManager { get; set; } = new();
        public MEPSystem MEPSystem { get; set; }
    }

    /// <summary>The MEP part of a family instance (FamilyInstance.MEPModel).</summary>
    public class MEPModel
    {
        /// <summary>
        /// Settable and possibly null here, unlike Revit, where the MEP model exposes its connector
        /// manager read-only.
        /// </summary>
        public ConnectorManager ConnectorManager { get; set; }

        /// <summary>The electrical systems its connectors belong to.</summary>
        public ISet<ElectricalSystem> GetElectricalSystems()
            => (ConnectorManager?.Connectors ?? Enumerable.Empty<Connector>()).Select(c => c.MEPSystem).OfType<ElectricalSystem>().ToHashSet();
    }

    public class ConnectorManager
    {
        public ConnectorSet Connectors { get; } = new();
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> _connectors = new();

        public void Add(Connector connector) => _connectors.Add(connector);

        public IEnumerator<Connector> GetEnumerator() => _connectors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Connector
    {
        /// <summary>
        /// Revit fills all of these from the model and exposes IsConnected, MEPSystem and the
        /// system types read-only. Here each is a plain settable property with no link between
        /// them.
        /// </summary>
        public int Id { get; set; }
        public Domain Domain { get; set; }
        public ConnectorType ConnectorType { get; set; }
        public bool IsConnected { get; set; }
        public MEPSystem MEPSystem { get; set; }
        public PipeSystemType PipeSystemType { get; set; }
        public DuctSystemType DuctSystemType { get; set; }
    }

    public class MEPSystem : Element
    {
    }

    public class MEPSystemType : ElementType
    {
        public MEPSystemClassification SystemClassification { get; set; }
    }

    public class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> _elements = new();

        public void Add(Element element) => _elements.Add(element);

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType
    {
        UndefinedSystemType = 0,
        SupplyHydronic,
        ReturnHydronic,
        Sanitary,
        Vent,
        DomesticHotWater,
        DomesticColdWater,
        OtherPipe,
        FireProtectWet,
        FireProtectDry,
        FireProtectPreaction,
        FireProtectOther,
        Fitting,
        Global
    }

    public class Pipe : MEPCurve
    {
    }

    public class PipingSystem : MEPSystem
    {
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType = 0, SupplyAir, ReturnAir, ExhaustAir, OtherAir, Fitting, Global }

    public class MechanicalSystem : MEPSystem
    {
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType
    {
        UndefinedSystemType = 0,
        Data,
        PowerCircuit,
        Telephone,
        Security,
        FireAlarm,
        NurseCall,
        Controls,
        Communication,
        PowerBalanced,
        PowerUnBalanced
    }

    /// <summary>A circuit; Elements are its loads.</summary>
    public class ElectricalSystem : MEPSystem
    {
        public ElementSet Elements { get; } = new();
        public ElectricalSystemType SystemType { get; set; }
    }
}
