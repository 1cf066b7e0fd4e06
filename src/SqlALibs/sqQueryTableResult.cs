/*
 * Holds a query result as a list of column titles plus rows of cell values, and renders it as an
 * HTML table, a comma-separated file or a JSON file. Row equality throughout is decided by
 * comparing the MongoDB ToJson text of rows or cells, not by object equality. compareSqResult
 * builds on isEquleRow to split two results into matched and unmatched rows, and each of the three
 * parts it returns reuses this instance's Titles.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
namespace torreRo
{
    [Serializable]
    public class sqQueryTableResult
    {

        private List<object> titles;
        private List<List<object>> parameters;
        public List<object> Titles
        {
            get { return titles; }
            set { titles= value; }
        }
        public List<List<object>> Params
        {
            get { return parameters; }
            set { parameters = value; }
        }
        public sqQueryTableResult(List<object> Titles, List<List<object>> Params)
        {
            this.Titles = Titles;
            this.Params = Params;
        }
        /// <summary>
        /// Titles are cast to string, so each title must be a string. Every data cell is written
        /// into a th element rather than td, and a cell whose ToString throws is written as an
        /// empty cell.
        /// </summary>
        public string makeHtmlMessage(string AdditionalText, string TitleColor = "lightgreen", string BodyColor = "lightblue")
        {

            String message = "<head><title></title></head><body align = center><h3 align=center>" + AdditionalText + "</h3><table align = center border =\"1\"><tr bgcolor=\"" + TitleColor + "\">";
            foreach (object Title in this.Titles)
            {
                message += "<th><font size =\"2\"><b>" + (string)Title + "</font></b></th>";
            }
            message += "</tr>";
            foreach (List<object> list in this.Params)
            {
                message += "<tr bgcolor=\"" + BodyColor + "\">";
                foreach (var param in list)
                {
                    try
                    {
                        message += "<th><font size =\"2\"><b>" + param.ToString() + "</font></b></th>";
                    }
                    catch (Exception e) { Console.WriteLine(e.ToString()); Console.ReadLine(); message += "<th><font size =\"2\"><b></font></b></th>"; }
                }
                message += "</tr>";

            }
            message += "</table></body>"; return message;
        }
        /// <summary>
        /// Each line ends with a trailing comma, lines end with a bare newline, and values are
        /// written without quoting or escaping. FileMode.Create replaces any existing file at the
        /// path.
        /// </summary>
        public void makeFile(string FilePath)
        {
            string message = "";
            foreach (object Title in this.Titles)
            {
                message += (string)Title + ",";
            }
            message += "\n";
            foreach (List<object> list in this.Params)
            {
                foreach (var param in list)
                {
                    message += param.ToString() + ",";
                }
                message += "\n";
            }
            FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(message);
            writer.Close();
            stream.Close();

        }
        /// <summary>
        /// Serializes the whole object, titles and rows together, with ToJson and passes the text
        /// through BeautifyJson before writing; an existing file is overwritten.
        /// </summary>
        public void makePickle(string FilePath)
        {

            FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(this.ToJson().BeautifyJson());
            writer.Close();
            stream.Close();
        }
        /// <summary>
        /// Emptiness depends only on the number of rows, so a result that has titles but no rows
        /// counts as empty.
        /// </summary>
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
        public int numOfRows()
        {
            return this.Params.Count();
        }
        /// <summary>
        /// Counts titles, not the cells of any row, so this can differ from a row's length.
        /// </summary>
        public int numOfColumns()
        {
            return this.Titles.Count();
        }
        /// <summary>
        /// The null-conditional returns null for a null cell instead of throwing; out-of-range
        /// indices still throw.
        /// </summary>
        public string getCellValue(int RowNum, int ColumnNum)
        {

            return this.Params[RowNum][ColumnNum]?.ToString();
        }
        public List<object> getRow(int RowNum)
        {
            return this.Params[RowNum];
        }
        /// <summary>
        /// Every row must have an entry at ColumnNum, or the indexer throws.
        /// </summary>
        public List<object> getColumn(int ColumnNum)
        {

            List<object> columns = new List<object>();
            for (int i = 0; i < this.Params.Count(); i++)
            {
                columns.Add(this.Params[i][ColumnNum]);
            }

            return columns;

        }
        /// <summary>
        /// A full-row JSON match returns true at once, whatever columns are ignored. Otherwise the
        /// loop runs over the stored row's length, so Row needs at least that many entries. Ignored
        /// indices are only logged, and any other column whose JSON differs makes the result false.
        /// </summary>
        public bool isEquleRow(int RowNum, List<object> Row, List<int> IgnoreColumnNums = null)
        {
            bool equle = true;
            if (IgnoreColumnNums == null)
                IgnoreColumnNums = new List<int>();

            if (this.Params[RowNum].ToJson().Equals(Row.ToJson()))
                return equle;

            for (int i = 0; i < this.Params[RowNum].Count(); i++)
            {
                if (IgnoreColumnNums.Contains(i)) System.Console.WriteLine("ignored");
                else if (!this.Params[RowNum][i].ToJson().Equals(Row[i].ToJson()))
                {
                    equle= false;
                }
            }
            return equle;

        }
        /// <summary>
        /// Returns three results: [0] holds rows of Result that match some row here, [1] holds rows
        /// here that match nothing in Result, and [2] holds rows of Result that match nothing here.
        /// A Result row is added to [0] once for each row here that it matches, so for this = [A,
        /// A, B] and Result = [A, C] the parts are [A, A], [B] and [C].
        /// </summary>
        public sqQueryTableResult[] compareSqResult(sqQueryTableResult Result, List<int> IgnoreColumnNums = null)
        {
            if (IgnoreColumnNums == null)
                IgnoreColumnNums = new List<int>();
            
            List<List<object>> Eqle = new List<List<object>>();
            List<List<object>> NonEqleInThis = new List<List<object>>();
            List<List<object>> NonEqleAtAll = new List<List<object>>();

            // Eq and each are reset after every outer pass so that one match does not carry over
            // to the next row.
            bool Eq = false;
            bool each = false;

            foreach (var row1 in Result.Params)
            {
                for (int i = 0; i < this.Params.Count(); i++)
                {
                    if (isEquleRow(i, row1, IgnoreColumnNums))
                    {
                        Eqle.Add(row1);
                        Eq = true;
                    }
                }
                if (!Eq)
                    NonEqleAtAll.Add(row1);
                Eq = false;
            }
            for (int i = 0; i < this.Params.Count(); i++)
            {
                foreach (var row1 in Result.Params)
                {
                    if (isEquleRow(i, row1, IgnoreColumnNums))
                        each = true;
                }
                if (!each)
                    NonEqleInThis.Add(this.Params[i]);
                each = false;

            }
            return new[] { new sqQueryTableResult(this.Titles, Eqle), new sqQueryTableResult(this.Titles, NonEqleInThis), new sqQueryTableResult(this.Titles, NonEqleAtAll) };
        }

        /// <summary>
        /// Uses ToString rather than a cast, so titles that are not strings still yield names here.
        /// </summary>
        public string[] getColumnsNames()
        {
            string[] s = new string[this.Titles.Count()];
            for (int i = 0; i < s.Length; i++)
                s[i] = this.Titles[i].ToString();
            return s;
        }

    }
}
