using IxleRel.Controllers;
using System;
using Xunit;

namespace IxleRel.Tests
{
    public class APIHelperTests
    {
        [Fact]
        public void LogsInThroughTheApiShowsSettingsAndWindows()
        {
            // LogIn takes its settings from these variables, and they come back through the helper
            // properties.
            Environment.SetEnvironmentVariable("XL_DATABASE", "XL_TEST");
            Environment.SetEnvironmentVariable("XL_OPERATOR", "JKOWALSKI");
            Environment.SetEnvironmentVariable("XL_SQL_SERVER", "127.0.0.1,14330");
            Environment.SetEnvironmentVariable("XL_PICKED_GIDNUMER", "42");

            Assert.True(APIHelper.LogIn(out string errorMessage), errorMessage);

            Assert.Equal("XL_TEST", APIHelper.XLDbName);
            Assert.Equal("JKOWALSKI", APIHelper.XLUserName);
            Assert.Equal("127.0.0.1,14330", APIHelper.SQLDatabaseServer);
            // The SQL database name is expected to equal the XL database name.
            Assert.Equal("XL_TEST", APIHelper.SQLDatabaseName);
            Assert.Equal(7, APIHelper.ShowXLWindow(14, 7));
            // GetOperator returns the picked GID number.
            Assert.Equal(42, APIHelper.GetOperator());
            APIHelper.LogOut();
        }
    }
}
