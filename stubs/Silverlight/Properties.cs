// Stand-in for Silverlight 4: the host (stubs/Launcher) and the tests drive the runtime's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Launcher")]
[assembly: InternalsVisibleTo("ArtHistoryFlashcards.Tests")]
