/*
 * Turns an arbitrary string into an XPath string literal and places it into a format string at
 * {0}. Double quotes are used when the string has none, and single quotes when it has double
 * quotes but no single quotes. Otherwise it builds a concat() of pieces, because an XPath 1.0
 * literal cannot contain its own quote character.
 */
using sydeTix.Logger;
using System.Text;

namespace sydeTix.OCRConfigMgr
{
    internal class XPathUtil
    {

        public static string GetFormattedXPathLiteral(string format, string literal)
        {
            string xmlLiteral = string.Empty;
            if (!literal.Contains('"'.ToString()))
            {
                xmlLiteral = AddQuotes('"', literal);
            }
            else if (!literal.Contains('\''.ToString()))
            {
                xmlLiteral = AddQuotes('\'', literal);
            }
            else
            {
                IAppLog _log = new AppLog("`XPathHelper", true);
                _log.Info("Need to use concat() to create this find this literal = {0}, format = {1}", literal, format);
                StringBuilder buidler = new StringBuilder();
                buidler.Append("concat(");

                // Example: a"b'c splits on double quotes into a and b'c, giving
                // concat("a",'"',"b'c"). Each non-empty piece goes in double quotes, a
                // single-quoted double quote goes between pieces, and the trailing comma is
                // removed afterwards.
                char ch = '"';
                string[] strings = literal.Split(ch);

                int index = 0;
                foreach (string str in strings)
                {
                    if (str.Length > 0)
                    {
                        buidler.Append(AddQuotes('"', str));
                        buidler.Append(',');
                    }
                    index++;
                    if (index < strings.Length)
                    {
                        buidler.Append(AddQuotes('\'', ch.ToString()));
                        buidler.Append(',');
                    }
                }

                buidler.Remove(buidler.Length - 1, 1);
                buidler.Append(')');
                xmlLiteral = buidler.ToString();
                _log.Info("XPath literal = {0}", xmlLiteral);
            }
            return string.Format(format, xmlLiteral);
        }

        private static string AddQuotes(char ch, string literal)
        {
            string output = string.Empty;
            output = string.Format("{0}{1}{0}", ch, literal);
            return output;
        }
    }
}
