/*
 * Wraps a MongoDB find on one collection as a sqJob that can be run, read, renewed and copied. A
 * job is built either from a sqDB and collection name, which connects and looks up the collection
 * at construction, or from a collection handle, which leaves DB null. The parameterless executeJob
 * applies the optional filter, multi-key sort, Limit and Skip, loads every match as ResultsAsT
 * into a sqQueryTreeResult and marks the job done. renew builds an unexecuted job with the same
 * settings; copy also carries over the result and state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Windows;
using MongoDB.Driver.Builders;




namespace torreRo
{
    public class sqMongoQueryJob<ResultsAsT>:sqJob
    {
        public sqDB DB { get; set; }
        public string CollectionName { get; set; }
        public QueryDocument QueryDocs { get; set; }
        public sqQueryTreeResult<ResultsAsT> QueryResult { get; set; }

        /// <summary>
        /// MongoDB collection of the Query
        /// </summary>
        public MongoCollection<BsonDocument> Collection { get; set; }

        /// <summary>
        /// if -1 no limit to the query output or no effect
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// same as limit but for not passing the skip passed number of documents
        /// </summary>
        public int Skip { get; set; }

        /// <summary>
        /// if the query sort is null no effect,
        /// </summary>
        public List<Tuple<string, bool>> Sort { get; set; }


        /////////      CONSTRUCTORS     ////////////////////////////////////////////////////
        public sqMongoQueryJob(sqDB DB, string CollectionName = null, QueryDocument QueryDocs = null, DateTime? QueryTime = null,int Limit=-1,int Skip=-1,List<Tuple<string,bool>> Sort=null)
        {
            if (!QueryTime.HasValue)
                ExecuteTime = DateTime.Now;
            else
                ExecuteTime = QueryTime.Value;


                this.DB = DB;
                this.QueryDocs = QueryDocs;
                this.QueryResult = null;
                this.CollectionName = CollectionName;
                this.IsDone = false;


                // The collection is resolved here, so CollectionName must be given to this
                // constructor; the DB is also printed to the console as JSON.
                var database = this.DB.makeMongoConnection();

                Console.WriteLine(this.DB.ToJson());

                this.Collection = database.GetCollection<BsonDocument>(this.CollectionName);
                this.Limit = Limit;
                this.Skip = Skip;
                this.Sort = Sort;
        }

        public sqMongoQueryJob(MongoCollection<BsonDocument> collection, QueryDocument QueryDocs = null, DateTime? QueryTime = null, int Limit = -1, int Skip = -1, List<Tuple<string, bool>> Sort = null)
        {
            if (!QueryTime.HasValue)
                ExecuteTime = DateTime.Now;
            else
                ExecuteTime = QueryTime.Value;


            this.QueryDocs = QueryDocs;
            this.QueryResult = null;
            this.CollectionName = CollectionName;
            this.IsDone = false;

            // DB stays null on this path, and renew and copy test that to rebuild the job from
            // this same collection handle.
            this.Collection = collection;
            this.Limit = Limit;
            this.Skip = Skip;
            this.Sort = Sort;
        }
        ////////////////////////                                ////////////

        public void executeJob(int limit=0,int skip=0, string[] sortBy=null,sqHelpper.SortType SortType= sqHelpper.SortType.Descending)
        {
            // Unlike the parameterless overload, this ignores the Limit, Skip and Sort properties,
            // treats 0 as no limit or skip, sorts all keys in one direction, and leaves IsDone
            // unchanged.
            List <ResultsAsT> res = new List<ResultsAsT>();
            var collection = this.Collection;
            MongoCursor<ResultsAsT> li;


            if (this.QueryDocs != null)
            {
                li = collection.FindAs<ResultsAsT>(this.QueryDocs);
            }
            else
            {
                li = collection.FindAllAs<ResultsAsT>();
            }

            if (sortBy != null)
            { 
                if (SortType == sqHelpper.SortType.Descending)
                    li.SetSortOrder(SortBy.Descending(sortBy));
                else
                    li.SetSortOrder(SortBy.Ascending(sortBy));
            }

            if (limit != 0)
                li.SetLimit(limit);
            if (skip != 0)
                li.SetSkip(skip);

            foreach (ResultsAsT item in li)
                res.Add(item);

            QueryResult = new sqQueryTreeResult<ResultsAsT>(res);
            this.ExecuteTime = DateTime.Now;
        }



        public override void executeJob()
        {
            List<ResultsAsT> res = new List<ResultsAsT>();
            var collection = this.Collection;
            MongoCursor<ResultsAsT> li;


            if (this.QueryDocs != null)
            {
                li = collection.FindAs<ResultsAsT>(this.QueryDocs);
            }
            else
            {
                li = collection.FindAllAs<ResultsAsT>();
            }

            // Item2 picks each key's direction, true descending and false ascending, in list
            // order: [("date",true),("name",false)] sorts by date descending, then name ascending.
            if (this.Sort!=null && Sort.Count()>0) 
            {
                // An exception while building or applying the sort is swallowed and the query runs
                // unsorted.
                try
                {
                    SortByBuilder sortBy = new SortByBuilder();
                    foreach (Tuple<string, bool> item in Sort)
                    {
                        if (!item.Item2)
                            sortBy.Ascending(item.Item1);
                        else
                            sortBy.Descending(item.Item1);
                    }
                    li.SetSortOrder(sortBy);
                }
                catch { }
            }

            // Only positive values take effect, so the default -1 and 0 both mean no limit; Skip
            // follows the same rule.
            if (Limit>0)
            {
                li.SetLimit(Limit);
            }

            if (Skip>0)
            {
                li.SetSkip(Skip);
            }
                

            // Enumerating the cursor sends the query, and every matching document is held in
            // memory.
            foreach (ResultsAsT item in li)
            {
                res.Add(item);
            }

            QueryResult = new sqQueryTreeResult<ResultsAsT>(res);
            // ExecuteTime is overwritten with the completion time, replacing the time given to the
            // constructor.
            this.ExecuteTime = DateTime.Now;
            this.IsDone = true;
        }

        public override object getResult()
        {
            return this.QueryResult;
        }

        public override sqJob renew()
        {
            // No time is passed, so the new job's ExecuteTime is now, with IsDone false and
            // QueryResult null.
            return DB == null ? new sqMongoQueryJob<ResultsAsT>(Collection, QueryDocs, null, Limit, Skip, Sort) : new sqMongoQueryJob<ResultsAsT>(DB, CollectionName, QueryDocs,null,Limit,Skip,Sort);
        }


        public override sqJob copy()
        {
            // Keeps the original ExecuteTime, then copies IsDone and QueryResult so the copy
            // reports the same state and result without re-running.
            sqMongoQueryJob<ResultsAsT> qj = DB == null ? new sqMongoQueryJob<ResultsAsT>(Collection, QueryDocs, ExecuteTime, Limit, Skip, Sort) : new sqMongoQueryJob<ResultsAsT>(DB, CollectionName, QueryDocs, ExecuteTime, Limit, Skip, Sort);
            qj.IsDone = IsDone;
            qj.QueryResult = QueryResult;


            return qj;

        }
    }
}
