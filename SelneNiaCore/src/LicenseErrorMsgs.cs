/*
 * Holds constant message text for license dialogs, confirmation prompts and event log entries.
 * Entries containing {0} or {1} are composite format strings and need string.Format before
 * display. The other entries are shown as they stand. Because every member is const, the compiler
 * copies its value into each place that uses it, so code that reads a message must be rebuilt for
 * a changed text to show.
 */
using System;


namespace SelneNiaCore
{
    // This class contains static string variables for the text strings displayed with the Licensing dialogs.
    public static class LicenseErrorMsgs
    {
        // Error message text.
        public const string LicenseCaption = "SQL defrag manager License";
        /// <summary>
        /// {0} is filled with the license being reported.
        /// </summary>
        public const string LicenseInvalid = "License {0} is invalid.";
        public const string CantAddTrialToPermamentLicense = "Can't add a trial license to a production license.";
        /// <summary>
        /// {0} is filled with the current repository.
        /// </summary>
        public const string LicenseInvalidRepository = "This license is invalid for current repository {0}.";
        public const string LicenseInvalidProductID = "This license is invalid for SQL defrag manager.";
        public const string LicenseInvalidProductVersion = "This license is invalid for this version of SQL defrag manager.";
        /// <summary>
        /// Ends with a space, as LicenseInvalidDuplicate and LicenseExpiring also do, so any text
        /// appended directly after it stays separated.
        /// </summary>
        public const string LicenseExpired = "This license has expired. ";
        public const string LicenseInvalidDuplicate = "This license has already been registered. ";
        /// <summary>
        /// {0} is the license and {1} is the number of days left before it expires.
        /// </summary>
        public const string LicenseExpiring = "The license {0} will expire in {1} days. ";
        /// <summary>
        /// The two literals are joined at compile time, so the result stays a const; the two \n
        /// characters leave a blank line before the second sentence.
        /// </summary>
        public const string LicenseNoValidLicense = "SQL defrag manager is not licensed. You must have a valid license to run SQL defrag manager." + 
            "\n\nPlease contact Melretro to obtain a valid license for SQL defrag manager.";
        public const string LicenseTooManyRegisteredServers = "The number of registered servers is greater than the number of licenses." +
            "\n\nPlease contact Melretro to obtain more licenses for SQL defrag manager.";
        /// <summary>
        /// Three literals joined with \n: the shortfall, then what to do, then a blank line before
        /// the request to get more licenses.
        /// </summary>
        public const string LicenseNoMoreLicenses = "More servers are selected than available server licenses." +
            "\nTo continue unselect one or more servers selected to register."+
            "\n\nPlease contact Melretro to obtain more licenses for SQL defrag manager.";
        public const string LicenseInterestText = "Thank you for your interest in SQL defrag manager.";
        public const string LicenseEnterProductionText = "Please enter your production license.";
        public const string LicenseTrialExpiredText = "SQL defrag manager requires a valid license. The trial license has expired; please enter your production license.";

        public const string LicenseUnsupportedConfigText = "This configuration requires a production license. To use a trial license you must run the Console on the same server as the repository.";


        // UI strings.
        public const string DeleteLicenseCaption = "Delete SQL defrag manager License";
        public const string DeleteConfirmMsg = "Do you wish to delete the SQL defrag manager license?";
        /// <summary>
        /// The \n\r pairs give a blank line between the warning and the closing question.
        /// </summary>
        public const string LicenseDeletedAllLicenses = "SQL defrag manager requires at least one license to run. If you continue, the SQL defrag manager Console will close." +
            "\n\r" +
            "\n\rDo you want to continue and close the console?";

        // Event log errors.
        public const string LicenseEventLogError = "The current SQL defrag manager license key is not valid for the following reason. Please contact Melretro for a new license key.";
        /// <summary>
        /// The warning counterpart of LicenseEventLogError; the reason likewise follows this text.
        /// </summary>
        public const string LicenseEventLogWarning = "The current SQL defrag manager license key requires attention for the following reason. Please contact Melretro for more information.";
    }
}
