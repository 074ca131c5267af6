/*
 * Groups integer codes as constants: four severity levels, three result outcomes, and a test
 * result pair where failure is zero and success is one.
 */
namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    public struct LogConstants
    {
        public const int LS_FATAL = 1;

        public const int LS_NON_RECOVERABLE = 2;

        public const int LS_USER_RECOVERABLE = 3;

        public const int LS_WARNING = 4;

        public const int LR_SUCCESS = 1;

        public const int LR_CANCELLED = 2;

        public const int LR_FAILED = 3;

        public const int TR_TESTSUCCESS = 1;

        public const int TR_TESTFAILED = 0;
    }
}
