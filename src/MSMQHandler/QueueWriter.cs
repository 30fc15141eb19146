using System;
using System.IO;

namespace MSMQHandler
{
    /// <summary>Message Queuing is a Windows service: here the queue is a folder (the queue path, from the site's root), one file a message.</summary>
    public class QueueWriter
    {
        public enum MessageFormat
        {
            Binary
        }

        private readonly string strQueuePath;

        public QueueWriter(string strQueuePath, MessageFormat format, string strLabel, int nPriority, int nTimeToLive)
        {
            this.strQueuePath = FT.ConfigManager.ResolvePath(strQueuePath);
        }

        public void WriteQueue(byte[] arrMessage)
        {
            Directory.CreateDirectory(strQueuePath);
            // Names start with the tick count, so an ordinal sort roughly follows write order.
            string strName = Path.Combine(strQueuePath, DateTime.Now.Ticks + "-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(strName + ".tmp", arrMessage);
            // Written as .tmp and then renamed, so a reader of *.msg never sees a half-written
            // file.
            File.Move(strName + ".tmp", strName + ".msg");
        }
    }
}
