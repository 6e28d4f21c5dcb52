/*
 * Carries an OESIS error code and the core's last-error text. The base constructor gets no
 * message, so Message keeps its default text and callers read ErrorCode and ErrorLog instead.
 */
using System;

namespace GenOpswatAdapter
{
    public class OesisException : Exception
    {
        private int _errorCode;
        private string _errorLog;

        public OesisException(int errorCode, string errorLog)
        {
            _errorCode = errorCode;
            _errorLog = errorLog;
        }

        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }

        public string ErrorLog
        {
            get
            {
                return _errorLog;
            }
        }
    }
}
