// The engine library test changes its working folder's files, and the page tests start a server.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
