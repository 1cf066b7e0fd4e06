/*
 * Runs a set of sqJob objects on a schedule, then decides for each result whether to mail it and
 * whether to save it as a CSV file. runTask is the entry point. When NextRunTime has passed, or
 * justRun is set, it executes every job and collects the results. It applies the mail rules to
 * each sqQueryTableResult, writes files, records IsOk, snapshots the jobs into LastJobs through
 * renewJobs, and advances NextRunTime by Frequency days. Comparisons on a later run read LastJobs,
 * so renewJobs has to run after the results are used and before the next run. FilesDirectory and
 * SMTPServerAddress are static and shared by every task.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace torreRo
{
    /// <summary>
    /// Holds one task's schedule, mail options and its current and previous job sets; the whole
    /// object is written and read through ToJson and BsonSerializer.
    /// </summary>
    public class sqTask
    {
        /// <summary>
        /// Equals compares tasks by this value alone.
        /// </summary>
        public ObjectId Id { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string Creator { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Jobs executed by the next runTask; renewJobs replaces each entry with its renewed form
        /// after a run.
        /// </summary>
        public sqJob[] CurrentJobs { get; set; }
        /// <summary>
        /// Copies of the jobs as they stood after the previous run; not set by the constructor,
        /// filled by renewJobs, and read by getLastResults for comparison.
        /// </summary>
        public sqJob[] LastJobs { get; set; }
        public DateTime LastRunTime { get; set; }
        public DateTime NextRunTime { get; set; }
        public DateTime FirstRunTime { get; set; }
        public DateTime ExpirationTime { get; set; }
        /// <summary>
        /// Interval in days; next adds it to NextRunTime and back subtracts it.
        /// </summary>
        public double Frequency { get; set; }
        public bool SaveResultInFile { get; set; }
        public bool SendMail { get; set; }
        public sqMail MailTamplate { get; set; }
        public string MailDefualtText { get; set; }
        public bool SendIfResultEmplty { get; set; }
        public bool CompareToLastResults { get; set; }
        public bool SendIfNoDiff { get; set; }
        public bool SendOnlyTheDiff { get; set; }
        public bool SendLogs { get; set; }
        /// <summary>
        /// True from construction until the first runTask completes; while true,
        /// applyResultsSettings skips the comparison with last results.
        /// </summary>
        public bool TaskFirstTime { get; set; }
        public bool IsOk { get; set; }
        /// <summary>
        /// Static, so every task writes its CSV result files into this one directory.
        /// </summary>
        public static string FilesDirectory = @"c:\temp";
        public static string SMTPServerAddress = "smtp.gmail.com";



        ///<summary>
        ///<para>Primary constractor</para>
        ///</summary>
        public sqTask(string Name, string Creator, sqJob[] Jobs, bool IsActive=true,
            DateTime FirstRunTime=new DateTime(), 
            DateTime ExpirationTime=new DateTime(),
            double? Frequency=null,
            bool SaveResultInFile = true,
            bool SendMail = true, sqMail MailTamplate = null, string MailDefualtText = "",
            bool SendIfResultEmplty = true, bool CompareToLastResults = true,
            bool SendIfNoDiff = false, bool SendOnlyTheDiff = false, bool SendLogs = false)
        {

            this.IsActive = IsActive;
            this.Name = Name;
            this.Creator = Creator;
            CreateTime = DateTime.Now;
            CurrentJobs = Jobs;
            // DateTime defaults must be constants, so default(DateTime) serves as "not given";
            // passing DateTime.MinValue explicitly also means now.
            if (FirstRunTime == new DateTime())
                FirstRunTime = DateTime.Now;
            this.FirstRunTime = FirstRunTime;
            if(ExpirationTime==new DateTime())
                ExpirationTime=DateTime.Now.AddYears(1);
            this.ExpirationTime = ExpirationTime;
            // MinValue here marks a task that has not yet run.
            LastRunTime = new DateTime();
            // The first run is scheduled at FirstRunTime, so runTask fires as soon as that time is
            // reached.
            NextRunTime = this.FirstRunTime;
            // The parameter is nullable so that its default can stand for one day.
            if (Frequency == null)
                Frequency = 1;
            this.Frequency = (double)Frequency;
            this.SaveResultInFile = SaveResultInFile;
            this.SendMail = SendMail;
            // Without a template the task mails through a default sqMail built here, so
            // MailTamplate is never null after construction.
            if (MailTamplate == null)
                MailTamplate = new sqMail(null, null, "Anonymous", 1, null, "This is an automatic message");
            this.MailTamplate = MailTamplate;
            this.MailDefualtText = MailDefualtText;
            this.SendIfResultEmplty = SendIfResultEmplty;
            this.CompareToLastResults = CompareToLastResults;
            this.SendIfNoDiff = SendIfNoDiff;
            this.SendOnlyTheDiff = SendOnlyTheDiff;
            this.SendLogs = SendLogs;
            TaskFirstTime = true;

            sqLogger.writeLog("New sqTask has been created.", this.Name, this.Creator);
        }
        ///<summary>
        ///<para>Turn task to active mode</para>
        ///</summary>
        public void turnOn()
        {
            IsActive = true;

            sqLogger.writeLog("The task is turned on.", Name);
        }
        ///<summary>
        ///<para>Turn task to non active mode</para>
        ///</summary>
        public void turnOff()
        {
            IsActive = false;

            sqLogger.writeLog("The task is turned off.", Name);
        }
        ///<summary>
        ///<para>Change task active mode</para>
        ///</summary>
        public void changeTaskActiveState()
        {
            // Toggles through turnOn and turnOff so each change is logged.
            if (!IsActive) turnOn();
            else turnOff();
        }
        ///<summary>
        ///<para>Dump sqTask to JSON file</para>
        ///</summary>
        public void dump(string FilePath)
        {
            try
            {
                System.IO.File.WriteAllText(FilePath, this.ToJson());
            }
            catch(Exception ex)
            {
                // Errors are logged and printed, not rethrown, so the caller gets no signal that
                // the file was not written.
                sqLogger.writeLog("Faild to dump the task", Name,  ex.ToJson(),null,0,true);
                Console.WriteLine(ex.ToString());
            }
        }
        ///<summary>
        ///<para>Load JSON file to sqTask</para>
        ///</summary>
        public sqTask load(string FilePath)
        {
            try
            {
                // Builds a new sqTask from the file and leaves this instance unchanged; the caller
                // must use the returned object, which is null on failure.
                return BsonSerializer.Deserialize<sqTask>(System.IO.File.ReadAllText(FilePath));
            }
            catch (Exception ex)
            {
                sqLogger.writeLog("Faild to dump the task", Name,  ex.ToJson(), null, 0, true);
                Console.WriteLine(ex.ToString());
                return null;
            }
        }
        ///<summary>
        ///<para>Set new time to run the task.</para>
        ///</summary>
        public void setNextRunTime(DateTime time=new DateTime())
        {
            // Calling with no argument makes the task due immediately.
            if (time == new DateTime())
                time = DateTime.Now;
            NextRunTime = time;
        }
        ///<summary>
        ///<para>Get time of next time to run the task.</para>
        ///</summary>
        ///<return name="DateTime">Time of next task run.</return>
        public DateTime getNextRunTime()
        {
            return NextRunTime;
        }
        ///<summary>
        ///<para>Trigger task to run.</para>
        ///</summary>
        public void runTask(bool justRun=false)
        {
            // Both sides are converted to UTC before comparing; e.g. NextRunTime 08:00 and now
            // 09:30 runs the task, while 10:00 logs that it is not due.
            if (NextRunTime.ToUniversalTime() <= DateTime.Now.ToUniversalTime() || justRun)
            {
                sqLogger.writeLog("Task Start Running.", Name);

                if (TaskFirstTime)
                    sqLogger.writeLog("Task first run.", Name);

                executeJobs();

                List<object> results = getResults();

                // Only sqQueryTableResult results get mail and file handling; results of any other
                // type are skipped. The loop index is passed on as the position used to look up
                // the matching last result.
                for (int i = 0; i < results.Count(); i++)
                {
                    if (results[i].GetType() == typeof(sqQueryTableResult))
                    {
                        bool toSend = applyResultsSettings((sqQueryTableResult)results[i], i);
                        if (SendMail && toSend)
                        {
                            // applyResultsSettings has just filled the template's HTMLParams for
                            // this result, so each qualifying result is sent as its own mail.
                            MailTamplate.sendThroughSMTP(SMTPServerAddress,"<SMTP_PASSWORD>");
                            sqLogger.writeLog("Mail sent.", Name, MailTamplate.MailSubject);
                        }
                        if (SaveResultInFile)
                        {
                            ((sqQueryTableResult)results[i]).makeFile(Path.Combine(FilesDirectory, NextRunTime.ToString().Replace('/', '.').Replace(':', '-') + "." + Name + "." + i + ".csv"));
                            sqLogger.writeLog("Result saved in file.", Name,
                                    Path.Combine(FilesDirectory, NextRunTime.ToString().Replace('/', '.').Replace(':', '-') + "." + Name + "." + i + ".csv"));
                        }
                    }
                }
                // isOk runs before renewJobs so that IsDone is read from the jobs that just
                // executed.
                isOk();
                renewJobs();
                // A forced run keeps the existing schedule; only a due run advances NextRunTime.
                if (!justRun)
                    next();
                TaskFirstTime = false;
                sqLogger.writeLog("Task is successfully completed.", Name);
            }
            else
                sqLogger.writeLog("Task not need to run yet.", Name);
        }
        ///<summary>
        ///<para>Execute all jobs of the task.</para>
        ///</summary>
        public void executeJobs()
        {
            // A failing job is logged, and the remaining jobs still run.
            foreach (sqJob job in CurrentJobs)
            {
                try
                {
                    job.executeJob();
                }
                catch (Exception ex)
                {
                    sqLogger.writeLog("Error: Can't run job.", Name, null, new List<string> { ex.ToString(), job.ToJson() }, 0, true);
                }
            }
        }
        ///<summary>
        ///<para>Get results for every jobs of the task.</para>
        ///</summary>
        ///<return name="List&lt;object[]&gt;">All job results</return>
        public List<object> getResults()
        {
            // A job whose result cannot be read is left out, so the list can be shorter than
            // CurrentJobs.
            List<object> results = new List<object>();
            foreach (sqJob job in CurrentJobs)
            {
                try
                {
                    results.Add(job.getResult());
                }
                catch (Exception ex)
                {
                    sqLogger.writeLog("Error: Can't access the job result.", Name, ex.ToString(), null, 0, true);
                }
            }
            return results;
        }
        ///<summary>
        ///<para>Get last results for every jobs of the task.</para>
        ///</summary>
        ///<return name="List&lt;object[]&gt;">All job results</return>
        public List<object> getLastResults()
        {
            List<object> results = new List<object>();
            // Reads the snapshot that renewJobs made at the end of the previous run.
            foreach (sqJob job in LastJobs)
            {
                try
                {
                    results.Add(job.getResult());
                }
                catch (Exception ex)
                {
                    sqLogger.writeLog("Error: Can't access the job result.", Name, ex.ToString(), null, 0, true);
                }
            }
            return results;
        }
        ///<summary>
        ///<para>Apply result settings.</para>
        ///</summary>
        ///<return name="bool">True if the result is to be mailed.</return>
        public bool applyResultsSettings(sqQueryTableResult result, int jobIndex)
        {
            //Wont to send if the result is empty?
            if (result.isEmpty()) sqLogger.writeLog("Query results is empty.", Name);
            // Continues unless the result is empty and SendIfResultEmplty is false; an empty
            // result with SendIfResultEmplty true still goes on to the mail rules.
            if (!(!result.isNotEmpty() && !SendIfResultEmplty))
            {
                //Wont to check defferent from the last results?
                if (CompareToLastResults && !TaskFirstTime)
                {
                    sqLogger.writeLog("Comparring to the last results.", Name);
                    //Compre to last results
                    sqQueryTableResult[] diffs = result.compareSqResult((sqQueryTableResult)getLastResults()[jobIndex]);
                    if (diffs[1].isEmpty() && diffs[2].isEmpty())
                        sqLogger.writeLog("Query results is equle to the last results.", Name);
                    //If the result are not emptys or SendIfNoDiff is true
                    if (diffs[1].isNotEmpty() || diffs[2].isNotEmpty() || SendIfNoDiff)
                    {
                        //Wont to send only the differents?
                        if (SendOnlyTheDiff)
                        {
                            // Only the added and dropped tables become mail parameters.
                            MailTamplate.HTMLParams = new string[] {
                                diffs[1].makeHtmlMessage("Added resulrs", "lightgreen"),
                                diffs[2].makeHtmlMessage("Droped resulrs", "lightgreen")
                            };
                        }
                        else
                        {
                            // The equal rows are added as a third parameter after the two change
                            // tables.
                            MailTamplate.HTMLParams = new string[] {
                                diffs[1].makeHtmlMessage("Added resulrs", "lightgreen"),
                                diffs[2].makeHtmlMessage("Droped resulrs", "lightgreen"),
                                diffs[0].makeHtmlMessage("Equels resulrs", "lightgreen")
                            };
                        }
                        return true;

                    }
                }
                else
                {
                    // Without a comparison, the whole result is rendered with MailDefualtText as
                    // its heading text.
                    MailTamplate.HTMLParams = new string[] {
                        result.makeHtmlMessage(MailDefualtText)
                    };
                    return true;
                }
            }
            // Reached for an empty result that should not be sent, or for an unchanged result when
            // SendIfNoDiff is false.
            return false;
        }
        ///<summary>
        ///<para>Save the last jobs in lastJobs arry and copy every job to new sqJob with oparation of renew.</para>
        ///</summary>
        public void renewJobs()
        {
            try
            {
                // LastJobs is rebuilt on every run. For each index, copy runs before renew, so the
                // snapshot keeps the executed job with its result while CurrentJobs gets a job
                // ready for the next run.
                LastJobs = new sqJob[CurrentJobs.Count()];
                for (int i = 0; i < CurrentJobs.Count(); i++)
                {
                    LastJobs[i] = CurrentJobs[i].copy();
                    CurrentJobs[i] = CurrentJobs[i].renew();
                }
            }
            catch (Exception ex)
            {
                // An exception partway through leaves the jobs before it renewed and the rest as
                // they were.
                sqLogger.writeLog("Error: Failed to renew jobs.", Name, ex.ToString());
            }
        }
        ///<summary>
        ///<para>Set next run time.
        ///<para>By default the time addes by RunInterval property.</para></para>
        ///</summary>
        public void next(double? DaysToAdd=null, bool isRun=true)
        {
            try
            {
                if (DaysToAdd == null)
                    DaysToAdd = Frequency;

                // Adds to the scheduled time, not to now, so a late run keeps its phase; e.g.
                // Frequency 1.5 moves 08:00 to 20:00 the next day.
                NextRunTime = NextRunTime.AddDays((double)DaysToAdd);

                // With isRun false only the schedule moves; nextToNow relies on this.
                if (isRun)
                {
                    LastRunTime = DateTime.Now;
                    sqLogger.writeLog("Task next run time sets.", Name, NextRunTime.ToLocalTime().ToString());
                }
            }
            catch (Exception ex)
            {
                sqLogger.writeLog("Failed set task new timing.", Name, ex.ToString(),null,0,true);
            }
        }
        ///<summary>
        ///<para>Set next run time.
        ///<para>By default the time addes by RunInterval property.</para></para>
        ///</summary>
        public void back(double? DaysToAdd = null, bool isRun = true)
        {
            try
            {
                // With no argument the step is minus Frequency; an explicit DaysToAdd is added as
                // given.
                if (DaysToAdd == null)
                    DaysToAdd = Frequency*(-1d);

                NextRunTime = NextRunTime.AddDays((double)DaysToAdd);

                if (isRun)
                {
                    LastRunTime = DateTime.Now;
                    sqLogger.writeLog("Task next run time sets.", Name, NextRunTime.ToLocalTime().ToString());
                }
            }
            catch (Exception ex)
            {
                sqLogger.writeLog("Failed set task new timing.", Name, ex.ToString(), null, 0, true);
            }
        }
        ///<summary>
        ///<para>Set next run time.
        ///<para>By default the time addes by RunInterval property.</para></para>
        ///</summary>
        public void nextToNow(sqHelpper.NextType until)
        {
            // Steps NextRunTime by Frequency until it is the first slot after now. With Frequency
            // 1 and NextRunTime 2.5 days ago, two next calls bring it to 0.5 days ago and a third
            // to 0.5 days ahead. The next pass moves it back, then forward again, which clears
            // both flags. Starting 2.5 days ahead, back steps bring it to 0.5 days ago, and one
            // next returns it to 0.5 days ahead.
            DateTime now = DateTime.Now;
            bool forward = true;
            bool backward = true;
            while (forward || backward)
            {
                if (NextRunTime >= now)
                {
                    backward = false;
                    back(isRun: false);
                }
                if (NextRunTime <= now)
                {
                    forward = false;
                    next(isRun:false);
                }
            }
            // NextType.before takes one step back, to the last slot at or before now.
            if (until == sqHelpper.NextType.before)
                back(isRun: false);
        }
        ///<summary>
        ///<para>Checking the IsDone property of every job. 
        ///<para>IsDone is true if no error foberth.</para></para>
        ///</summary>
        public void isOk()
        {
            // IsOk is true only if every current job reports IsDone; an empty job array gives
            // true.
            bool result = true;
            foreach (sqJob job in this.CurrentJobs)
            {
                if (!job.IsDone)
                    result = false;
            }
            this.IsOk = result;
        }
        public override bool Equals(object obj)
        {
            // Exact type match, so an instance of a subclass never equals an sqTask.
            if (obj != null && obj.GetType() == typeof(sqTask))
            {
                return (Id == ((sqTask)obj).Id);
            }
            else
                return false;
        }
    }
}
