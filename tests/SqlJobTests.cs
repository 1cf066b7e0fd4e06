using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using torreRo;
using Xunit;

public class SqlJobTests
{
    // the PostgreSQL that stubs/start.sh starts, reached through the OLE DB stand-in
    internal static sqDB Postgres(string DBType = "MSSQL", string Password = "sqla")
    {
        // Oracle gets port 5432, the port written into its data source; the SQL Server form is
        // given 0, which reads 1433 once connected.
        return new sqDB("PG", "localhost", "sqla", DBType, DBType == "Oracle" ? "5432" : "0", "sqla", Password);
    }

    internal static sqQueryTableResult Run(string Query)
    {
        sqJob job = new sqSqlQueryJob(Postgres(), Query);
        job.executeJob();
        return (sqQueryTableResult)job.getResult();
    }

    static sqQueryTableResult Table(params object[][] rows)
    {
        // Builds a table result by hand with the titles id, name and seen.
        return new sqQueryTableResult(new List<object> { "id", "name", "seen" }, rows.Select(r => r.ToList()).ToList());
    }

    [Fact]
    public void ConnectionsDependOnThePassword()
    {
        Assert.True(Postgres("MSSQL").checkConnection());
        Assert.True(Postgres("Oracle").checkConnection());
        Assert.False(Postgres("MSSQL", "wrong").checkConnection());
        Assert.False(Postgres("Oracle", "wrong").checkConnection());

        sqDB oracle = Postgres("Oracle");
        Assert.Equal("(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=5432))(CONNECT_DATA=(SERVICE_NAME=sqla))); User Id=sqla;Password=sqla;",
            oracle.getOracleDataSourcePath());
        Assert.Equal("Oracle", oracle.getDBParams()["DBType"]);
        sqDB mssql = Postgres();
        mssql.connect();
        Assert.Equal(".", mssql.Host);
        Assert.Equal("1433", mssql.getDBParams()["Port"]);
    }

    [Fact]
    public void QueryJobReturnsTitlesAndRows()
    {
        Run("drop table if exists people; create table people (id int, name text); insert into people values (1, 'ann'), (2, 'bob')");
        sqSqlQueryJob job = new sqSqlQueryJob(Postgres("Oracle"), "select id, name from people order by id");
        job.executeJob();
        Assert.True(job.IsDone);
        sqQueryTableResult result = job.QueryResult;
        Assert.Equal(new[] { "id", "name" }, result.getColumnsNames());
        // Rows and columns are counted from 0; getCellValue returns the value as text, so the int
        // 2 comes back as "2".
        Assert.Equal(new object[] { 2, "bob" }, result.getRow(1));
        Assert.Equal(new object[] { "ann", "bob" }, result.getColumn(1));
        Assert.Equal("bob", result.getCellValue(1, 1));
        Assert.Equal("2", result.getCellValue(1, 0));

        sqSqlQueryJob copy = (sqSqlQueryJob)job.copy();
        Assert.True(copy.IsDone);
        // A copy shares the very result object and stays done; a renewed job keeps the query but
        // has not run.
        Assert.Same(result, copy.getResult());
        Assert.Equal(job.ExecuteTime, copy.ExecuteTime);
        sqSqlQueryJob renewed = (sqSqlQueryJob)job.renew();
        Assert.False(renewed.IsDone);
        Assert.Equal(job.Query, renewed.Query);
    }

    [Fact]
    public void FailedQueryIsLoggedAndTheJobIsDone()
    {
        // A failing query still marks the job done, leaves QueryResult null and logs the query
        // text among the parameters.
        sqSqlQueryJob job = new sqSqlQueryJob(Postgres(), "select * from no_such_table_in_sqla");
        job.executeJob();
        Assert.True(job.IsDone);
        Assert.Null(job.QueryResult);
        BsonDocument log = ProgramTests.LastLog("no_such_table_in_sqla");
        Assert.Equal("Failed to execute the job.", log["LogMessage"]);
        Assert.True(log["IsError"].AsBoolean);
    }

    [Fact]
    public void TableResultComparesIgnoringColumns()
    {
        sqQueryTableResult now = Table(new object[] { 1, "ann", "mon" }, new object[] { 2, "bob", "tue" }, new object[] { 3, "cid", "wed" });
        sqQueryTableResult last = Table(new object[] { 1, "ann", "sun" }, new object[] { 2, "bob", "tue" }, new object[] { 4, "dan", "wed" });

        // The three results hold the rows equal in both, those only in now, and those only in
        // last; row 1 differs in seen, so it shows up on both sides.
        sqQueryTableResult[] diff = now.compareSqResult(last);
        Assert.Equal(new object[] { 2, "bob", "tue" }, diff[0].Params.Single());
        Assert.Equal(new object[] { 1, 3 }, diff[1].getColumn(0));
        Assert.Equal(new object[] { 1, 4 }, diff[2].getColumn(0));

        // Ignoring column 2, seen, rows 1 and 2 count as equal and only 3 and 4 stay apart.
        diff = now.compareSqResult(last, new List<int> { 2 });
        Assert.Equal(new object[] { 1, 2 }, diff[0].getColumn(0));
        Assert.Equal(3, diff[1].getRow(0)[0]);
        Assert.Equal(4, diff[2].getRow(0)[0]);
        Assert.True(now.compareSqResult(now)[1].isEmpty());
        Assert.False(now.isEmpty());
    }

    [Fact]
    public void TableResultWritesHtmlCsvAndJson()
    {
        sqQueryTableResult result = Table(new object[] { 1, "ann", "mon" }, new object[] { 2, "bob", "tue" });
        // The header row takes the colour given, data rows are lightblue, and every cell, header
        // or not, is a th.
        Assert.Equal("<head><title></title></head><body align = center><h3 align=center>People</h3><table align = center border =\"1\"><tr bgcolor=\"red\">"
            + "<th><font size =\"2\"><b>id</font></b></th><th><font size =\"2\"><b>name</font></b></th><th><font size =\"2\"><b>seen</font></b></th></tr>"
            + "<tr bgcolor=\"lightblue\"><th><font size =\"2\"><b>1</font></b></th><th><font size =\"2\"><b>ann</font></b></th><th><font size =\"2\"><b>mon</font></b></th></tr>"
            + "<tr bgcolor=\"lightblue\"><th><font size =\"2\"><b>2</font></b></th><th><font size =\"2\"><b>bob</font></b></th><th><font size =\"2\"><b>tue</font></b></th></tr></table></body>",
            result.makeHtmlMessage("People", "red"));

        string file = Path.GetTempFileName();
        result.makeFile(file);
        // Each field is followed by a comma and each row by a newline.
        Assert.Equal("id,name,seen,\n1,ann,mon,\n2,bob,tue,\n", File.ReadAllText(file));
        result.makePickle(file);
        string json = File.ReadAllText(file);
        Assert.Contains("\"Titles\": [\n        \"id\",\n        \"name\",", json);
        Assert.Equal(BsonDocument.Parse(result.ToJson()), BsonDocument.Parse(json));
    }
}
