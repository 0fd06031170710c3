using Xunit;

// Windows Forms here wants one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
