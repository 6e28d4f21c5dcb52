/*
 * Converts a GisFailure to the SqmCode with the same integer value, or to SqmCode.Unknown when
 * SqmCode defines no member with that number. For example, a failure valued 7 maps only if SqmCode
 * has a member equal to 7.
 */
using System;
using sydeTix.Constants;
using sydeTix.GISTasks;

namespace sydeTix.ConnectionsManager
{
    internal static class GisFailureExtensions
    {
        public static SqmCode AsSqmCode(this GisFailure errorCode)
        {
            int code = (int)errorCode;
            if (!Enum.IsDefined(typeof(SqmCode), code))
            {
                return SqmCode.Unknown;
            }
            return (SqmCode)code;
        }
    }
}
