// The static settings of ObjProperty are shared by every test, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
