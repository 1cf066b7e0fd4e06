/*
 * Builds an email from the object's fields and sends it either through an SMTP server or through
 * Outlook on the local machine. The constructor turns missing arrays into empty ones, so both send
 * methods can loop over recipients, attachments and HTML fragments without null checks. Each send
 * method joins the HTMLParams fragments into an HTML body, adds recipients and file attachments,
 * then sends the same message NumberOfCopy times. Failures are written through sqLogger and not
 * thrown, so callers get no error signal.
 */
using System.Net.Mail;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using MongoDB.Bson;
using System;
using Attachment = System.Net.Mail.Attachment;
using Exception = System.Exception;

namespace torreRo

{
    public class sqMail

    {

        /// <summary>

        /// Parameters of the html

        /// Default ""

        /// </summary>

        public string[] HTMLParams;

        /// <summary>

        /// Recipients of the mail

        /// 

        /// </summary>

        public string[] Recipients;

        /// <summary>

        /// Sender of the mail

        /// 

        /// </summary>

        public string From;

        /// <summary>

        /// Send the number of copies of the mail to admin

        /// default 1

        /// </summary>

        public int NumberOfCopy;

        /// <summary>

        /// Attactment paths

        /// each path is path of a file 

        /// A folder path is not valid 

        /// </summary>

        public string[] AttachmentsPaths;

        /// <summary>

        /// Subject of the mail

        /// </summary>
        public string MailSubject;

        public sqMail(string[] HTMLParams = null, string[] Recipients = null, string From = "Anonymous", int NumberOfCopy = 1, string[] AttachmentsPaths = null,string MailSubject= "This is an automatic message")
        {
            if (Recipients == null)

                Recipients = new string[] { };


            if (AttachmentsPaths == null)

                AttachmentsPaths = new string[] { };

            this.MailSubject = MailSubject;

            // A missing HTMLParams becomes one empty fragment, not an empty array, so with the
            // default both send methods produce a body of just "<br>".
            if (HTMLParams == null)

                HTMLParams = new string[] { "" };

            this.HTMLParams = HTMLParams;

            this.Recipients = Recipients;

            this.From = From;

            this.NumberOfCopy = NumberOfCopy;

            this.AttachmentsPaths = AttachmentsPaths;


        }


        public void setRecipientsFromStr(string Recipients)

        {

            this.Recipients = Recipients.Split(',');

        }

        public void sendThroughSMTP(string SMTPServerAddress = "smtp.gmail.com",string SMTPPassword="<SMTP_PASSWORD>")

        {

            try

            {

                MailMessage Email = new MailMessage();



                // From is both the sender address and the SMTP login name below. An invalid
                // address such as the default "Anonymous" makes MailAddress throw, which jumps to
                // the outer catch and sends nothing.
                Email.From = new MailAddress(this.From);



                foreach (string recipient in Recipients)

                {

                    Email.To.Add(recipient);

                }


                Email.Subject = MailSubject;



                //Attaachement

                foreach (string path in AttachmentsPaths)

                {

                    // Each attachment is tried on its own, so a missing file is logged with the
                    // whole path list and the mail is still sent without it.
                    try

                    {

                        Email.Attachments.Add(new Attachment(path));

                    }

                    catch(Exception e)

                    {

                        sqLogger.writeLog("Failed to add the attachments.", null, null, new List<string>() { e.ToString(), AttachmentsPaths.ToJson() }, 0, true, false, false);

                    }

                }

               

                // A line break follows each fragment, so {"Hello","Done"} gives
                // "Hello<br>Done<br>"; the text is not HTML-escaped.
                foreach(string param in HTMLParams)

                {

                    Email.Body+=param;

                    Email.Body +="<br>";

                }


                Email.IsBodyHtml = true;


                SmtpClient smtp = new SmtpClient(SMTPServerAddress);

                smtp.Port = 587;

                smtp.Credentials = new System.Net.NetworkCredential(this.From, SMTPPassword);

                smtp.EnableSsl = true;


                // Zero or a negative count sends nothing, and an exception on any send stops the
                // remaining copies.
                for (int i = 0; i < NumberOfCopy; ++i)
                {
                    smtp.Send(Email);
                    sqLogger.writeLog("Mail sent.", null, null, null, 0, false, true, false);
                }

            }

            catch(Exception e)

            {

                sqLogger.writeLog("Failed to send the mail.", null, null, new List<string>() { e.ToString(), this.ToJson() }, 0, true, false, false);

            }


        }

      


        //WORKS ONLY IN THE LOCAL

        public void sendThroughOUTLOOK()

        {
            try
            {
                // Goes through Outlook COM interop, so Outlook must be installed where this runs.
                Application oApp = new Application();

                MailItem oMsg;


                oMsg = (MailItem)oApp.CreateItem(OlItemType.olMailItem);


                foreach (string subParam in HTMLParams)

                {

                    oMsg.HTMLBody += subParam;

                    oMsg.HTMLBody += "<br>";

                }



                Recipients recips = oMsg.Recipients;


                foreach (string recip in Recipients)

                {

                    Recipient recipient = recips.Add(recip);

                    // The boolean result of Resolve is ignored, so an entry that does not resolve
                    // stays on the message.
                    recipient.Resolve();

                }


                foreach (string file in AttachmentsPaths)

                {

                    int position = 0;

                    try

                    {

                        // Each attachment is placed after the current plain-text body, and every
                        // file gets the same fixed display name.
                        position = oMsg.Body.Length + 1;


                        const int attachType_by_value = 1;

                        string displayName = "MyAttachment";
                        oMsg.Attachments.Add(file, attachType_by_value, position, displayName);
                    }

                    catch (Exception e)

                    {

                        sqLogger.writeLog("Failed to add the attachments.", null, null, new List<string>() { e.ToString(), AttachmentsPaths.ToJson() }, 0, true, false, false);

                    }

                }



                oMsg.Subject = MailSubject;
                for (int i = 0; i < NumberOfCopy; ++i)
                {
                    oMsg.Send();
                    sqLogger.writeLog("Mail sent.", null, null, null, 0, false, true, false);
                }


                recips = null;

                oMsg = null;

                oApp = null;
            }
            catch (Exception e)
            {
                sqLogger.writeLog("Failed to send the mail.", null, null, new List<string>() { e.ToString(), this.ToJson() }, 0, true, false, false);
            }


        }

    }




    
}
