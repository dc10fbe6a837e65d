/*
 * Declares the static TaskGate class, which has no members.
 */
namespace Reporting2
{
    public static class TaskGate
    {
    }
}
