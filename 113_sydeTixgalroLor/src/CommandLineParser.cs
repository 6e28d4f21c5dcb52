/*
 * Splits a command line into arguments, then sorts them into slash-prefixed options and plain
 * parameters. ParseToArray walks the input once as a two-state machine. Outside quotes, whitespace
 * ends an argument, and a double quote switches into or out of quoted text. Inside quotes only, a
 * tilde escapes the next character. ParseToDictionary runs that split and files each argument
 * either as an option name and value or as a positional parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace sydeTix.galroLor
{
    // command line parser
    // current implementation is based on Windows command line specification: 
    //   http://msdn.microsoft.com/en-us/library/windows/desktop/bb776391(v=vs.85).aspx
    public class CommandLineParser
    {
        enum State
        {
            Text=0,
            InQuote
        }

        // command options starts with /
        private const Char OptionToken = '/';

        // this only applies to option, i.e /name:value
        private const Char OptionNameValueSeperator= ':';

        // The character complex parameter
        private const Char QuoToken = '"';

        // The escape character
        private const Char EscapeToken = '~';
       
        // escape char
        private static Char CovertEscapeChar(Char escapeCode)
        {
            // This initial value is never returned, since every case either assigns or throws.
            Char converted = 'a';
            switch (escapeCode)
            {
                case '"':
                    converted = '"';
                    break;
                case 's':       // mindmap said no s
                    throw new ArgumentException("Invalid escape character ~" + escapeCode);
                case '\\':
                    converted = '\\';
                    break;
                case '~':
                    converted = '~';
                    break;
                case 'r':
                    converted = '\r';
                    break;
                case 'n':
                    converted = '\n';
                    break;
                case 't':
                    converted = '\t';
                    break;
                default:
                    throw new ArgumentException("Invalid escape character ~" + escapeCode);
            }
            return converted;
        }

        /// <summary>
        /// Storage starts as null so that runs of whitespace add no empty arguments. It is created
        /// only when a character or an opening quote arrives.
        /// </summary>
        private static void AppendChar(ref StringBuilder storage, Char c)
        {
            if (storage == null)
                storage = new StringBuilder();
            storage.Append(c);
        }

        private static void AppendString(ref StringBuilder storage, string s)
        {
            if (storage == null)
                storage = new StringBuilder();
            storage.Append(s);
        }

        // regardless preserveQuote it does remove double quote
        // return: Strings parsed from the command line including the
        //              spaces in them. The special escape characters are
        //              already evaluated.
        public static string[] ParseToArray(string input, bool preserveQuote)
        {
            StringBuilder storage = null;
            var list = new List<string>();
            bool isEscaped = false;
            State state = State.Text;

            // doesnt' use foreach since perfS was not good enough
            for (int pos = 0; pos < input.Length; ++pos)
            {
                char q = input[pos];
                switch (state)
                {
                    case State.Text:
                        // Whitespace outside quotes closes the current argument. Repeated spaces
                        // add nothing because storage is already null.
                        if (Char.IsWhiteSpace(q))
                        {
                            if (storage != null)
                            {
                                list.Add(storage.ToString());
                                storage = null;
                            }
                        }
                        else
                        {
                            // A quote in the middle of a word continues the same argument, so ab"c
                            // d" gives the single argument abc d.
                            if (q == '"')
                            {
                                state = State.InQuote;

                                // temporarily create a string, so if there's no more parameter,
                                // an empty string will be created
                                AppendString(ref storage, String.Empty);

                                if (preserveQuote == true)
                                    AppendChar(ref storage, q);
                            }
                            else
                            {
                                AppendChar(ref storage, q);
                            }
                        }
                        break;
                    case State.InQuote:
                        // A quote right after a tilde is kept as a literal quote instead of
                        // closing the quoted text.
                        if (q == '"' && isEscaped == false)
                        {
                            state = State.Text;

                            if (preserveQuote == true)
                                AppendChar(ref storage, q);
                        }
                        else
                        {
                            // resets the escaped state
                            if (isEscaped == true)
                            {
                                q = CovertEscapeChar(q);
                                isEscaped = false;
                            }
                            else
                            {
                                if (q == EscapeToken)
                                {
                                    isEscaped = true;
                                    // This break leaves the switch without appending the tilde,
                                    // and the end-of-input check below still runs.
                                    break;
                                }
                            }

                            AppendChar(ref storage, q);
                        }
                        break;
                }

                // The last argument is flushed here because no trailing whitespace follows it, and
                // input that ends inside quotes keeps what was read so far. With quotes removed,
                // the input /name:"a b" x yields the two arguments /name:a b and x.
                if (pos + 1 >= input.Length)
                {
                    if (storage != null)
                    {
                        list.Add(storage.ToString());
                        storage.Length = 0;
                    }
                }
            }
            return list.ToArray();
        }

        //******************************************
        //1. fdsfsfs -
        //2./fdsf: -
        //3. //fdfsfs -
        //4./fdfdfs* - the aerisk is not a token
        //******************************************
        // Return the parameter count
        public static int ParseToDictionary(string input,
            ref List<string> cmdparms, 
            ref Dictionary<string,string> cmdoptions, 
            bool reserveQuote=false)
        {
            foreach (var s in ParseToArray(input, reserveQuote ))
            {
                // Quotes were already stripped by the split, so a quoted "/x" also counts as an
                // option.
                if (s.Length > 0 && s[0] == OptionToken)
                {
                    int pos = s.IndexOf(OptionNameValueSeperator);
                    if (pos == -1)
                    {
                        // A lone slash is dropped, and /v becomes option v with an empty value.
                        if (s.Length >= 2)
                            cmdoptions.Add(s.Substring(1), String.Empty);
                    }
                    else
                    {
                        // The name runs to the first colon and the value takes the rest, so /a:b:c
                        // gives name a and value b:c, and /:x gives an empty name.
                        String name = s.Substring(1, pos - 1);
                        String value;
                        if (pos + 1 >= s.Length)
                            value = String.Empty;
                        else
                            value = s.Substring(pos+1);
                        // Dictionary.Add throws ArgumentException when the same option name
                        // appears twice, as judged by the caller's dictionary comparer.
                        cmdoptions.Add(name, value);
                    }
                }
                else
                {
                    cmdparms.Add(s);
                }            
            }
            // The returned count includes any parameters that were already in the list before the
            // call.
            return cmdparms.Count;
        }
    }
}
