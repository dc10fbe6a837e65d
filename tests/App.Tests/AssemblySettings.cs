// The tests that drive WinForms dialogs find them through Application.OpenForms, which is
// process-wide, so test classes run one after another rather than side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
