/*
 * A static logger that records a message together with its calling context. DebugMode, ToDB and
 * ToFile are shared switches for all callers. A debug-only message outside debug mode is only
 * echoed to the console; otherwise a BSON entry is built, inserted into the Logs collection of the
 * local SqlA database and/or appended to a file. Failures while capturing context, building the
 * entry or inserting it set the result to false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using MongoDB.Driver;
using MongoDB.Bson;

namespace torreRo
{
    public static class sqLogger
    {
        public static bool DebugMode = false;
        public static bool ToDB = true;
        public static bool ToFile = false;
        public static string FilePath = "SqlA.log";
        public static bool writeLog(
                            string LogMessage = null,
                            string TaskName = null,
                            string Param = null,
                            List<string> Params = null,
                            int LogID = 0,
                            bool isError =false,
                            bool debugOnly = false,
                            bool CreateMessageBox = false 
                            )
        {
            bool Success = true;
          
            // When DebugMode is off, a debug-only message skips the database and the file but is
            // still printed and can still raise a message box.
            if (debugOnly && !DebugMode)
            {
                Console.WriteLine(LogMessage);
                if (CreateMessageBox)
                {
                    showMessageBox(LogMessage);
                }
                return Success;
            }

            BsonDocument CallingData;
            try
            {
                
                CallingData = new BsonDocument();
                // Frame 0 is writeLog itself, so frame 1 is the method that called it and frame 2
                // is that method's caller. On a shallower stack GetMethod fails, and the catch
                // leaves an empty context.
                CallingData.Add("Classs", new StackFrame(1, true).GetMethod().ReflectedType.Name);
                CallingData.Add("Method", new StackFrame(1, true).GetMethod().Name);
                CallingData.Add("Thread", new BsonDocument().Add("Name", BsonValue.Create(Thread.CurrentThread.Name))
                                                            .Add("Id", Thread.CurrentThread.ManagedThreadId)
                                                            .Add("IsAlive", Thread.CurrentThread.IsAlive.ToString()));
                CallingData.Add("Caller", new BsonDocument().Add("Classs", new StackFrame(2, true).GetMethod().ReflectedType.Name)
                                                            .Add("Method", new StackFrame(2, true).GetMethod().Name));
                
            }
            catch
            {
                CallingData = new BsonDocument();
                Success = false;
            }
            BsonArray _Params= new BsonArray();
            if (Params == null)
                Params = new List<string>() { };
            // The single Param always comes first, followed by each entry of Params. For example,
            // Param "a" with Params {"b"} gives ["a","b"].
            _Params.Add(BsonValue.Create(Param));
            foreach (string param in Params)
                _Params.Add(BsonValue.Create(param));

            BsonDocument BLog;
            try
            {
                BLog = new BsonDocument()
                       .Add("IsError", isError)
                       .Add("CallingData", CallingData)
                       .Add("TaskName", BsonValue.Create(TaskName))
                       .Add("LogMessage", BsonValue.Create(LogMessage))
                       .Add("LogID", LogID)
                       .Add("Params", _Params)
                       .Add("Time", DateTime.Now);
            }
            catch
            {
                BLog = new BsonDocument();
                Success = false;
            }
            
            if (ToDB)
            {
                try
                {
                    // A default MongoClient connects to the local server on the default port, and
                    // a new client is created on every call.
                    MongoClient MClient = new MongoClient();
                    MongoServer MServer = MClient.GetServer();
                    MongoDatabase MDb = MServer.GetDatabase("SqlA");
                    MongoCollection<BsonDocument> MC = MDb.GetCollection<BsonDocument>("Logs");
                    MC.Insert(BLog);
                    // The console echo comes only after a successful insert, so with ToDB false a
                    // non-debug message is not printed.
                    Console.WriteLine(LogMessage);
                }
                catch
                {
                    Success = false;
                }
            }

            if (ToFile)
            {
                // Append mode creates the file when it is missing. Each entry becomes one line
                // holding the BSON document's text form. File errors are not caught and reach the
                // caller.
                System.IO.FileStream FS = new System.IO.FileStream(FilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                System.IO.StreamWriter SW = new System.IO.StreamWriter(FS);
                SW.Write(BLog.ToString() + "\n");
                SW.Close();
            }

            if (CreateMessageBox)
            {
                showMessageBox(LogMessage);
            }

            // False when any earlier step failed, even though part of the entry may already have
            // been written.
            return Success;
       
        }

        //WPF's message box, in its own method: where WPF is missing only this call fails
        static void showMessageBox(string LogMessage)
        {
            System.Windows.MessageBox.Show(LogMessage);
        }
    }
 
}
