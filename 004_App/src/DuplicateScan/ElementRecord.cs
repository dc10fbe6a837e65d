/*
 * Plain record of an element's numeric id, category and description.
 */
namespace DuplicateScan;

internal sealed class ElementRecord
{
    public long ElementId;
    public string Category;
    public string Description;
}
