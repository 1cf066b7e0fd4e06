/*
 * Describes one database endpoint (type, host, service, port and credentials) and turns it into a
 * connection. Oracle and SQL Server get an OLE DB connection, and Mongo gets a MongoDatabase. The
 * DBType string is mapped by sqHelpper.formatToDBType, and connect and checkConnection dispatch on
 * that result to the make*Connection methods. Those methods fill in a default port when Port is
 * "0" and may rewrite Host, so calling them changes the object's own state. Connections are
 * returned unopened; only checkConnection opens and closes them.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization.Attributes;

namespace torreRo
{
    public class sqDB
    {
        ObjectId _Id;
        public ObjectId Id { get { return this._Id; } set { this._Id = value; } }

        string _DBType;
        public string DBType { get { return this._DBType; } set { this._DBType = value; } }

        string _Name;
        public string Name { get { return this._Name; } set { this._Name = value; } }

        string _Host;
        public string Host { get { return this._Host; } set { this._Host = value; } }

        string _ServiceName;
        public string ServiceName { get { return this._ServiceName; } set { this._ServiceName = value; } }

        string _Port;
        public string Port { get { return this._Port; } set { this._Port = value; } }

        string _UserName;
        public string UserName { get { return this._UserName; } set { this._UserName = value; } }

        string _Password;
        public string Password { get { return this._Password; } set { this._Password = value; } }

        /// <summary>
        /// Port "0" is the marker that the make*Connection methods replace with each engine's
        /// default port.
        /// </summary>
        public sqDB(string Name, string Host,  string ServiceName, string DBType = "Oracle", string Port = "0", string UserName = "Admin", string Password = "Admin")
        {
            this.Name = Name;
            this.Host = Host;
            this.ServiceName = ServiceName;
            this.Port = Port;
            this.UserName = UserName;
            this.Password = Password;
            this.DBType = DBType;
        }

        /// <summary>
        /// Returns every field except Id as name/value pairs, with DBType given as its raw string
        /// rather than the mapped enum.
        /// </summary>
        public Dictionary<string, string> getDBParams()
        {
            Dictionary<string, string> Param =
             new Dictionary<string, string>();
            Param.Add("DBType", DBType.ToString());
            Param.Add("Name", Name);
            Param.Add("Host", Host);
            Param.Add("ServiceName",ServiceName);
            Param.Add("Port", Port);
            Param.Add("UserName", UserName);
            Param.Add("Password", Password);
            return Param;
        }

        public string getOracleDataSourcePath()
        {
            // Builds an Oracle connect descriptor and appends the credentials. With Host db1, Port
            // 1521 and ServiceName ORCL it begins
            // (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521)).
            return  "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + Host
                  + ")(PORT=" + Port + "))(CONNECT_DATA=(SERVICE_NAME="
                  + ServiceName + "))); User Id=" + UserName + ";Password=" + Password+";";
        }

        

        public OleDbConnection makeOracleConnection()
        {
            // Runs before the descriptor is built, so a default port of "0" becomes 1521 in the
            // string and stays 1521 on the object afterwards.
            if (Port == "0")
                Port = "1521";
            OleDbConnection Conn = new OleDbConnection("Provider=OraOLEDB.Oracle; Data Source =" + this.getOracleDataSourcePath());
            
            sqLogger.writeLog("Oracle DB connection has been made.", null, Name);
            return Conn;

        }
        public OleDbConnection makeMSSQLConnection()
        {

            if (Port == "0")
                Port = "1433";
            // Loopback names become ".", which the SQL Server provider reads as the local default
            // instance.
            if (Host.ToLower() == "localhost" || Host == "127.0.0.1")
                Host = ".";
            OleDbConnection Conn = new OleDbConnection("Provider=SQLOLEDB; Server=" + Host + ";Database=" + ServiceName
                                        + ";User Id=" + UserName + "; Password="
                                        + Password);
            
            sqLogger.writeLog("MSSQL DB connection has been made.", null, Name);

            return Conn;
            

        }
        public MongoDatabase makeMongoConnection()
        {
            if (Port == "0")
                Port = "27017";
            if (Host == "." || Host == "127.0.0.1")
                Host = "localhost";
            MongoClient MongoClient = new MongoClient("mongodb://"+Host+":"+Port+"/"+ServiceName);
            Console.WriteLine("mongodb://"+ Host +":" + Port +"/"+ ServiceName);
            MongoServer MongoServer = MongoClient.GetServer();
            // A missing database is reported by throwing rather than being created;
            // checkConnection turns that into false.
            if (!MongoServer.DatabaseExists(ServiceName))
                throw new Exception();
            else
            {
                return MongoServer.GetDatabase(ServiceName);
            
            }

        }

        public  OleDbConnection connect()
        {
            // formatToDBType maps every unrecognized name to MSSQL. Only a Mongo type reaches the
            // final branch, which returns an OLE DB connection with no connection string.
            sqHelpper.DBType _DBType = sqHelpper.formatToDBType(this.DBType);
            if (_DBType == sqHelpper.DBType.Oracle)
                return this.makeOracleConnection();

            if (_DBType == sqHelpper.DBType.MSSQL)
                return this.makeMSSQLConnection();
            else
                return new OleDbConnection();

        }
        /// <summary>
        /// Returns true only when the OLE DB connection opens or the named Mongo database exists.
        /// Any exception, including the one thrown for a missing Mongo database, becomes false.
        /// </summary>
        public bool checkConnection()
        {
            sqHelpper.DBType _DBType = sqHelpper.formatToDBType(this.DBType);
            try
            {
                if (_DBType == sqHelpper.DBType.Oracle)
                {
                    OleDbConnection Conn = this.makeOracleConnection();
                    Conn.Open();
                    Conn.Close();
                }
                else if (_DBType == sqHelpper.DBType.MSSQL)
                {
                    OleDbConnection Conn = this.makeMSSQLConnection();
                    Conn.Open();
                    Conn.Close();
                }
                else if (_DBType == sqHelpper.DBType.Mongo)
                {
                    MongoDatabase db = this.makeMongoConnection();
                }
                   else 
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public override bool Equals(object obj)
        {
            // Equality rests on Id alone. Descriptions never given an Id all hold the default
            // ObjectId and so compare equal.
            if (obj.GetType() == typeof(sqDB))
                return this.Id == ((sqDB)obj).Id;
            else
                return false;
        }




    }

}
