/*
 * Starts SqlA.exe under mono and checks its start log and the SimpleTasK task it stores; the
 * helpers read the SqlA database for the other test classes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using torreRo;
using Xunit;

// the tests share sqLogger's and sqTask's static settings, so they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
    internal static MongoCollection<BsonDocument> Collection(string name)
    {
        return new MongoClient().GetServer().GetDatabase("SqlA").GetCollection<BsonDocument>(name);
    }

    // the newest log with a parameter that holds Text
    internal static BsonDocument LastLog(string Text)
    {
        // The regex matches a log if any parameter contains Text; Last takes the final one in the
        // collection's natural order.
        return Collection("Logs").FindAs<BsonDocument>(new QueryDocument("Params", new BsonRegularExpression(Text))).Last();
    }

    [Fact]
    public void StartLogsAndStoresTheSimpleTask()
    {
        // Earlier start logs and the stored task are removed so that Single below sees only this
        // run.
        Collection("Logs").Remove(new QueryDocument("LogMessage", "SqlA Start!"));
        Collection("TaskList").Remove(new QueryDocument("Name", "SimpleTasK"));

        Process program = Process.Start(new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlA.exe") + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
        program.StandardInput.WriteLine();
        // Output is read to its end before WaitForExit, so a full output pipe cannot stall the
        // program.
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();

        Assert.True(program.ExitCode == 0, program.StandardError.ReadToEnd());
        Assert.Contains("SqlA Start!", output);
        Assert.Single(Collection("Logs").FindAs<BsonDocument>(new QueryDocument("LogMessage", "SqlA Start!")));
        BsonDocument job = Collection("TaskList").FindAs<BsonDocument>(new QueryDocument("Name", "SimpleTasK")).Single()["CurrentJobs"][0].AsBsonDocument;
        Assert.Equal("Logs", job["CollectionName"]);
        Assert.Equal(100, job["Limit"]);
    }
}
