/*
 * Names the event ids that the logger writes to the event log. VALNENIXLogger reflects over every
 * public field of EventIds to build a name-to-id dictionary. LogEvent looks up the id by the same
 * string it uses as the resource key, so a key with no matching field logs with id 0.
 */
namespace VALNENIX.Reporting
{
    /// <summary>
    /// Every public field must hold an int, because the lookup table casts each field value to int
    /// while the logger singleton is built.
    /// </summary>
    class EventIds
    {
        // action event ids are in the 1000 - 2000 range
        public const int CTX_ACTION_FAILURE = 1001;
        public const int CTX_ACTION_REBOOT_SERVER_LOG = 1002;
        public const int CTX_ACTION_REBOOT_SERVER_FAILURE_LOG = 1003;
        public const int CTX_ACTION_REMOVE_SERVER_LOG = 1004;
        public const int CTX_ACTION_REMOVE_SERVER_FAILURE_LOG = 1005;
        public const int CTX_ACTION_RESTART_SERVICES_LOG = 1006;
        public const int CTX_ACTION_RESTART_SERVICES_FAILURE_LOG = 1007;
        public const int CTX_ACTION_STOP_SERVICES_LOG = 1008;
        public const int CTX_ACTION_STOP_SERVICES_FAILURE_LOG = 1009;
        public const int CTX_ACTION_UNABLE_TO_LOAD_ACTION = 1010;

        // test event ids are in the 2000 to 3000 range
        public const int CTX_TEST_FAILURE = 2001;
        public const int CTX_TEST_UNABLE_TO_RESET_TEST = 2002;
        public const int CTX_TEST_UNABLE_TO_RUN_TEST = 2003;
        public const int CTX_TEST_THRESHOLD_MET = 2005;
        public const int CTX_TEST_RETURNED_TO_PASSING_STATE = 2006;
        public const int CTX_TEST_FILE_UNABLE_TO_LOAD_TEST = 2007;
        public const int CTX_TEST_FILE_IS_NOT_A_VAILD_TEST = 2008;
        public const int CTX_TEST_FILE_IS_NOT_A_VAILD_ASSEMBLY = 2009;
        public const int CTX_TEST_FILE_INVALID_EXECUTABLE_TYPE = 2010;

        // configuration event ids are int he 3000 to 4000 range
        public const int CTX_CONFIGURATION_FAILURE = 3001;
        public const int CTX_CONFIGURATION_EXCEPTION = 3002;
        public const int CTX_CONFIGURATION_UNABLE_TO_VERIFY_SIGNATURE = 3003;

        // miscellaneous event ids are in the 4000 and up range
        public const int CTX_MISCELLANEOUS_FAILURE = 4001;
        public const int CTX_MISC_SERVICE_UNABLE_TO_ACQUIRE_LICENSE = 4002;
        public const int CTX_MISC_UNABLE_TO_GET_INSTALL_LOCATION = 4003;
        public const int CTX_MISC_BAD_ACL_ON_FILE = 4004;
        /// <summary>
        /// Passed by WriteExceptionToFile, which logs the path of the written exception report
        /// under id 4005.
        /// </summary>
        public const int CTX_MISCELLANEOUS_EXCEPTION_OCCURRED = 4005;
        public const int CTX_MISC_BAD_509_CERTIFICATE = 4006;
        public const int CTX_MISC_FILE_NOT_FOUND = 4007;
        /// <summary>
        /// Passed by WriteExceptionToEventLog, so exception reports written to the event log carry
        /// id 4008.
        /// </summary>
        public const int CTX_MISCELLANEOUS_UNHANDLED_EX_OCCURRED = 4008;
    }
}
