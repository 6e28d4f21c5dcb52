/*
 * Gives plugin commands one shared front end to a single Parser and Evaluator: Parse substitutes
 * $$…$$ variables, ParseAndSetData writes a value to the target a token names, and Eval
 * substitutes first and then evaluates the result as an expression.
 */
using sydeTix.PowerString;
using System.Text;
using sydeTix.Bus;
using System.ServiceProcess;
using System.Data;

namespace System.Plugin
{
    internal class PowerStringCommand
    {
        Parser PsParser = new Parser();
        Evaluator PsEvaluator = new Evaluator();

        private readonly object SyncRoot = new object();

        #region Singleton

        public PowerStringCommand() { }

        private static readonly object syncRoot = new object();
        private static volatile PowerStringCommand instance;
        public static PowerStringCommand Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PowerStringCommand();
                    }
                }
                return instance;
            }
        }
        #endregion



        /// <summary>
        /// Substitute all the variables in the source.
        /// </summary>
        public void Parse(string source, ref StringBuilder outputstr)
        {
            PsParser.Parse(source, ref outputstr);
        }
        /// <summary>
        /// Parse input and set the result to input
        /// </summary>
        public void ParseAndSetData(string destinationToken, string sourceData, bool isUser)
        {
            PsParser.ParseAndSetData(destinationToken, sourceData, isUser);
        }

        /// <summary>
        /// Evaluate a logical expression.
        /// </summary>
        public void Eval(string expression, ref StringBuilder result)
        {
            //1 Parse any variable contained into values
            StringBuilder sb = new StringBuilder();
            // Variables are replaced before evaluation, e.g. "$$VAR:x$$ > 3" becomes "5 > 3" when
            // the variable x holds 5, which the evaluator then turns into True.
            PsParser.Parse(expression, ref sb);

            try
            {
                result.Append(PsEvaluator.Eval(sb.ToString()));
            }
            catch (SyntaxErrorException e)
            {
                // The rethrown exception carries the raw expression, the substituted expression
                // and the evaluator's message, so an error caused by a substituted value can be
                // traced back.
                throw new SyntaxErrorException("Expression Syntax Error\r\nInput:        " + expression + "\r\nParsed input: " + sb + "\r\n" + e.Message);
            }
        }


    }
}
