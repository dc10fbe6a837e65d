/*
 * Declares the ItemSearch class in HtmlReport, with no members.
 */
namespace HtmlReport
{
    public sealed class ItemSearch
    {
    }
}
