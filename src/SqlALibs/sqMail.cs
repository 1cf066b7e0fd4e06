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



                Email.From = new MailAddress(this.From);



                foreach (string recipient in Recipients)

                {

                    Email.To.Add(recipient);

                }


                Email.Subject = MailSubject;



                //Attaachement

                foreach (string path in AttachmentsPaths)

                {

                    try

                    {

                        Email.Attachments.Add(new Attachment(path));

                    }

                    catch(Exception e)

                    {

                        string msg = "Failed to add the attachments.";

                        bool showMsg = true;

                        List<string> details = new List<string>() { e.ToString(), AttachmentsPaths.ToJson() };


                        sqLogger.writeLog(msg, null, null, details, 0, showMsg, false, false);

                    }

                }

               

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


                for (int i = 0; i < NumberOfCopy; ++i)
                {
                    smtp.Send(Email);
                    sqLogger.writeLog("Mail sent.", null, null, null, 0, false, true, false);
                }

            }

            catch(Exception e)

            {

                string msg = "Failed to send the mail.";

                bool showMsg = true;

                List<string> details = new List<string>() { e.ToString(), this.ToJson() };


                sqLogger.writeLog(msg, null, null, details, 0, showMsg, false, false);

            }


        }

      


        //WORKS ONLY IN THE LOCAL

        public void sendThroughOUTLOOK()

        {
            try
            {
                Application oApp = new Application();

                MailItem oMsg;


                oMsg = (MailItem)oApp.CreateItem(OlItemType.olMailItem);


                foreach (string subParam in HTMLParams)

                {

                    oMsg.HTMLBody += subParam;

                    oMsg.HTMLBody += "<br>";

                }



                Recipients recips = (Recipients)oMsg.Recipients;


                foreach (string recip in Recipients)

                {

                    Recipient recipient = (Recipient)recips.Add(recip);

                    recipient.Resolve();

                }


                foreach (string file in AttachmentsPaths)

                {

                    int sourceFIle = 0;

                    try

                    {

                        sourceFIle = oMsg.Body.Length + 1;


                        const int attachType_by_value = 1;

                        string displayName = "MyAttachment";
                        var oAttachment = oMsg.Attachments.Add(file, attachType_by_value, sourceFIle, displayName);
                    }

                    catch (Exception e)

                    {

                        string msg = "Failed to add the attachments.";

                        bool showMsg = true;

                        List<string> details = new List<string>() { e.ToString(), AttachmentsPaths.ToJson() };


                        sqLogger.writeLog(msg, null, null, details, 0, showMsg, false, false);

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
                string msg = "Failed to send the mail.";

                bool showMsg = true;

                List<string> details = new List<string>() { e.ToString(), this.ToJson() };

                sqLogger.writeLog(msg, null, null, details, 0, showMsg, false, false);
            }


        }

    }




    
}
