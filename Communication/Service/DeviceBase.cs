/*
 * Base for devices, with an empty Initialize hook and logging helpers that write through an
 * optional Logger.
 */
using System;

namespace Communication.Service
{
    public abstract class DeviceBase
    {
        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void Initialize(object parameter)
        {
 
        }


        public Common.Log.Logger Logger { get; set; }

        /// <summary>
        /// Each helper does nothing when Logger is null, so a device works without a logger
        /// attached.
        /// </summary>
        protected void LogMessage(string message, Common.Log.MessageType mType)
        {
            if (Logger != null)
            {
                Logger.NewMessage(message, mType);
            }
        }

        protected void LogMessage(string message, Common.Log.MessageType mType, int level)
        {
            if (Logger != null)
            {
                Logger.NewMessage(message, mType, level);
            }
        }

        protected void LogException(Exception ex)
        {
            if (Logger != null)
            {
                Logger.WriteException(ex);
            }
        }
    }
}
