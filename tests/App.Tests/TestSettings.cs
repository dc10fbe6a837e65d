// The WinForms tests drive dialogs through Application.OpenForms, which every test shares: run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
