/*
 * sqJob is the unit of work a task runs: a completion flag, a scheduled time and a dynamic result,
 * with virtual execute, result, renew and copy members for subclasses to override.
 * sqMongoNonQueryJob performs one insert, update or remove on a Mongo collection, chosen by
 * CommandType. It uses QueryDocs as the filter and ObjectDocs as the payload. renew builds a new
 * unexecuted job with the same settings, while copy also carries over IsDone and Result.
 */
using System;
using System.Collections.Generic;
using MongoDB.Driver;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace torreRo
{
    /// <summary>
    /// Registers the subclasses so the driver can store a job array polymorphically and restore
    /// each element as its own type.
    /// </summary>
    [BsonKnownTypes(typeof(sqSqlQueryJob), typeof(sqMongoQueryJob<BsonDocument>))]
    public class sqJob
    {
    
        public bool IsDone;
        public DateTime ExecuteTime;
        /// <summary>
        /// Dynamic so that each subclass can store whatever result it produces; the base executeJob
        /// stores true.
        /// </summary>
        public dynamic Result;
        public sqJob()
        {
            this.ExecuteTime = DateTime.Now;
            // Starts as a non-null placeholder until a job sets a real result.
            this.Result = new object();
            this.IsDone = false;
        }
        public virtual void executeJob()
        {
            this.IsDone = true;
            this.Result = true;
        }
        public virtual dynamic getResult()
        {
            return this.Result;
        }
        public virtual sqJob renew()
        {
            // Unlike copy, renew gives a job with IsDone false and ExecuteTime set to now.
            return new sqJob();
        }
        public virtual sqJob copy()
        {
            sqJob NewJob = new sqJob();
            NewJob.IsDone = this.IsDone;
            NewJob.ExecuteTime = this.ExecuteTime;
            NewJob.Result = this.Result;
            return NewJob;
        }

    }

    public class sqMongoNonQueryJob : sqJob
    {


        sqDB _DB;
        public sqDB DB { get { return this._DB; } set { this._DB = value; } }

        string _CollectionName;
        public string CollectionName { get { return this._CollectionName; } set { this._CollectionName = value; } }

        MongoCollection<BsonDocument> _Collection;
        public MongoCollection<BsonDocument> Collection { get { return this._Collection; } set { this._Collection = value; } }

        QueryDocument _QueryDocs;
        public QueryDocument QueryDocs { get { return this._QueryDocs; } set { this._QueryDocs = value; } }

        object _ObjectDocs;
        public object ObjectDocs { get { return this._ObjectDocs; } set { this._ObjectDocs = value; } }

        sqHelpper.MongoCommand _CommandType;
        public sqHelpper.MongoCommand CommandType { get { return this._CommandType; } set { this._CommandType = value; } }

        /// <summary>
        /// Opens the collection during construction through DB.makeMongoConnection. DB must be set,
        /// and construction throws when the named database does not exist.
        /// </summary>
        public sqMongoNonQueryJob(
            sqDB DB,
            sqHelpper.MongoCommand CommandType= sqHelpper.MongoCommand.update,
            string CollectionName = null,
            QueryDocument QueryDocs=null,
            dynamic ObjectDocs = null ,
            DateTime? QueryTime = null 
            )
        {

            // Without a QueryTime the job is scheduled for the moment of construction.
            if (!QueryTime.HasValue)
            {
                this.ExecuteTime = DateTime.Now;
            }
            else
            {
                this.ExecuteTime = QueryTime.Value;
            }
            this.CommandType = CommandType;
            this.DB = DB;
            this.CollectionName = CollectionName;
            MongoDatabase database = this.DB.makeMongoConnection();
            this.Collection = database.GetCollection<BsonDocument>(this.CollectionName);
            this.QueryDocs = QueryDocs;
            this.ObjectDocs = ObjectDocs;
            this.Result =false;
            this.IsDone = false;
        }
        /// <summary>
        /// Takes an already open collection, so renew and copy can rebuild a job without
        /// reconnecting.
        /// </summary>
        public sqMongoNonQueryJob(
         MongoCollection<BsonDocument> Collection, sqHelpper.MongoCommand CommandType=sqHelpper.MongoCommand.update, QueryDocument QueryDocs = null , object ObjectDocs = null , DateTime? QueryTime = null
         )
        {
            if (!QueryTime.HasValue)
            {
                this.ExecuteTime = DateTime.Now;
            }
            else
            {
                this.ExecuteTime = QueryTime.Value;
            }
            this.CommandType = CommandType;
            this.Collection = Collection;
            this.QueryDocs = QueryDocs;
            this.ObjectDocs = ObjectDocs;
            this.Result = false;
            this.IsDone = false;
        }
        /// <summary>
        /// This generic overload does not override the base executeJob, so a caller must call it
        /// with T, the type ObjectDocs is cast to for insert and update.
        /// </summary>
        public void executeJob<T>()
        {
            // Logs the filter as JSON through the Param argument, marked debug-only.
            sqLogger.writeLog("Start executeJob",null,QueryDocs.ToJson(),null,0,false,true);

            // These are separate ifs, but CommandType holds one value, so at most one branch runs.
            if (CommandType == sqHelpper.MongoCommand.insert)
                this.executeInsertJob<T>();
            if (CommandType == sqHelpper.MongoCommand.update)
                this.executeUpdateJob<T>();
            if (CommandType == sqHelpper.MongoCommand.remove)
                this.executeRemoveJob();
            this.IsDone = true;
        }
        void executeInsertJob<T>()
        {
            sqLogger.writeLog("Start insert", debugOnly: true);
            // ObjectDocs must be a T at runtime, or the cast throws before anything is written.
            this.Collection.Insert<T>((T)ObjectDocs);
            this.Result = true;
        }
        void executeUpdateJob<T>()
        {
            sqLogger.writeLog("Start update", debugOnly: true);
            UpdateDocument UpdateDocs = new UpdateDocument();
            // The whole object becomes the update document, so the first matching document is
            // replaced by it rather than patched field by field.
            UpdateDocs.Add(((T)this.ObjectDocs).ToBsonDocument<T>());
            this.Collection.Update(this.QueryDocs, UpdateDocs);
            this.Result = true;
        }
        void executeRemoveJob()
        {
            sqLogger.writeLog("Start remove", debugOnly: true);
            // Deletes every document that matches QueryDocs.
            this.Collection.Remove(this.QueryDocs);
            this.Result = true;
        }
        public override dynamic getResult()
        {
            return this.Result;
        }

        public override sqJob renew()
        {
            // Passes the old ExecuteTime as QueryTime, so a renewed job keeps the original
            // schedule.
            return new sqMongoNonQueryJob(this.Collection,this.CommandType,this.QueryDocs,this.ObjectDocs,this.ExecuteTime);
        }
        public override sqJob copy()
        {
            sqMongoNonQueryJob NewJob = new sqMongoNonQueryJob(this.Collection,this.CommandType, this.QueryDocs,this.ObjectDocs,this.ExecuteTime);
            NewJob.IsDone = this.IsDone;
            NewJob.Result = this.Result;
            return NewJob;
        }
    }
}
