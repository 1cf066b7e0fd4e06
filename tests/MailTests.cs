using System;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using torreRo;
using Xunit;

public class MailTests
{
    // the mails that the SMTP stand-in received with this subject, oldest first
    internal static string[] Mails(string Subject)
    {
        // The folder is created first so that GetFiles works before any mail has arrived; the
        // subject is matched as a whole header line.
        Directory.CreateDirectory("/tmp/sqla-mail");
        return new DirectoryInfo("/tmp/sqla-mail").GetFiles().OrderBy(f => f.LastWriteTimeUtc)
            .Select(f => File.ReadAllText(f.FullName)).Where(m => m.Contains("\nSubject: " + Subject + "\r")).ToArray();
    }

    [Fact]
    public void SmtpMailGoesToEveryRecipientWithItsAttachment()
    {
        string subject = "Report " + Guid.NewGuid();
        string attachment = Path.GetTempFileName();
        File.WriteAllText(attachment, "attached text");
        // The second attachment does not exist: it is logged, and the mail still goes out with the
        // first one.
        sqMail mail = new sqMail(new[] { "<b>first</b>", "second" }, null, "sqla@mailer.example", 2,
            new[] { attachment, "/no/such/file.csv" }, subject);
        mail.setRecipientsFromStr("ops@mailer.example,boss@mailer.example");
        mail.sendThroughSMTP("localhost");

        string[] sent = Mails(subject);
        // Two mails arrive; the first lists both recipients from the comma-separated string.
        Assert.Equal(2, sent.Length);
        Assert.Contains("X-Envelope-To: ops@mailer.example, boss@mailer.example", sent[0]);
        Assert.Contains("From: sqla@mailer.example", sent[0]);
        Assert.Contains("content-type: text/html", sent[0]);
        // Each body line is followed by <br>.
        Assert.Contains("<b>first</b><br>second<br>", sent[0]);
        Assert.Contains("filename=" + Path.GetFileName(attachment), sent[0]);
        // The attachment's base64 text is looked for in any of the mails, not only the first.
        Assert.Contains(sent, m => m.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("attached text"))));
        BsonDocument log = ProgramTests.LastLog("no/such/file.csv");
        Assert.Equal("Failed to add the attachments.", log["LogMessage"]);
    }

    [Fact]
    public void SmtpMailThatCannotBeBuiltIsLoggedNotSent()
    {
        string subject = "Anonymous " + Guid.NewGuid();
        // A sender of Anonymous, which is no address, stops the mail before it is sent; the
        // failure is logged with the subject among its parameters.
        new sqMail(new[] { "text" }, new[] { "ops@mailer.example" }, "Anonymous", 1, null, subject).sendThroughSMTP("localhost");
        Assert.Empty(Mails(subject));
        BsonDocument log = ProgramTests.LastLog(subject);
        Assert.Equal("Failed to send the mail.", log["LogMessage"]);
    }

    [Fact]
    public void OutlookMailLandsInTheOutbox()
    {
        string subject = "Outlook " + Guid.NewGuid();
        string attachment = Path.GetTempFileName();
        new sqMail(new[] { "<i>body</i>" }, new[] { "ops@mailer.example", "boss@mailer.example" }, "sqla@mailer.example", 1,
            new[] { attachment }, subject).sendThroughOUTLOOK();

        string sent = Directory.GetFiles(Microsoft.Office.Interop.Outlook.Application.OutboxFolder)
            .Select(File.ReadAllText).Single(m => m.Contains(subject));
        // Outlook recipients are joined with a semicolon.
        Assert.Contains("To: ops@mailer.example; boss@mailer.example", sent);
        Assert.Contains("<i>body</i><br>", sent);
        Assert.Contains("MyAttachment (" + Path.GetFileName(attachment) + ")", sent);
    }
}
