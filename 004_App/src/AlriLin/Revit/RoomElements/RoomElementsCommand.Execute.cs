using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.RoomElements;

public partial class RoomElementsCommand
{
    /// <summary>
    /// The ribbon button's entry: offers the model's categories in the room finder's dialog, finds
    /// the room each element of the chosen ones stands in (writing the room's name and number into
    /// the elements when asked), saves the report where the save dialog points and shows the
    /// summary. A cancelled dialog changes nothing.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument?.Document;
        if (doc == null)
        {
            message = StringTable.NoActiveDocumentMessage();
            return Result.Failed;
        }

        List<Category> categories = PickableCategories(doc);
        if (categories.Count == 0)
        {
            TaskDialog.Show(ModelSurveyDialog.ModelSurveyCaption, "The model has no placed elements of a category to search.");
            return Result.Cancelled;
        }

        ModelSurveyDialog.SurveyOptions options = ModelSurveyDialog.Show(null, categories);
        if (options == null) return Result.Cancelled;

        List<(string, string)> summary = RevitHelpers.FindElementRooms(doc, options);
        string path = SavePath(null, RevitHelpers.RoomReportName(doc), "HTML (*.html)|*.html");
        if (path != null)
        {
            try
            {
                RevitHelpers.WriteRoomReport(path);
                summary.Add(("Report", path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                summary.Add(("Report not saved", ex.Message));
            }
        }

        TaskDialog.Show(ModelSurveyDialog.ModelSurveyCaption, string.Join(Environment.NewLine, summary.Select(p => p.Item1 + ": " + p.Item2)));
        return Result.Succeeded;
    }
}
