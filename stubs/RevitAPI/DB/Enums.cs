// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// Only the enum members the add-in names (in code or in checkset text) are declared. Values are the
// stand-in's own, except that built-in categories and parameters are negative like Revit's and
// INVALID is -1; a category's id equals its BuiltInCategory value.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_CableTray = -2000100,
        OST_CableTrayFitting = -2000101,
        OST_Casework = -2000102,
        OST_Ceilings = -2000103,
        OST_CommunicationDevices = -2000104,
        OST_Conduit = -2000105,
        OST_ConduitFitting = -2000106,
        OST_CurtainWallMullions = -2000107,
        OST_CurtainWallPanels = -2000108,
        OST_DataDevices = -2000109,
        OST_Doors = -2000110,
        OST_DuctAccessory = -2000111,
        OST_DuctCurves = -2000112,
        OST_DuctFitting = -2000113,
        OST_DuctInsulations = -2000114,
        OST_DuctTerminal = -2000115,
        OST_ElectricalEquipment = -2000116,
        OST_ElectricalFixtures = -2000117,
        OST_FireAlarmDevices = -2000118,
        OST_FlexDuctCurves = -2000119,
        OST_FlexPipeCurves = -2000120,
        OST_Floors = -2000121,
        OST_Furniture = -2000122,
        OST_GenericModel = -2000123,
        OST_LightingDevices = -2000124,
        OST_LightingFixtures = -2000125,
        OST_MEPSpaces = -2000126,
        OST_MechanicalEquipment = -2000127,
        OST_NurseCallDevices = -2000128,
        OST_Parking = -2000129,
        OST_PipeAccessory = -2000130,
        OST_PipeCurves = -2000131,
        OST_PipeFitting = -2000132,
        OST_PipeInsulations = -2000133,
        OST_PlumbingFixtures = -2000134,
        OST_Railings = -2000135,
        OST_Ramps = -2000136,
        OST_Roofs = -2000137,
        OST_Rooms = -2000138,
        OST_SecurityDevices = -2000139,
        OST_Sprinklers = -2000140,
        OST_Stairs = -2000141,
        OST_StructConnections = -2000142,
        OST_StructuralColumns = -2000143,
        OST_StructuralFoundation = -2000144,
        OST_StructuralFraming = -2000145,
        OST_TelephoneDevices = -2000146,
        /// <summary>
        /// OST_Walls is -2000147 in this stub, while in Revit it is -2000011, so a category stored
        /// by its number rather than its name does not carry over between the two.
        /// </summary>
        OST_Walls = -2000147,
        OST_Windows = -2000148,
        OST_Wire = -2000149
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        INSTANCE_FREE_HOST_PARAM = -1000100,
        FAMILY_HOST_LEVEL_PARAM = -1000101,
        WALL_BASE_CONSTRAINT = -1000102,
        ROOM_LEVEL_ID = -1000103,
        SPACE_LEVEL_ID = -1000104,
        ALL_MODEL_FAMILY_NAME = -1000105,
        DOOR_IS_EXTERNAL = -1000106,
        HOST_AREA_COMPUTED = -1000107,
        ROOM_AREA = -1000108,
        HOST_VOLUME_COMPUTED = -1000109,
        ROOM_VOLUME = -1000110,
        ROOM_NUMBER = -1000111,
        ROOM_NAME = -1000112,
        ALL_MODEL_MARK = -1000113,
        RBS_PIPE_DIAMETER_PARAM = -1000114,
        RBS_CURVE_DIAMETER_PARAM = -1000115,
        RBS_CURVE_WIDTH_PARAM = -1000116,
        RBS_CURVE_HEIGHT_PARAM = -1000117,
        RBS_PIPE_SLOPE = -1000118,
        RBS_SYSTEM_NAME_PARAM = -1000119,
        RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM = -1000120,
        WALL_HEIGHT_TYPE = -1000121,
        WALL_TOP_EXT_ATTACH_FLAG = -1000122,
        STRUCTURAL_MATERIAL_PARAM = -1000123,
        RBS_PIPING_SYSTEM_TYPE_PARAM = -1000124,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -1000125,
        PHASE_DEMOLISHED = -1000126
    }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    /// <summary>Revit spells the pressure loss report member "PresureLossReport".</summary>
    public enum ViewType
    {
        /// <summary>
        /// Here the members count up by one from Undefined (ThreeD is 5), while in Revit ThreeD is
        /// 4 and Section is 117; Revit also declares view types not listed here.
        /// </summary>
        Undefined = 0,
        FloorPlan,
        CeilingPlan,
        EngineeringPlan,
        AreaPlan,
        ThreeD,
        Section,
        Elevation,
        Detail,
        DraftingView,
        Legend,
        DrawingSheet,
        ProjectBrowser,
        SystemBrowser,
        Schedule,
        ColumnSchedule,
        PanelSchedule,
        Report,
        CostReport,
        LoadsReport,
        PresureLossReport
    }
}
