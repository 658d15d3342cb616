/*
 * Defines an exception that carries a numeric error code, plus a factory that turns a message
 * string into one of those codes so callers can inspect a typed error instead of comparing text.
 */
using System;

namespace Ralbevel.Registration.RegSys4
{
    // This class represents Exceptions thrown by the RegSys4 Library. 
    public class RegSys4Exception : Exception
    {
        public enum REGSYS4_ERRORCODES
        {
            UNKNOWN = 0,
            LICENSE_ALREADY_EXISTS = 0x01,
            NO_INTERNET_CONNECTION = 0x02,
            TIME_STAMP = 0x03,
            MAX_REGISTRATIONS_EXCEEDED = 0x04,
            INVALID_SERIAL = 0x05

        }
        // The error code.
        public REGSYS4_ERRORCODES Error;
        public RegSys4Exception(REGSYS4_ERRORCODES error)
            : base()
        {
            Error = error;
        }

        /// <summary>
        /// Error keeps its default value, which is UNKNOWN because that member is 0.
        /// </summary>
        public RegSys4Exception() : base( ) { }

        /// <summary>
        /// Matching is exact and case-sensitive. Null or any unlisted string yields UNKNOWN, and
        /// two different strings both map to NO_INTERNET_CONNECTION. The exception is returned, not
        /// thrown.
        /// </summary>
        public static RegSys4Exception GetRegSys4Error(string msg)
        { 
            if (msg == null) return new RegSys4Exception(REGSYS4_ERRORCODES.UNKNOWN);

            if (msg == "ConnectionFailureMessage") return new RegSys4Exception(REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION);
            if (msg == "LicenseExistsException") return new RegSys4Exception(REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS);
            if (msg == "NoInternetConnectionException") return new RegSys4Exception(REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION);
            if (msg == "TimestampError") return new RegSys4Exception(REGSYS4_ERRORCODES.TIME_STAMP);
            if (msg == "MAX_REGISTRATIONS_EXCEEDED") return new RegSys4Exception(REGSYS4_ERRORCODES.MAX_REGISTRATIONS_EXCEEDED);

            return new RegSys4Exception(REGSYS4_ERRORCODES.UNKNOWN);
        }

    }
}
