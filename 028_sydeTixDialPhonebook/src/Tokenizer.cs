/*
 * Splits a string once on a separator and returns tokens by index; its helpers turn absent or
 * empty tokens into 0, 0.0 or false.
 */
using System;

namespace sydeTix.DialPhonebook
{
    class Tokenizer
    {
        private readonly string[] _buffer;

        public Tokenizer(string buffer, char separator)
        {
            // Empty fields are kept, so "a,,b" yields three tokens and TokenCount 3.
            this._buffer = buffer.Split(separator);
        }

        public int TokenCount
        {
            get { return _buffer.Length; }
        }

        public string GetToken(int index)
        {
            // Indexes past the end return null instead of throwing.
            if (index < _buffer.Length)
            {
                return _buffer[index];
            }
            return null;
        }

        public int GetIntToken(int index)
        {
            string val = GetToken(index);
            if (!string.IsNullOrEmpty(val))
            {
                // Non-numeric text such as "abc" makes Int32.Parse throw FormatException.
                return Int32.Parse(val);
            }
            return 0; 
        }

        public double GetDoubleToken(int index)
        {
            string val = GetToken(index);
            if (!string.IsNullOrEmpty(val))
            {
                return Double.Parse(val);
            }
            return 0.0; 
        }
        
        public bool GetBoolToken(int index)
        {
            bool value = false;
            string val = GetToken(index);
            if (!string.IsNullOrEmpty(val))
            {
                bool.TryParse(val, out value);
            }
            return value;
        }
    }
}
