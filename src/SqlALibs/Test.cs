/*
 * This console entry point writes a start log entry and builds a mail settings object, a Mongo
 * database description and a job that reads log entries. It then waits for Enter, wraps the job in
 * a new task and inserts that task into the TaskList collection of the local SqlA database.
 * Nothing is read back; the program ends after the insert.
 */
using System;
using System.Collections.Generic;
using torreRo;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB;
using Newtonsoft;
using Newtonsoft.Json;
using MongoDB.Bson.Serialization;
using System.Data.OleDb;


namespace torreRo
{
    public class Test
    {
        static void Main(string[] args)
        {
            
            sqLogger.writeLog(LogMessage: "SqlA Start!");
       
            string[] To = { "alerts@mailer.example" };
            sqMail Email = new sqMail(null, To, "alerts@mailer.example", 1, null, "This is a simple task.");
            sqDB db = new sqDB(Name: "SqlADB", Host: "localhost", ServiceName: "SqlA", DBType: "Mongo", Port: "27017", UserName: "sqla", Password: "<db-password>");
            // Queries the Logs collection through db, taking at most 100 entries with Time as the
            // sort key. The paired bool selects the direction for that key.
            sqMongoQueryJob<sqLog> LogJob = new sqMongoQueryJob<sqLog>(db,"Logs",Limit:100,Sort:new List<Tuple<string,bool>>{ Tuple.Create("Time",true) });
            // Blocks until the user presses Enter, so the task is only built and stored after
            // that.
            Console.ReadLine();
            string Name = "SimpleTasK";
            string Creator = "SqlA";

                sqTask NewTask = new sqTask(Name,
                                            Creator,
                                            new sqJob[]{ LogJob },
                                            true,
                                            default(DateTime),
                                            default(DateTime),
                                            null,
                                            true,
                                            true,
                                            Email,
                                            "This is a simple task.",
                                            true,
                                            true,
                                            true,
                                            false, 
                                            false);

            // Opens a separate client with its own fixed connection string rather than going
            // through db. It uses the same legacy MongoServer API as sqDB.
            MongoClient MC = new MongoClient("mongodb://localhost:27017/SqlA");
            MongoServer MServer = MC.GetServer();
            MongoDatabase db1 = MServer.GetDatabase("SqlA");
            MongoCollection<sqTask> TC = db1.GetCollection<sqTask>("TaskList");
            // The driver serializes the whole task, including its job array, into one TaskList
            // document.
            TC.Insert(NewTask);
        }
        
    }

}
