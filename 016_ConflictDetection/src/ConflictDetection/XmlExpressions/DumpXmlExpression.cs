/*
 * Renders a parsed boolean or integer expression tree as parenthesised prefix text for logging.
 * ToString is the entry point. The Dump overloads recurse depth first over constants, definitions,
 * references and operator nodes, and pass node types registered in the vocabulary dictionaries to
 * their own renderer. A node that cannot be placed is logged and thrown, and ToString catches
 * that, so one bad node anywhere yields an empty string rather than partial text.
 */
namespace ConflictDetection.XmlExpressions {
    using System;
    using System.Collections.Generic;
    using System.Text;

    using sydeTix.Logger;

    using ModuleConfig;

    public class DumpXmlExpression {
        private readonly IAppLog _log;

        /// <summary>
        /// Each dictionary is keyed by the exact runtime type of a vocabulary node, and its value
        /// renders that node type. All three are copied from the XmlVocabulary passed to the
        /// constructor.
        /// </summary>
        private readonly IDictionary<Type, IBoolMethod> _boolVocabulary;
        private readonly IDictionary<Type, IIntMethod> _intVocabulary;
        private readonly IDictionary<Type, IStringMethod> _stringVocabulary;

        public DumpXmlExpression(IAppLog log, XmlVocabulary v) {
            _log = log;

            _boolVocabulary = v.BoolVocabulary;
            _intVocabulary = v.IntVocabulary;
            _stringVocabulary = v.StringVocabulary;
        }

        /// <summary>
        /// Exceptions raised while dumping are logged and swallowed, and the result is then empty.
        /// Callers therefore cannot tell a failed dump from an empty one.
        /// </summary>
        public string ToString(object expr) {
            var s = string.Empty;
            try {
                s = Dump(expr);
            } catch(Exception e) {
                _log.Error(e);
            }
            return s;
        }

        /// <summary>
        /// Only the two top-level wrappers are unwrapped here. Anything else, including null, goes
        /// to ReportUnhandledElement and aborts the dump.
        /// </summary>
        private string Dump(object expr) {
            var s = string.Empty;

            // Depth first
            if(expr is BoolExpression) {
                s = Dump(((BoolExpression)expr).Item);
            }
            else if(expr is IntExpression) {
                s = Dump(((IntExpression)expr).Item);
            }
            else {
                ReportUnhandledElement("Undefined Expression Type: '{0}'", expr);
            }
            return s;
        }

        /// <summary>
        /// Branches are tried in order and the first match wins. Operator nodes are turned into
        /// (name child ...) through the array overloads, using the text their ToString returns.
        /// </summary>
        private string Dump(BoolType elem) {
            var s = string.Empty;

            // Depth first
            if(elem is boolconst) {
                var val = (boolconst)elem;

                s = string.Format("{0}", val.value);
            }
            else if(elem is booldef) {
                s = string.Format("bool.def({0} {1})", ((booldef)elem).id, Dump(((booldef)elem).Item));
            }
            else if(elem is boolref) {
                s = string.Format("bool.ref({0})", ((boolref)elem).idref);
            }
            else if(elem is BoolUnaryOperatorType) {
                // The single child is wrapped in a one-element array so unary operators share the
                // list renderer, giving (Name child).
                s = Dump(elem.ToString(), new BoolType[] { ((BoolUnaryOperatorType)elem).Item });
            }
            else if(elem is BoolMultiOperatorType) {
                s = Dump(elem.ToString(), ((BoolMultiOperatorType)elem).Items);
            }
            else if(elem is IntCompareType) {
                s = Dump(elem.ToString(), ((IntCompareType)elem).Items);
            }
            else if(elem is VersionCompareType) {
                s = Dump(elem.ToString(), ((VersionCompareType)elem).Items);
            }
            else if(elem is VocabularyBoolType && (_boolVocabulary.ContainsKey(elem.GetType()))) {
                // The stored method is cast to the generic renderer interface. A value that does
                // not implement it throws InvalidCastException, which ToString catches.
                s = ((IVocabularyMethod<bool, BoolType>)_boolVocabulary[elem.GetType()]).ToString(elem);
            }
            else {
                ReportUnhandledElement("Undefined BoolType {0}", elem);
            }
            return s;
        }

