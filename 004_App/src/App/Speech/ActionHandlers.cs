/*
 * Two nested helpers: ActionCache reports whether an entry has an answer and passes a message to
 * the status detail, while PredicateCache checks an entry's value with Validator and reports a
 * cancel request from its progress dialog.
 */
using System;
using Embedded;

namespace App.Speech;

internal static partial class ActionHandlers
{
    [Serializable]
    private sealed class ActionCache
    {
        public static Action<string>? LogAction;
        public static Action<string, double>? LogValueAction;
        public static readonly ActionCache Instance = new();

        internal bool IsAnswered(ParameterEntry entry)
        {
            return entry.HasAnswer();
        }

        internal void DiscardMessage(string message)
        {
        }

        internal void WriteEntry(string message, double value)
        {
            StatusState.SetDetail(message);
        }
    }

    private sealed partial class PredicateCache
    {
        public ProgressDialog Progress;

        internal bool MatchesRecord(ParameterEntry entry)
        {
            return Validator.IsValid(entry.GetValue());
        }

        internal bool HasSelection()
        {
            // A null Progress reads as false, so no cancel is seen until a progress dialog is
            // attached.
            return Progress?.CancelRequested ?? false;
        }
    }
}
