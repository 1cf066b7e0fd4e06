/*
 * Runs one SQL statement through the OleDb connection from a sqDB and stores the output as a
 * sqQueryTableResult of column titles plus one value list per row. executeJob runs only while
 * IsDone is false and sets IsDone in its finally block, so an instance executes at most once,
 * success or failure; renew gives a fresh job with the same query, and copy keeps time, state and
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using MongoDB.Bson;

namespace torreRo
{
    public class sqSqlQueryJob : sqJob
    {

        public sqDB DB { get; set; }
        public string Query { get; set; }
        public sqQueryTableResult QueryResult { get; set; }
                
        /////////      CONSTRUCTORS     //////////////////////////////
        public sqSqlQueryJob(sqDB DB,string Query="select * from dual",DateTime? QueryTime=null)
        {
            if (!QueryTime.HasValue)
               ExecuteTime = DateTime.Now;
            else
               ExecuteTime = QueryTime.Value;
            

            this.DB = DB;
            this.QueryResult = null;
            this.Query = Query;
            

            this.IsDone = false;
        }
        ////////////////////////         ///////////////


        public override void executeJob()
        {
            OleDbConnection conn = DB.connect();
            OleDbCommand Exec = new OleDbCommand(Query, conn);
            OleDbDataReader data = null;
         
            
            //ADO.NET
            if (!IsDone)
            {
                try
                {
                    conn.Open();
                    data = Exec.ExecuteReader();

                    // Created only after the reader opens, so a failure when opening or executing
                    // leaves QueryResult null, and one while reading leaves a partial table.
                    QueryResult = new sqQueryTableResult(new List<object>() { }, new List<List<object>>() { });


                    for (int i = 0; i < data.FieldCount; ++i)
                    {
                        this.QueryResult.Titles.Add(data.GetName(i));
                    }


                    // A query returning columns id and name with two rows gives two Titles and two
                    // Params lists of two values; database NULLs arrive as DBNull.Value.
                    while (data.Read())
                    {
                        object[] args = new object[data.FieldCount];
                        List<object> Param = new List<object>();

                        data.GetValues(args);

                        foreach (Object prm in args)
                        {
                            Param.Add(prm);
                        }

                        QueryResult.Params.Add(Param);

                    }

                    data.Close();


                    sqLogger.writeLog("Query job is succssesflly done.", null, Query, null, 0, false, true, false);
                }
                catch (Exception ex)
                {
                    sqLogger.writeLog("Failed to execute the job.", null, null, new List<string>() { ex.ToString(), this.ToJson() }, 0, true, false, false);
                }
                finally
                {
                    // Closing here covers a reader left open by an exception; since IsDone is set
                    // even on failure, a failed job needs renew to run again.
                    if (data != null)
                        data.Close();

                    if (conn.State == ConnectionState.Open)
                        conn.Close();

                    this.ExecuteTime = DateTime.Now;
                    this.IsDone = true;
                }
            }
 

        }

        public override object getResult()
        {
            return QueryResult;
        }

        public override sqJob renew()
        {
           return new sqSqlQueryJob(DB,Query);
        }

        public override sqJob copy()
        {
            sqSqlQueryJob qj = new sqSqlQueryJob(DB, Query,ExecuteTime);
            qj.IsDone = IsDone;
            qj.QueryResult = QueryResult;

            return qj;
        }

    }
}
