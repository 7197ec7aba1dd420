using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Trinethra.Tests.CollectionOrder", "Trinethra.Tests")]

namespace Trinethra.Tests
{
    /// <summary>
    /// The spooler's tests run last: under Mono, EF6 reaching SQL Server from the test domain leaves that domain's
    /// appSettings empty, and the tests of the web clients read their servers' addresses from there.
    /// </summary>
    public class CollectionOrder : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // OrderBy is stable, so every collection but "Spooler" keeps the runner's order. The
            // display name must match exactly for the spooler's tests to go last.
            return testCollections.OrderBy(collection => collection.DisplayName == "Spooler" ? 1 : 0);
        }
    }
}
