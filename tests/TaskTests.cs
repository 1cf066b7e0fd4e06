/*
 * Runs sqTask with an SQL job on a PostgreSQL table and checks the mails, the CSV file and the
 * schedule that each run leaves. It then checks dumping to and loading from a JSON file, switching
 * the task on and off, and moving the next run time.
 */
using System;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using torreRo;
using Xunit;

public class TaskTests
{
    static sqTask StockTask(string Name, string Subject)
    {
        // The one job reads the named table ordered by item; MailDefualtText becomes the mail's
        // heading.
        return new sqTask(Name, "tests", new sqJob[] { new sqSqlQueryJob(SqlJobTests.Postgres(), "select item, n from " + Name + " order by item") },
            MailTamplate: new sqMail(null, new[] { "ops@mailer.example" }, "sqla@mailer.example", 1, null, Subject), MailDefualtText: "Stock today");
    }

    [Fact]
    public void RunTaskMailsAndSavesTheResultThenItsChanges()
    {
        // Eight hex digits of a new GUID give a fresh table, so a rerun does not hit an existing
        // one.
        string name = "stock" + Guid.NewGuid().ToString("N").Substring(0, 8), subject = "Stock " + name;
        SqlJobTests.Run("create table " + name + " (item text, n int); insert into " + name + " values ('pen', 1), ('ink', 2)");
        // These settings are static and shared by every task.
        sqTask.SMTPServerAddress = "localhost";
        sqTask.FilesDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
        sqTask task = StockTask(name, subject);
        DateTime due = task.NextRunTime;

        task.runTask();
        Assert.True(task.IsOk);
        // A run moves NextRunTime one day on, renews CurrentJobs and keeps the jobs that ran as
        // LastJobs.
        Assert.Equal(due.AddDays(1), task.NextRunTime);
        Assert.False(task.CurrentJobs[0].IsDone);
        Assert.True(task.LastJobs[0].IsDone);
        string mail = MailTests.Mails(subject).Single();
        Assert.Contains("<h3 align=center>Stock today</h3>", mail);
        Assert.Contains("<b>ink</font></b></th><th><font size =\"2\"><b>2</font>", mail);
        Assert.Equal("item,n,\nink,2,\npen,1,\n", File.ReadAllText(Directory.GetFiles(sqTask.FilesDirectory).Single()));

        SqlJobTests.Run("delete from " + name + " where item = 'ink'; insert into " + name + " values ('cap', 3)");
        // NextRunTime is now a day ahead, so without force the task does not run, sends nothing
        // and logs that it did not run.
        task.runTask();
        Assert.Single(MailTests.Mails(subject));
        Assert.NotEmpty(ProgramTests.Collection("Logs")
            .FindAs<BsonDocument>(new QueryDocument { { "TaskName", name }, { "LogMessage", "Task not need to run yet." } }));

        // A forced run leaves NextRunTime where it was and mails the comparison with the last
        // result: cap added, ink dropped, pen equal.
        task.runTask(true);
        Assert.Equal(due.AddDays(1), task.NextRunTime);
        mail = MailTests.Mails(subject).Last();
        Assert.Contains("Added resulrs</h3><table align = center border =\"1\"><tr bgcolor=\"lightgreen\"><th><font size =\"2\"><b>item</font></b></th><th><font size =\"2\"><b>n</font></b></th></tr><tr bgcolor=\"lightblue\"><th><font size =\"2\"><b>cap</font>", mail);
        Assert.Contains("Droped resulrs</h3><table align = center border =\"1\"><tr bgcolor=\"lightgreen\"><th><font size =\"2\"><b>item</font></b></th><th><font size =\"2\"><b>n</font></b></th></tr><tr bgcolor=\"lightblue\"><th><font size =\"2\"><b>ink</font>", mail);
        Assert.Contains("Equels resulrs</h3><table align = center border =\"1\"><tr bgcolor=\"lightgreen\"><th><font size =\"2\"><b>item</font></b></th><th><font size =\"2\"><b>n</font></b></th></tr><tr bgcolor=\"lightblue\"><th><font size =\"2\"><b>pen</font>", mail);

        SqlJobTests.Run("insert into " + name + " values ('box', 4)");
        // With SendOnlyTheDiff the mail keeps the added box but leaves out the equal rows.
        task.SendOnlyTheDiff = true;
        task.runTask(true);
        mail = MailTests.Mails(subject).Last();
        Assert.Contains("<b>box</font>", mail);
        Assert.DoesNotContain("Equels resulrs", mail);
        Assert.Equal(3, MailTests.Mails(subject).Length);
        task.runTask(true); // no change, and SendIfNoDiff is off
        Assert.Equal(3, MailTests.Mails(subject).Length);
    }

    [Fact]
    public void TaskGoesToAJsonFileAndBack()
    {
        sqTask task = StockTask("dumped", "Dumped subject");
        task.Frequency = 7;
        string file = Path.GetTempFileName();
        task.dump(file);
        sqTask loaded = task.load(file);
        Assert.Equal("dumped", loaded.Name);
        Assert.Equal(7, loaded.Frequency);
        // The loaded time comes back in UTC and is compared to the millisecond, since Ticks /
        // 10000 counts milliseconds.
        Assert.Equal(task.NextRunTime.ToUniversalTime().Ticks / 10000, loaded.NextRunTime.Ticks / 10000);
        Assert.Equal("Dumped subject", loaded.MailTamplate.MailSubject);
        Assert.Equal(new[] { "ops@mailer.example" }, loaded.MailTamplate.Recipients);
        Assert.Equal("select item, n from dumped order by item", ((sqSqlQueryJob)loaded.CurrentJobs.Single()).Query);
        Assert.Equal("sqla", ((sqSqlQueryJob)loaded.CurrentJobs.Single()).DB.ServiceName);
        // A missing file gives null.
        Assert.Null(task.load("/no/such/task.json"));
    }

    [Fact]
    public void TaskSchedulesAndSwitches()
    {
        sqTask task = StockTask("scheduled", "Scheduled");
        task.changeTaskActiveState();
        Assert.False(task.IsActive);
        task.changeTaskActiveState();
        Assert.True(task.IsActive);
        task.turnOff();
        Assert.False(task.IsActive);

        DateTime start = DateTime.Now.AddDays(-3.5);
        task.setNextRunTime(start);
        // From 3.5 days ago, whole-day steps go to the first time after now, 4 days on; from 6.5
        // days ahead, before steps back to the last time before now, 3 days from start.
        task.nextToNow(sqHelpper.NextType.after);
        Assert.Equal(start.AddDays(4), task.getNextRunTime());
        task.setNextRunTime(start.AddDays(10));
        task.nextToNow(sqHelpper.NextType.before);
        Assert.Equal(start.AddDays(3), task.getNextRunTime());

        // start + 3, plus a day, plus half a day, less a day leaves start + 3.5.
        task.next();
        task.next(0.5, false);
        task.back();
        Assert.Equal(start.AddDays(3.5), task.NextRunTime);
        // With no argument the next run time is set to now.
        task.setNextRunTime();
        Assert.InRange(task.NextRunTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
    }
}
