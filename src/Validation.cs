/*
 * Static guard checks for the dialog's settings: the ApiKey, ApplicationName, ApplicationVersion
 * and ServerAddress checks each throw their own exception type with a German message when given a
 * null or empty string, and return quietly otherwise.
 */
using System;

namespace ExceptionTrackerDialog
{
    public class Validation
    {
        protected internal static void ApiKey(string apikey)
        {
            // String.IsNullOrEmpty lets whitespace-only text such as " " pass, so only null and
            // zero-length keys are rejected.
            if (String.IsNullOrEmpty(apikey))
                throw new InvalidApiKeyException("Der ApiKey darf nicht leer sein.");
        }

        protected internal static void ApplicationName(string applicationname)
        {
            if (String.IsNullOrEmpty(applicationname))
                throw new InvalidApplicationNameException("Der Anwendungsname darf nicht leer sein.");
        }

        protected internal static void ApplicationVersion(string applicationversion)
        {
            if (String.IsNullOrEmpty(applicationversion))
                throw new InvalidApplicationVersionException("Die ApplicationVersion darf nicht leer sein.");
        }

        protected internal static void Developer(string developer)
        {
        }

        protected internal static void ServerAddress(string serveraddress)
        {
            if (String.IsNullOrEmpty(serveraddress))
                throw new InvalidServerAddressException("Die Serveradresse darf nicht leer sein.");
        }
    }
}
