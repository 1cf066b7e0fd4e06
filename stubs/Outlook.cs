// Stand-in for Microsoft.Office.Interop.Outlook (Outlook is a host program, not served here):
// only the members sqMail calls. MailItem.Send writes the mail to a file in Application.OutboxFolder.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem }

    // Outlook's own Exception type, which sqMail's alias steps around
    public interface Exception { }

    public class Application
    {
        public static string OutboxFolder = Path.Combine(Path.GetTempPath(), "sqla-outlook");
        public object CreateItem(OlItemType type) { return new MailItem(); }
    }

    public class MailItem
    {
        public string HTMLBody;
        public string Subject;
        public Recipients Recipients = new Recipients();
        public Attachments Attachments = new Attachments();
        /// <summary>
        /// Read-only here and just HTMLBody with tags removed, unlike Outlook's settable Body.
        /// </summary>
        public string Body { get { return Regex.Replace(HTMLBody ?? "", "<[^>]*>", ""); } }

        public void Send()
        {
            Directory.CreateDirectory(Application.OutboxFolder);
            File.WriteAllText(Path.Combine(Application.OutboxFolder, System.Guid.NewGuid() + ".txt"),
                "Subject: " + Subject + "\nTo: " + string.Join("; ", Recipients.Names) + "\nAttachments: "
                + string.Join("; ", Attachments.Files) + "\n\n" + HTMLBody + "\n");
        }
    }

    public class Recipients
    {
        internal List<string> Names = new List<string>();
        public Recipient Add(string name) { Names.Add(name); return new Recipient(); }
    }

    public class Recipient
    {
        /// <summary>
        /// Always true in this stub, unlike Outlook, which gives false when a name matches no
        /// address book entry.
        /// </summary>
        public bool Resolve() { return true; }
    }

    public class Attachments
    {
        internal List<string> Files = new List<string>();
        public Attachment Add(object source, object type, object position, object displayName)
        {
            Files.Add(displayName + " (" + Path.GetFileName((string)source) + ")");
            return new Attachment();
        }
    }

    public class Attachment { }
}
