/*
 * Static wrappers send error, info and warning messages, optionally with an exception, to one
 * shared log4net logger, and pass any exception raised while logging back to the caller.
 */
using log4net;
using System;
using System.Reflection;

namespace Dorvetec.Trinethra.Loging
{
    public static class Logger
    {
        /// <summary>
        /// Created once at class initialization and named, via reflection, after this class's full
        /// type name.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void LogError(string errorMessage)
        {
            try
            {
                log.Error(errorMessage);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The exception goes to log4net alongside the message rather than merged into its text.
        /// </summary>
        public static void LogError(string errorMessage, Exception ex)
        {
            try
            {
                log.Error(errorMessage, ex);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static void LogInfo(string infoMessage)
        {
            try
            {
                log.Info(infoMessage);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void LogInfo(string infoMessage, Exception ex)
        {
            try
            {
                log.Info(infoMessage, ex);
            }
            catch (Exception ex1)
            {
                throw ex1;
            }
        }

        /// <summary>
        /// When ex is omitted it stays null, so only the message is logged at Warn level.
        /// </summary>
        public static void LogWarning(string warningMessage, Exception ex = null)
        {
            try
            {
                log.Warn(warningMessage, ex);
            }
            catch (Exception ex1)
            {
                throw ex1;
            }
        }
    }
}
