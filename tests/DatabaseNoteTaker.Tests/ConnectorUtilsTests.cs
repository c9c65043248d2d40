/*
 * Checks that the connector factory recognizes the two stored type names and returns null for any
 * other name.
 */
using DatabaseNoteTaker.Connect;
using Xunit;

namespace DatabaseNoteTaker.Tests
{
    public class ConnectorUtilsTests
    {
        [Fact]
        public void NewConnectorFromTypeKnowsTheTwoStoredNamesOnly()
        {
            // The names that NewProjectDialog lists and the project file stores.
            foreach (string name in new[] { "Microsoft SQL Server", "MySql (via ODBC)" })
                Assert.Equal(name, ConnectorUtils.NewConnectorFromType(name).ConnectorTypeName);

            // An unknown name and the empty string both give null rather than throwing.
            Assert.Null(ConnectorUtils.NewConnectorFromType("Oracle"));
            Assert.Null(ConnectorUtils.NewConnectorFromType(""));
        }
    }
}
