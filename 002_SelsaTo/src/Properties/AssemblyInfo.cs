using System.Runtime.CompilerServices;

// The tests call the add-in's internal capsules and handlers the way the host reaches them.
[assembly: InternalsVisibleTo("SelsaTo.Tests")]
