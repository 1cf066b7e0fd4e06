/*
 * Checks that sqLogger writes a log to the SqlA Logs collection and, while ToFile is set, as one
 * JSON line to a file, and that sqHelpper's JSON, XML and database-type helpers give the exact
 * results shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MongoDB.Bson;
using MongoDB.Driver;
using torreRo;
using Xunit;

public class LoggerAndHelperTests
{
    [Fact]
    public void LogGoesToTheDatabaseAndAFileAndDebugOnlyMessagesDoNot()
    {
        string file = Path.GetTempFileName(), debug = "debug only " + Guid.NewGuid();
        // ToFile is static, so the finally block clears it again for the tests that follow.
        sqLogger.ToFile = true;
        try
        {
            Assert.True(sqLogger.writeLog("to the default file"));
            Assert.Contains("to the default file", File.ReadAllText("SqlA.log"));
            sqLogger.FilePath = file;
            Assert.True(sqLogger.writeLog("to the file", "LoggerTests", "p1", new List<string> { "p2" }, 7, true));
            Assert.True(sqLogger.writeLog(debug, debugOnly: true));
        }
        finally { sqLogger.ToFile = false; }

        // The string and the list given as parameters end up in one Params array.
        BsonDocument logged = BsonDocument.Parse(File.ReadAllLines(file).Single(l => l.Contains("to the file")));
        Assert.Equal(new BsonArray { "p1", "p2" }, logged["Params"]);
        Assert.Equal(7, logged["LogID"]);
        Assert.True(logged["IsError"].AsBoolean);
        // CallingData names the calling class, not the task name passed in.
        Assert.Equal("LoggerAndHelperTests", logged["CallingData"]["Classs"]);
        MongoCollection<BsonDocument> logs = ProgramTests.Collection("Logs");
        // The same _id finds the database copy of the log.
        Assert.Equal("LoggerTests", logs.FindAs<BsonDocument>(new QueryDocument("_id", logged["_id"])).Single()["TaskName"]);
        Assert.DoesNotContain(debug, File.ReadAllText(file));
        Assert.Empty(logs.FindAs<BsonDocument>(new QueryDocument("LogMessage", debug)));
    }

    [Fact]
    public void HelperConvertsJsonAndXmlAndReadsDBTypes()
    {
        // The array under b becomes repeated b elements and turns back into an array.
        XmlDocument xml = "{\"row\":{\"a\":\"1\",\"b\":[\"x\",\"y\"]}}".FormatJsonToXML();
        Assert.Equal("<row><a>1</a><b>x</b><b>y</b></row>", xml.OuterXml);
        Assert.Equal("{\"row\":{\"a\":\"1\",\"b\":[\"x\",\"y\"]}}", sqHelpper.FormatXMLToJson(xml));
        Assert.Equal("<item><a>1</a><b>2</b></item>", "{\"a\":1,\"b\":2}".FormatJsonToXML("item").OuterXml);
        // Commas, colons, braces and escaped quotes inside the string are left untouched.
        Assert.Equal("{\n    \"_id\": ObjectId(\"5f\"),\n    \"list\": [\n        1,\n        \"a, \\\"b\\\": {c}\"\n    ]\n}",
            "{ \"_id\" : ObjectId(\"5f\"), \"list\" : [1, \"a, \\\"b\\\": {c}\"] }".BeautifyJson());
        Assert.Equal(sqHelpper.DBType.Oracle, sqHelpper.formatToDBType("ORACLE"));
        Assert.Equal(sqHelpper.DBType.Mongo, sqHelpper.formatToDBType("MongoDB"));
        Assert.Equal(sqHelpper.DBType.MSSQL, sqHelpper.formatToDBType("mssql"));
    }
}
