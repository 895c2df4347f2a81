using IxleRel.DB;
using IxleRel.DB.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

namespace IxleRel.Tests
{
    public class DBContextTests
    {
        /// <summary>
        /// Nothing listens there; each connection attempt costs the connection timeout.
        /// </summary>
        private const string Server = "127.0.0.1,1";

        [Fact]
        public void WithoutServerCheckFailsAndRunQueryReportsAdoError()
        {
            // Nothing listens on port 1, so the check with an SQL login returns false.
            Assert.False(DBContext.CheckConnectionString(Server, "XL", false, "sa", "haslo"));

            var variables = new List<QueryVariableModel>
            {
                new QueryVariableModel { SqV_VariableName = "Nazwa", SqV_VariableType = 1, VariableValue = "abc" }
            };
            var result = DBContext.RunQuery("select 1, 'OK', @Nazwa, 0", variables, new List<SqlParameter>(), 1);

            // Without a server, RunQuery reports result 2 and an ADO error message, and both
            // return values stay 0.
            Assert.Equal(2, result.queryResult);
            Assert.StartsWith("Błąd po stronie ADO:", result.queryMessage);
            Assert.Equal(0, result.returnValue);
            Assert.Equal(0, result.additionalReturnValue);
        }
    }
}
