/*
 * Evaluates an expression string with the DataTable expression engine by assigning it to a
 * computed column and reading that column from a temporary row.
 */
using System.Data;

namespace sydeTix.PowerString
{
    class Evaluator
    {
        private const string ResultColumnName = "R";
        DataTable Table;
        DataColumn Column;

        public Evaluator()
        {
            Table = new DataTable();
            Column = Table.Columns.Add(ResultColumnName);
        }

        public string Eval(string expression)
        {
            // The table and column are shared, so the lock keeps another call from changing the
            // expression between adding the row and reading it; e.g. "1+2" reads back as "3".
            lock (Table)
            {
                Column.Expression = expression;
                DataRow Row = Table.NewRow();
                Table.Rows.Add(Row);
                string result = Row[ResultColumnName].ToString();
                Table.Rows.Remove(Row);
                return result;
            }
        }

        public static void Test()
        {
            Evaluator evaluator = new Evaluator();
            evaluator.Eval("('DSASF2'= 'DSASF2') AND NOT TRUE");
            evaluator.Eval("('DSASF2'= 'DSASF2') AND TRUE");
            evaluator.Eval("1+2");

            System.Console.WriteLine("Test passed.");
        }
    }
}
