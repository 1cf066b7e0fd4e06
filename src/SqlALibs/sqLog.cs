/*
 * A plain data class for one log entry in the Logs collection. Its properties match the fields
 * sqLogger.writeLog stores: error flag, task name, message, time, parameter list, numeric id and
 * calling context.
 */
using System;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization.Attributes;

namespace torreRo
{
    public class sqLog
    {
        /// <summary>
        /// The driver maps a property named Id to the document's _id by convention.
        /// </summary>
        ObjectId _Id;
        public ObjectId Id { get { return this._Id; } set { this._Id = value; } }

        bool _IsError;
        public bool IsError { get { return this._IsError; } set { this._IsError = value; } }

        string _TaskName;
        public string TaskName { get { return this._TaskName; } set { this._TaskName = value; } }

        string _LogMessage;
        public string LogMessage { get { return this._LogMessage; } set { this._LogMessage = value; } }

        DateTime _Time;
        public DateTime Time { get { return this._Time; } set { this._Time = value; } }

        string[] _Params;
        public string[] Params { get { return this._Params; } set { this._Params = value; } }

        int _LogID;
        public int LogID { get { return this._LogID; } set { this._LogID = value; } }

        BsonDocument _CallingData;
        public BsonDocument CallingData { get { return this._CallingData; } set { this._CallingData = value; } }

        public sqLog()
        {

        }
        /// <summary>
        /// Returns the parameter array as JSON text through the Mongo driver's ToJson extension.
        /// </summary>
        public string GetParams()
        {
            return Params.ToJson();
        }





    }
}
