/*
 * Base class for user handlers. One-way Process calls log and swallow any exception from the
 * override, while Respond calls let exceptions reach the caller.
 */
using System;

namespace SOLLEVO.WCF.Framework
{
    public abstract class Processor
    {
        public void Process(string clientId, string content)
        {
            try
            {
                ProcessOverride(clientId, content);
            }
            catch (Exception e)
            {
                WCFLog.Error("业务处理器出现异常", e);
            }
        }

        public void Process(string content)
        {
            try
            {
                ProcessOverride(content);
            }
            catch (Exception e)
            {
                WCFLog.Error("业务处理器出现异常", e);
            }
        }

        /// <summary>
        /// Nothing is caught here; ProcessRequest catches failures and records them with an
        /// internal server error status.
        /// </summary>
        public string Respond(string clientId, string content)
        {
            return RespondOverride(clientId, content);
        }

        public string Respond(string content)
        {
            return RespondOverride(content);
        }


        /// <summary>
        /// Overrides that are left out do nothing, and responders that are left out return null.
        /// </summary>
        protected virtual void ProcessOverride(string clientId, string content) { }
        protected virtual void ProcessOverride(string content) { }
        protected virtual string RespondOverride(string clientId, string content) { return null; }
        protected virtual string RespondOverride(string content) { return null; }
    }
}
