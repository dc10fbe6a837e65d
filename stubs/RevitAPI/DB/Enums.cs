// Stand-in for the host API (Autodesk.Revit.DB): the enumerations the add-in uses.
// Built-in category and parameter values are the stand-in's own; the add-in's raw numeric casts
// stay distinct from the named values.
namespace Autodesk.Revit.DB;

public enum BuiltInCategory
{
    OST_Rooms = -2100001, OST_Lines, OST_Grids, OST_Levels, OST_Cameras, OST_SectionBox, OST_Sheets, OST_Views,
    OST_PipingSystem, OST_DuctSystem, OST_ElectricalCircuit, OST_SwitchSystem, OST_MEPAnalyticalAirLoop,
    OST_RoomSeparationLines, OST_MEPSpaceSeparationLines, OST_AreaSchemeLines, OST_SketchLines, OST_HVAC_Zones,
    OST_MEPSpaces, OST_Areas, OST_ProjectInformation, OST_RvtLinks, OST_VolumeOfInterest, OST_Materials,
    OST_TextNotes, OST_GenericAnnotation, OST_Dimensions, OST_CLines, OST_DetailComponents, OST_RasterImages,
    OST_SpotElevations, OST_RevisionClouds, OST_TitleBlocks, OST_Conduit, OST_CableTray, OST_FlexPipeCurves,
    OST_PipeCurves, OST_FlexDuctCurves, OST_DuctCurves,
    OST_PipeFitting, OST_DuctFitting, OST_ConduitFitting, OST_CableTrayFitting,
}

public enum BuiltInParameter
{
    INVALID = -1,
    ROOM_NUMBER = -1100001, ROOM_NAME, RBS_START_LEVEL_PARAM, RBS_CURVE_WIDTH_PARAM, RBS_CURVE_HEIGHT_PARAM,
    RBS_CURVE_DIAMETER_PARAM, SYMBOL_FAMILY_NAME_PARAM, SYMBOL_NAME_PARAM, RBS_SYSTEM_NAME_PARAM, FAMILY_LEVEL_PARAM,
    SCHEDULE_LEVEL_PARAM, ROOM_AREA, ALL_MODEL_TYPE_NAME, ELEM_PARTITION_PARAM, LEVEL_IS_BUILDING_STORY,
    INSTANCE_FREE_HOST_PARAM, SHEET_WIDTH, SHEET_HEIGHT,
    SHEET_CURRENT_REVISION,
    WALL_BASE_CONSTRAINT, WALL_BASE_OFFSET, INSTANCE_ELEVATION_PARAM, RBS_OFFSET_PARAM, INSTANCE_REFERENCE_LEVEL_PARAM, LEVEL_PARAM,
    RBS_CALCULATED_SIZE,
}

public enum StorageType { None, Integer, Double, String, ElementId }

public enum CategoryType { Invalid, Model, Annotation, Internal }

public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, ProjectBrowser, Legend, SystemBrowser, Section, Internal }

public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Elevation, Section, Sheet, Legend }

public enum ImportPlacement { Origin, Centered, Shared, Site }

public enum FamilyPlacementType { OneLevelBased, ViewBased, CurveBasedDetail }

/// <summary>
/// Only user worksets here; the host also has family, standard, view and other kinds.
/// </summary>
public enum WorksetKind { UserWorkset }

public enum ConnectorType { Invalid, End, Curve }

public enum ConnectorProfileType { Invalid = -1, Round, Rectangular, Oval }

public enum AttachmentType { Attachment, Overlay }

public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }

public enum ImageTypeSource { Import, Link }

public enum FailureSeverity { None, Warning, Error }

/// <summary>
/// Only Continue here; the host also has ProceedWithCommit, ProceedWithRollBack and
/// WaitForUserInput.
/// </summary>
public enum FailureProcessingResult { Continue }

public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

/// <summary>
/// No members here, while the host's enum names its link load outcomes.
/// </summary>
public enum LinkLoadResultType { }

public enum LinkedFileStatus { Loaded, NotFound, Unloaded }
