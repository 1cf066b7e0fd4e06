// Stand-in for the legacy MongoDB driver API (package mongocsharpdriver, not served here):
// only the members SqlA calls, handing the work on to MongoDB.Driver 2.30.
// Its classes keep their state in private fields, so that a job holding them still serializes.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;

namespace MongoDB.Driver
{
    public static class MongoClientExtensions
    {
        public static MongoServer GetServer(this MongoClient client) { return new MongoServer(client); }
    }

    public class MongoServer
    {
        readonly IMongoClient client;
        internal MongoServer(IMongoClient client) { this.client = client; }
        public MongoDatabase GetDatabase(string name) { return new MongoDatabase(client.GetDatabase(name)); }
        public bool DatabaseExists(string name) { return client.ListDatabaseNames().ToList().Contains(name); }
    }

    public class MongoDatabase
    {
        readonly IMongoDatabase db;
        internal MongoDatabase(IMongoDatabase db) { this.db = db; }
        public MongoCollection<T> GetCollection<T>(string name) { return new MongoCollection<T>(db, name); }
    }

    public class MongoCollection<T>
    {
        readonly IMongoDatabase db;
        readonly string name;
        internal MongoCollection(IMongoDatabase db, string name) { this.db = db; this.name = name; }
        IMongoCollection<U> As<U>() { return db.GetCollection<U>(name); }

        /// <summary>
        /// Insert returns nothing here, where the legacy driver returns a WriteConcernResult;
        /// Update and Remove below return nothing in the same way.
        /// </summary>
        public void Insert(T document) { As<T>().InsertOne(document); }
        public void Insert<TNominal>(TNominal document) { As<TNominal>().InsertOne(document); }

        // the first matching document: updated by operators where the keys start with '$', else replaced
        public void Update(QueryDocument query, UpdateDocument update)
        {
            if (update.Names.Any(n => n.StartsWith("$")))
                As<BsonDocument>().UpdateOne(query, update);
            else
                As<BsonDocument>().ReplaceOne(query, update);
        }
        public void Remove(QueryDocument query) { As<BsonDocument>().DeleteMany(query); }
        public MongoCursor<U> FindAs<U>(QueryDocument query) { return new MongoCursor<U>(As<U>(), query); }
        public MongoCursor<U> FindAllAs<U>() { return new MongoCursor<U>(As<U>(), new BsonDocument()); }
    }

    public class MongoCursor<T> : IEnumerable<T>
    {
        readonly IMongoCollection<T> collection;
        readonly BsonDocument query;
        BsonDocument sort;
        int? limit, skip;
        internal MongoCursor(IMongoCollection<T> collection, BsonDocument query) { this.collection = collection; this.query = query; }

        /// <summary>
        /// These setters work even after the cursor has been enumerated, unlike the legacy
        /// MongoCursor, which throws once its first enumeration has frozen it.
        /// </summary>
        public MongoCursor<T> SetSortOrder(BsonDocument sortBy) { sort = sortBy; return this; }
        public MongoCursor<T> SetLimit(int limit) { this.limit = limit; return this; }
        public MongoCursor<T> SetSkip(int skip) { this.skip = skip; return this; }

        public IEnumerator<T> GetEnumerator()
        {
            return collection.Find(query).Sort(sort ?? new BsonDocument()).Skip(skip).Limit(limit).ToEnumerable().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [BsonSerializer(typeof(DocumentSerializer<QueryDocument>))]
    public class QueryDocument : BsonDocument
    {
        public QueryDocument() { }
        public QueryDocument(string name, BsonValue value) : base(name, value) { }
        public QueryDocument(IEnumerable<BsonElement> elements) : base(elements) { }
    }

    [BsonSerializer(typeof(DocumentSerializer<UpdateDocument>))]
    public class UpdateDocument : BsonDocument
    {
        public UpdateDocument() { }
        public UpdateDocument(string name, BsonValue value) : base(name, value) { }
        public UpdateDocument(IEnumerable<BsonElement> elements) : base(elements) { }
    }

    // writes and reads QueryDocument, UpdateDocument and SortByBuilder as plain BSON documents
    public class DocumentSerializer<TDocument> : ClassSerializerBase<TDocument> where TDocument : BsonDocument, new()
    {
        protected override void SerializeValue(BsonSerializationContext context, BsonSerializationArgs args, TDocument value)
        {
            BsonDocumentSerializer.Instance.Serialize(context, new BsonDocument(value));
        }
        protected override TDocument DeserializeValue(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            TDocument document = new TDocument();
            document.AddRange(BsonDocumentSerializer.Instance.Deserialize(context));
            return document;
        }
    }
}

namespace MongoDB.Driver.Builders
{
    // a sort order, one key after another
    [BsonSerializer(typeof(DocumentSerializer<SortByBuilder>))]
    public class SortByBuilder : BsonDocument
    {
        public SortByBuilder Ascending(params string[] keys) { foreach (string k in keys) Add(k, 1); return this; }
        public SortByBuilder Descending(params string[] keys) { foreach (string k in keys) Add(k, -1); return this; }
    }

    public static class SortBy
    {
        public static SortByBuilder Ascending(params string[] keys) { return new SortByBuilder().Ascending(keys); }
        public static SortByBuilder Descending(params string[] keys) { return new SortByBuilder().Descending(keys); }
    }
}