        private string Dump(IntType elem) {
            var s = string.Empty;

            // Depth first
            if(elem is intconst) {
                s = string.Format("{0}", ((intconst)elem).value);
            }
            else if(elem is intdef) {
                s = string.Format("int.def(id={0} {1})", ((intdef)elem).id, Dump(((intdef)elem).Item));
            }
            else if(elem is intref) {
                s = string.Format("int.ref({0})", ((intref)elem).idref);
            }
            else if(elem is IntUnaryOperatorType) {
                s = Dump(elem.ToString(), new IntType[] { ((IntUnaryOperatorType)elem).Item });
            }
            else if(elem is IntMultiOperatorType) {
                s = Dump(elem.ToString(), ((IntMultiOperatorType)elem).Items);
            }
            else if(elem is VocabularyIntType && (_intVocabulary.ContainsKey(elem.GetType()))) {
                s = ((IVocabularyMethod<int, IntType>)_intVocabulary[elem.GetType()]).ToString(elem);
            }
            else {
                ReportUnhandledElement("Undefined BoolType {0}", elem);
            }
            return s;
        }

        private string Dump(StringType elem) {
            var s = string.Empty;

            // Depth first
            if(elem is stringconst) {
                s = ((stringconst)elem).value;
            }
            else if(elem is VocabularyStringType && (_stringVocabulary.ContainsKey(elem.GetType()))) {
                s = ((IVocabularyMethod<string, StringType>)_stringVocabulary[elem.GetType()]).ToString(elem);
            }
            else {
                ReportUnhandledElement("Undefined String Operator: '{0}'", elem);
            }
            return s;
        }


        /// <summary>
        /// Writes the operator with any dotted prefix stripped, then dumps each child recursively
        /// and puts a space before each one. With no items the result is just (op).
        /// </summary>
        private string Dump(string op, BoolType[] items) {
            var sb = new StringBuilder();

            op = Op(op);
            sb.Append("(");
            sb.AppendFormat("{0}", op);
            foreach(var item in items) {
                sb.AppendFormat(" {0}", Dump(item));
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// For op "A.B.Z" and int constants 3 and 4, this gives "(Z 3 4)".
        /// </summary>
        private string Dump(string op, IntType[] items) {
            var sb = new StringBuilder();

            op = Op(op);
            sb.AppendFormat("(");
            sb.AppendFormat("{0}", op);
            foreach(var item in items) {
                sb.AppendFormat(" {0}", Dump(item));
            }
            sb.Append(")");
            return sb.ToString();
        }

        private string Dump(string op, StringType[] items) {
            var sb = new StringBuilder();

            op = Op(op);
            sb.AppendFormat("(");
            sb.AppendFormat("{0}", op);
            foreach(var item in items) {
                sb.AppendFormat(" {0}", Dump(item));
            }
            sb.Append(")");
            return sb.ToString();
        }

        private string Op(string s) {
            return RemovePrefix(s);
        }

        /// <summary>
        /// Keeps only the text after the last '.'; a string without dots comes back unchanged.
        /// </summary>
        private string RemovePrefix(string s) {
            var splitter = new char[] {'.'};
            var words = s.Split(splitter);
            return words[words.Length - 1];
        }

        /// <summary>
        /// Logs and then throws the same message, so an unhandled node unwinds the whole recursion
        /// back to ToString, which logs the exception again.
        /// </summary>
        private void ReportUnhandledElement(string strFormat, params object[] args) {
            _log.Error(strFormat, args);

            var strError = string.Format(strFormat, args);
            throw new Exception(strError);
        }

    }
}
