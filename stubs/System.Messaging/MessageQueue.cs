// Stand-in for System.Messaging (MSMQ): Mono's MessageQueue throws NotImplementedException in
// GetAllMessages. Only the members the program and the correction queue service call. Each queue
// is a folder of message files under the folder set by appSettings MessageQueueFolder (relative to
// the application's folder), or by MessageQueue.Folder.
using System.Configuration;
using System.IO;
using System.Linq;

namespace System.Messaging
{
    public class Message
    {
        public Message()
        {
        }

        public Message(object body)
        {
            Body = body;
        }

        public object Body { get; set; }
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(string message) : base(message)
        {
        }
    }

    public class MessageQueue
    {
        private static string folder;
        private readonly string path;

        public MessageQueue(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The folder that holds the queues.
        /// </summary>
        public static string Folder
        {
            get
            {
                return folder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["MessageQueueFolder"] ?? "Queues");
            }
            set
            {
                folder = value;
            }
        }

        public static bool Exists(string path)
        {
            return Directory.Exists(QueueFolder(path));
        }

        public static MessageQueue Create(string path)
        {
            Directory.CreateDirectory(QueueFolder(path));
            return new MessageQueue(path);
        }

        public Message[] GetAllMessages()
        {
            // A message that a receiver takes off the queue while the list is read is left out.
            return MessageFiles().Select(file =>
            {
                try { return new Message(File.ReadAllText(file)); }
                catch (FileNotFoundException) { return null; }
            }).Where(message => message != null).ToArray();
        }

        public void Send(object obj)
        {
            if (!Exists(path))
            {
                throw new MessageQueueException("The queue " + path + " does not exist.");
            }
            Message message = obj as Message ?? new Message(obj);
            string name = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(QueueFolder(path), name + ".msg");
            File.WriteAllText(file + ".tmp", Convert.ToString(message.Body));
            File.Move(file + ".tmp", file);
        }

        /// <summary>
        /// Takes the oldest message off the queue, waiting up to the timeout for one.
        /// </summary>
        public Message Receive(TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                foreach (string file in MessageFiles())
                {
                    string text;
                    try
                    {
                        text = File.ReadAllText(file);
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    return new Message(text);
                }
                if (DateTime.UtcNow >= end)
                {
                    throw new MessageQueueException("Timeout for the requested operation has expired.");
                }
                Threading.Thread.Sleep(200);
            }
        }

        private string[] MessageFiles()
        {
            return Directory.GetFiles(QueueFolder(path), "*.msg").OrderBy(file => file, StringComparer.Ordinal).ToArray();
        }

        private static string QueueFolder(string path)
        {
            string name = new string(path.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '$' || c == '\\' ? '_' : c).ToArray());
            return Path.Combine(Folder, name);
        }
    }
}
