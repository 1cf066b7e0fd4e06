/*
 * Holds a query result as a flat list of items of any type T and offers emptiness checks, a
 * comparison against another result, and output as HTML, XML-like text or a JSON file. Item
 * equality is decided by comparing the MongoDB ToJson text of two items. compareTqResult splits
 * two results into matched and unmatched items the same way the table result does, but it has no
 * ignored columns.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;



namespace torreRo
{
    [Serializable]
    public class sqQueryTreeResult<T>
    {

        private List<T> parameters;
        public List<T> Params
        {
            get { return parameters; }
            set { parameters= value; }
        }
        public sqQueryTreeResult(List<T> Params)
        {
            this.Params = Params;
        }
        public bool isEmpty()
        {
            if (this.Params.Count() == 0)
                return true;
            return false;
        }
        public bool isNotEmpty()
        {
            if (this.isEmpty())
                return false;
            return true;
        }
        public int numOfItems()
        {
            return this.Params.Count();
        }
        /// <summary>
        /// Only the JSON text of the two items is compared, so two items that serialize alike count
        /// as equal.
        /// </summary>
        public bool isEquleItem(int ItemNum, T Item)
        {

            if (this.Params[ItemNum].ToJson().Equals(Item.ToJson()))
                return true;

            return false;


        }
        /// <summary>
        /// Result [0] holds Result items that match some item here, added once per match, [1] holds
        /// items here with no match in Result, and [2] holds Result items with no match here. For
        /// this = [x, y] and Result = [x, z], the parts are [x], [y] and [z].
        /// </summary>
        public sqQueryTreeResult<T>[] compareTqResult(sqQueryTreeResult<T> Result)
        {
            List<T> Eqle = new List<T>();
            List<T> NonEqleInThis = new List<T>();
            List<T> NonEqleAtAll = new List<T>();

            bool Eq = false;
            bool each = false;

            foreach (var item1 in Result.Params)
            {
                for (int i = 0; i < this.Params.Count(); i++)
                {
                    if (isEquleItem(i, item1))
                    {
                        Eqle.Add(item1);
                        Eq = true;
                    }
                }
                if (!Eq)
                    NonEqleAtAll.Add(item1);
                Eq = false;
            }
            for (int i = 0; i < this.Params.Count(); i++)
            {
                foreach (var item1 in Result.Params)
                {
                    if (isEquleItem(i, item1))
                        each = true;
                }
                if (!each)
                    NonEqleInThis.Add(this.Params[i]);
                each = false;

            }
            return new[] { new sqQueryTreeResult<T>(Eqle), new sqQueryTreeResult<T>(NonEqleInThis), new sqQueryTreeResult<T>(NonEqleAtAll) };
        }
        /// <summary>
        /// Each item is written as beautified JSON followed by two line breaks, with no table.
        /// </summary>
        public string makeHtmlMessage(string AdditionalText)
        {

            String message = "<head><title></title></head><body align = center><h3 align=center>" + AdditionalText + "</h3>";

            foreach (T item in this.Params)
            {
                message += item.ToJson().BeautifyJson();
                message += "<br><br>";
            }
            message += "</body>";
            return message;
        }
        /// <summary>
        /// Each item is converted to relaxed extended JSON and passed to FormatJsonToXML with T's
        /// type name. The OuterXml strings are joined with no separator, two newlines follow the
        /// last one, and any existing file is overwritten.
        /// </summary>
        public void makeFile(string FilePath)
        {
            string message = "";
            foreach (T item in this.Params)
            {
                message += item.ToJson(new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson }).FormatJsonToXML(typeof(T).Name).OuterXml;
            }
            message += "\n\n";
            FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(message);
            writer.Close();
            stream.Close();

        }
        /// <summary>
        /// Serializes the whole wrapper object, including the Params list, rather than writing each
        /// item separately.
        /// </summary>
        public void makePickle(string FilePath)
        {

            FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(this.ToJson().BeautifyJson());
            writer.Close();
            stream.Close();
        }
    }
}
