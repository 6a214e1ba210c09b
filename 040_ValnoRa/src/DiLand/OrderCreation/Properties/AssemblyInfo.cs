using System.Runtime.CompilerServices;

// The tests call the internal view steps as the view tasks do.
[assembly: InternalsVisibleTo("OrderCreation.Tests")]
