/*
 * Holds one process-wide updates expiration date, initially DateTime.MinValue.
 */
using System;
using System.Runtime;

namespace ValnoRa.Base
{
    public static class GlobalProperties
    {
        public static DateTime UpdatesExpirationDate = DateTime.MinValue;
    }
}
