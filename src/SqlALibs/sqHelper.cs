/*
 * Holds static helpers shared by the library: the enums for database type, sort direction and
 * Mongo write command, and a mapping from a type-name string to DBType. It also converts between
 * JSON and XML through Json.NET and pretty-prints JSON text, either given directly or produced
 * from a task by the Mongo driver.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.IO;
using Newtonsoft.Json;
using System.Xml;
using JsonPrettyPrinterPlus;
using JsonConvert = Newtonsoft.Json.JsonConvert;
namespace torreRo
{
    public static class sqHelpper
    {
        public enum NextType
        {
            before,
            after
        }
        public enum DBType
        {
            MSSQL,
            MySQL,
            SQLite,
            Oracle,
            Mongo
        }
        public enum SortType
        {
            Descending,
            Ascending
        }
        public enum MongoCommand
        {
            insert,
            update,
            remove
        }

        public static DBType formatToDBType(string typeName)
        {
            // The comparison is case-insensitive through ToLower. Anything other than Oracle or
            // Mongo falls back to MSSQL, so MySQL and SQLite are never returned.
            if (typeName.ToLower() == "oracle")
                return DBType.Oracle;
            if (typeName.ToLower() == "mongo" || typeName.ToLower() == "mongodb")
                return DBType.Mongo;
            else
                return DBType.MSSQL;
        }
        /// <summary>
        /// Works as an extension on string. RootName wraps the result in a named root element,
        /// which Json.NET needs when the JSON has more than one top-level property.
        /// </summary>
        public static XmlDocument FormatJsonToXML(this string json, string RootName = null)
        {
            return JsonConvert.DeserializeXmlNode(json, RootName);
        }
        public static string FormatXMLToJson(XmlDocument xml)
        {
            return JsonConvert.SerializeXmlNode(xml);
        }
        public static string GetTaskJsonPreaty(sqTask Task)
        {
            // The task is first serialized to JSON by the Mongo driver, then only re-indented by
            // the printer.
            string TaskJson = Task.ToJson();
            JsonPrettyPrinter Jpp = new JsonPrettyPrinter(new JsonPrettyPrinterPlus.JsonPrettyPrinterInternals.JsonPPStrategyContext());
            return Jpp.PrettyPrint(TaskJson);

        }
        public static string BeautifyJson(this string json)
        {
            JsonPrettyPrinter Jpp = new JsonPrettyPrinter(new JsonPrettyPrinterPlus.JsonPrettyPrinterInternals.JsonPPStrategyContext());
            return Jpp.PrettyPrint(json);
        }
    }
}
