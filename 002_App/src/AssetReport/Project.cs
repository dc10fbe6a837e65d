/*
 * Models a set of project settings as a JSON-mapped object with string defaults, plus a small
 * issue record. Scalar settings are public properties bound to snake_case JSON names, while
 * several string lists sit in private fields reached through paired get and set methods.
 * CollectValidationIssues checks the required fields, the deliverables list and the stage range,
 * and returns one message per failure. FirstNonBlank overlays an incoming value on a fallback.
 */
using System.Text.Json.Serialization;
using Resources;

namespace AssetReport;

public sealed class ProjectDetails
{
    /// <summary>
    /// Most string settings start from the same decoded default, so a new object holds that value
    /// in each of them rather than null.
    /// </summary>
    [JsonPropertyName("project_name")] public string ProjectName { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("project_code")] public string ProjectCode { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("project_location")] public string ProjectLocation { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("project_type")] public string ProjectType { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("project_value")] public string ProjectValue { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("project_description")] public string ProjectDescription { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("contract_type")] public string ContractType { get; set; } = StringDecoder.GetString18();
    /// <summary>
    /// Revision takes its own decoded default, separate from the shared one.
    /// </summary>
    [JsonPropertyName("revision")] public string Revision { get; set; } = StringDecoder.oya();
    [JsonPropertyName("client_name")] public string ClientName { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("lead_appointed_party")] public string LeadAppointedParty { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("information_manager")] public string InformationManager { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("bim_coordinator")] public string BimCoordinator { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("client_bim_rep")] public string ClientBimRep { get; set; } = StringDecoder.GetString18();

    /// <summary>
    /// The list settings live in private fields behind methods, so System.Text.Json does not bind
    /// them; getters hand out the live list and setters replace the reference, so callers share one
    /// instance.
    /// </summary>
    List<string> referenceDocuments = new();
    public List<string> GetReferenceDocuments() => referenceDocuments;
    public void SetReferenceDocuments(List<string> a) => referenceDocuments = a;

    List<string> reviewers = new();
    public List<string> GetReviewers() => reviewers;
    public void SetReviewers(List<string> a) => reviewers = a;

    [JsonPropertyName("cde_platform")] public string CdePlatform { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("cde_url")] public string CdeUrl { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("cde_admin")] public string CdeAdmin { get; set; } = StringDecoder.GetString18();
    /// <summary>
    /// The stage range defaults to 1 through 6; validation only requires RibaTo not to be below
    /// RibaFrom, so 3 to 3 passes and 4 to 2 fails.
    /// </summary>
    [JsonPropertyName("riba_from")] public int RibaFrom { get; set; } = 1;
    [JsonPropertyName("riba_to")] public int RibaTo { get; set; } = 6;
    [JsonPropertyName("project_start")] public string ProjectStart { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("project_completion")] public string ProjectCompletion { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("aim_handover")] public string AimHandover { get; set; } = StringDecoder.GetString18();

    List<string> milestones = new();
    public List<string> GetMilestones() => milestones;
    public void SetMilestones(List<string> a) => milestones = a;

    List<string> deliverables = new();
    public List<string> GetDeliverables() => deliverables;
    public void SetDeliverables(List<string> a) => deliverables = a;

    List<string> drawings = new();
    public List<string> GetDrawings() => drawings;
    public void SetDrawings(List<string> a) => drawings = a;

    [JsonPropertyName("coord_system")] public string CoordSystem { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("ifc_schema")] public string IfcSchema { get; set; } = StringDecoder.pea();

    List<string> attachments = new();
    public List<string> GetAttachments() => attachments;
    public void SetAttachments(List<string> a) => attachments = a;

    [JsonPropertyName("additional_requirements")] public string AdditionalRequirements { get; set; } = StringDecoder.GetString18();

    /// <summary>Overlay scalar value; falls back to default when blank.</summary>
    public string FirstNonBlank(string a, string b)
    {
        // Non-blank input comes back trimmed, but the fallback is returned as-is: "  A1 " gives
        // "A1", while "   " or null gives b, which may itself be null.
        if (!string.IsNullOrWhiteSpace(a)) return a.Trim();
        return b;
    }

    /// <summary>Validate required fields. Returns validation error strings.</summary>
    public List<string> CollectValidationIssues()
    {
        // Each failed check appends one message in the fixed order below, so an empty list means
        // every check passed.
        var e = new List<string>();

        Check(ProjectName, StringDecoder.pip(), e);
        Check(ClientName, StringDecoder.piq(), e);
        Check(LeadAppointedParty, StringDecoder.oxt(), e);
        Check(InformationManager, StringDecoder.oxu(), e);
        Check(CdePlatform, StringDecoder.pir(), e);
        // Deliverables must hold at least one entry; the entries themselves are not inspected.
        if (GetDeliverables().Count == 0) e.Add(StringDecoder.pis());
        if (RibaTo < RibaFrom) e.Add(StringDecoder.pit());

        return e;
    }

    /// <summary>
    /// Whitespace-only values count as missing, and the label the caller passes in is itself the
    /// message that gets added.
    /// </summary>
    static void Check(string v, string name, List<string> e)
    {
        if (string.IsNullOrWhiteSpace(v)) e.Add(name);
    }
}

/// <summary>
/// Number has no initializer, so it is 0 until set, while Title and Body start from the shared
/// decoded default.
/// </summary>
public sealed class IssueRecord
{
    [JsonPropertyName("number")] public int Number { get; set; }
    [JsonPropertyName("title")] public string Title { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("body")] public string Body { get; set; } = StringDecoder.GetString18();
}
