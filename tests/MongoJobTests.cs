/*
 * Runs sqMongoQueryJob and sqMongoNonQueryJob against the SqlATest database, built either from an
 * sqDB and a collection name or from a collection itself. It checks filtering, sorting, skip and
 * limit, renew and copy, typed reads of the SqlA logs, the comparison and output of
 * sqQueryTreeResult, and a task's pretty JSON.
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

public class MongoJobTests
{
    static readonly sqDB DB = new sqDB("TestDB", "127.0.0.1", "SqlATest", "Mongo", "0");

    // a collection of SqlATest holding {k: 0..5, g: "a" for even k, else "b"}
    static MongoCollection<BsonDocument> Numbers(string name)
    {
        MongoCollection<BsonDocument> c = new MongoClient().GetServer().GetDatabase("SqlATest").GetCollection<BsonDocument>(name);
        // The collection is emptied first, so every test starts from the same six documents.
        c.Remove(new QueryDocument());
        for (int k = 0; k < 6; k++)
            c.Insert(new BsonDocument { { "k", k }, { "g", k % 2 == 0 ? "a" : "b" } });
        return c;
    }

    static int[] Ks(sqJob job)
    {
        return ((sqQueryTreeResult<BsonDocument>)job.getResult()).Params.Select(d => d["k"].AsInt32).ToArray();
    }

    [Fact]
    public void MongoConnectionNeedsADatabaseWithData()
    {
        Numbers("Connection");
        Assert.True(DB.checkConnection());
        Assert.Equal("localhost", DB.Host);
        Assert.Equal("27017", DB.Port);
        sqDB none = new sqDB("None", "localhost", "NoSuchDatabase", "mongodb");
        Assert.False(none.checkConnection());
        Assert.ThrowsAny<Exception>(() => none.makeMongoConnection());
    }

    [Fact]
    public void QueryJobFiltersSortsSkipsAndLimits()
    {
        Numbers("Query");
        // Limit 2 and skip 1, sorting k with true: g = a leaves k 0, 2, 4; true sorts them
        // descending to 4, 2, 0; skipping one and taking two gives 2, 0.
        var job = new sqMongoQueryJob<BsonDocument>(DB, "Query", new QueryDocument("g", "a"), null, 2, 1,
            new List<Tuple<string, bool>> { Tuple.Create("k", true) });
        ((sqJob)job).executeJob(); // the override, as a task calls it
        Assert.True(job.IsDone);
        Assert.Equal(new[] { 2, 0 }, Ks(job));

        // Here the first number is the limit and the second the skip: k 0, 2, 4 ascending, skip 2,
        // limit 3 gives 4.
        job.executeJob(3, 2, new[] { "k" }, sqHelpper.SortType.Ascending);
        Assert.Equal(new[] { 4 }, Ks(job));
        job.QueryDocs = null;
        // With no query and the default sort order, all six come back descending and the first two
        // are 5 and 4.
        job.executeJob(2, 0, new[] { "k" });
        Assert.Equal(new[] { 5, 4 }, Ks(job));

        // A renewed job reruns with the constructor's limit, skip and sort but with the query as
        // now set, null: 5, 4, 3 and so on, skip one, take two gives 4, 3; a copy keeps the last
        // result and ExecuteTime.
        sqJob renewed = job.renew();
        renewed.executeJob();
        Assert.Equal(new[] { 4, 3 }, Ks(renewed));
        Assert.Equal(new[] { 5, 4 }, Ks(job.copy()));
        Assert.Equal(job.ExecuteTime, job.copy().ExecuteTime);

        // -1 for limit and skip returns every document; false sorts g ascending, then true sorts k
        // descending within each g.
        var sorted = new sqMongoQueryJob<BsonDocument>(DB, "Query", null, null, -1, -1,
            new List<Tuple<string, bool>> { Tuple.Create("g", false), Tuple.Create("k", true) });
        ((sqJob)sorted).executeJob();
        Assert.Equal(new[] { 4, 2, 0, 5, 3, 1 }, Ks(sorted));
    }

    [Fact]
    public void QueryJobOnACollectionRunsAndRenews()
    {
        // This constructor takes the collection itself, with g = b and a limit of 2, so two odd
        // values of k come back.
        sqJob job = new sqMongoQueryJob<BsonDocument>(Numbers("OnCollection"), new QueryDocument("g", "b"), null, 2);
        job.executeJob();
        Assert.Equal(2, Ks(job).Length);
        Assert.All(Ks(job), k => Assert.Equal(1, k % 2));
        sqJob renewed = job.renew();
        renewed.executeJob();
        Assert.Equal(2, Ks(renewed).Length);
        Assert.Equal(Ks(job), Ks(job.copy()));
    }

    [Fact]
    public void QueryJobReadsLogsAsSqLog()
    {
        sqLogger.writeLog("a log to read back", "MongoJobTests");
        // Limit 1 with Time descending reads back the newest log of this task as sqLog.
        var job = new sqMongoQueryJob<sqLog>(new sqDB("SqlADB", "localhost", "SqlA", "Mongo", "27017"), "Logs",
            new QueryDocument("TaskName", "MongoJobTests"), null, 1, -1, new List<Tuple<string, bool>> { Tuple.Create("Time", true) });
        ((sqJob)job).executeJob();
        sqLog log = ((sqQueryTreeResult<sqLog>)job.getResult()).Params.Single();
        Assert.Equal("a log to read back", log.LogMessage);
        Assert.Equal("MongoJobTests", log.TaskName);
        Assert.False(log.IsError);
    }

    [Fact]
    public void NonQueryJobInsertsUpdatesAndRemoves()
    {
        MongoCollection<BsonDocument> c = Numbers("NonQuery");
        var insert = new sqMongoNonQueryJob(DB, sqHelpper.MongoCommand.insert, "NonQuery", null, new BsonDocument { { "k", 10 }, { "g", "c" } });
        insert.executeJob<BsonDocument>();
        Assert.True(insert.getResult());
        Assert.True(insert.IsDone);
        Assert.Single(c.FindAs<BsonDocument>(new QueryDocument("g", "c")));
        new sqMongoNonQueryJob(c, sqHelpper.MongoCommand.remove, new QueryDocument("g", "c")).executeJob<BsonDocument>();
        Assert.Empty(c.FindAs<BsonDocument>(new QueryDocument("g", "c")));
        ((sqMongoNonQueryJob)insert.renew()).executeJob<BsonDocument>(); // a renewed job keeps its command and document
        Assert.Single(c.FindAs<BsonDocument>(new QueryDocument("g", "c")));

        // An update whose keys start with $ changes g only; the next one, without such keys,
        // replaces the whole document, so g is gone.
        new sqMongoNonQueryJob(c, sqHelpper.MongoCommand.update, new QueryDocument("k", 1),
            new BsonDocument("$set", new BsonDocument("g", "z"))).executeJob<BsonDocument>();
        new sqMongoNonQueryJob(c, sqHelpper.MongoCommand.update, new QueryDocument("k", 3),
            new BsonDocument { { "k", 3 }, { "replaced", true } }).executeJob<BsonDocument>();
        Assert.Equal("z", c.FindAs<BsonDocument>(new QueryDocument("k", 1)).Single()["g"]);
        BsonDocument replaced = c.FindAs<BsonDocument>(new QueryDocument("k", 3)).Single();
        Assert.False(replaced.Contains("g"));
        Assert.True(replaced["replaced"].AsBoolean);

        var remove = new sqMongoNonQueryJob(DB, sqHelpper.MongoCommand.remove, "NonQuery", new QueryDocument("g", "a"));
        Assert.Equal(remove.ExecuteTime, remove.copy().ExecuteTime);
        ((sqMongoNonQueryJob)remove.copy()).executeJob<BsonDocument>();
        Assert.Empty(c.FindAs<BsonDocument>(new QueryDocument("g", "a")));
        // k 0, 2 and 4 were removed, leaving 1, 3, 5 and the re-inserted k 10.
        Assert.Equal(4, c.FindAllAs<BsonDocument>().Count());
    }

    [Fact]
    public void TreeResultComparesAndWritesItsItems()
    {
        sqJob job = new sqMongoQueryJob<BsonDocument>(Numbers("Tree"), null, null, -1, -1, new List<Tuple<string, bool>> { Tuple.Create("k", false) });
        job.executeJob();
        var all = (sqQueryTreeResult<BsonDocument>)job.getResult();
        var some = new sqQueryTreeResult<BsonDocument>(all.Params.Take(2).Concat(new[] { new BsonDocument("k", 99) }).ToList());

        // The three results hold the documents found in both, only in this result, and only in the
        // other.
        sqQueryTreeResult<BsonDocument>[] diff = all.compareTqResult(some);
        Assert.Equal(2, diff[0].numOfItems());
        Assert.Equal(new[] { 2, 3, 4, 5 }, diff[1].Params.Select(d => d["k"].AsInt32));
        Assert.Equal(99, diff[2].Params.Single()["k"]);

        string html = some.makeHtmlMessage("Items");
        Assert.Contains("<h3 align=center>Items</h3>", html);
        Assert.Contains("{\n    \"_id\": ObjectId(", html);
        Assert.Contains("\n    \"k\": 99\n}<br><br>", html);

        string file = Path.GetTempFileName();
        all.makeFile(file);
        string xml = File.ReadAllText(file);
        Assert.Equal(6, xml.Split(new[] { "<BsonDocument>" }, StringSplitOptions.None).Length - 1);
        Assert.Contains("<k>5</k><g>b</g></BsonDocument>", xml);
        XmlDocument first = new XmlDocument();
        // 15 is the length of </BsonDocument>, so the first document is cut out whole and parsed
        // alone.
        first.LoadXml(xml.Substring(0, xml.IndexOf("</BsonDocument>") + 15));
        Assert.Equal(all.Params[0]["_id"].ToString(), first.SelectSingleNode("//_id").InnerText);

        // makePickle writes the result as indented JSON with its items under Params.
        all.makePickle(file);
        Assert.Contains("\"Params\": [\n        {", File.ReadAllText(file));
    }

    [Fact]
    public void TaskWithAMongoJobPrintsPrettyJson()
    {
        Numbers("Pretty");
        sqTask task = new sqTask("PrettyTask", "tests", new sqJob[] { new sqMongoQueryJob<BsonDocument>(DB, "Pretty", new QueryDocument("g", "a")) });
        string json = sqHelpper.GetTaskJsonPreaty(task);
        Assert.Contains("\"Name\": \"PrettyTask\"", json);
        Assert.Contains("\"CollectionName\": \"Pretty\",\n", json);
        Assert.Contains("\"QueryDocs\": {\n", json);
        Assert.Equal(BsonDocument.Parse(task.ToJson()), BsonDocument.Parse(json));
    }
}
