/*
 * Entry point that runs one BalloonHandler poll loop and returns its code as the exit code; an
 * exception is swallowed, leaving ERROR_FAIL (0).
 */
using System;

namespace BalloonPopper
{
    class BalloonPopperHelper
    {
        static int Main(string[] args)
        {
            EnumCommandLineErrorCode returnCode = EnumCommandLineErrorCode.ERROR_FAIL;

            try
            {
                BalloonHandler balloonHandler = new BalloonHandler();
                returnCode = balloonHandler.FindAndCloseBalloon();
            }
            catch (Exception)
            {

            }
            
            return (int)returnCode;
        }
    }
}
