// Stand-in for the correction queue service, a program of its own that cannot be had here. It
// creates the correction queues, takes each request the correction page sends
// (ServPath^BranchID^form^branch name^quarter^connection string^FinYear^revision), runs the same
// generation as the correction service stand-in into the request's quarter folder, and clears the
// request's IsRequestActive so that a new request is accepted.
using System;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading;
using Jalsano.Framework;
using Mono.Data.Sqlite;

public static class Program
{
    /// <summary>
    /// Arguments: the queues' folder, the queue name (MSMQCorrName) and how many queues to serve
    /// (from number 51 on).
    /// </summary>
    public static void Main(string[] args)
    {
        MessageQueue.Folder = args[0];
        int count = args.Length > 2 ? int.Parse(args[2]) : 2;
        MessageQueue[] queues = Enumerable.Range(51, count).Select(n => MessageQueue.Create(args[1] + n)).ToArray();
        Console.WriteLine("Correction queue service serving " + count + " queue(s) in " + args[0]);
        while (true)
        {
            bool idle = true;
            foreach (MessageQueue queue in queues)
            {
                Message message;
                try
                {
                    message = queue.Receive(TimeSpan.Zero);
                }
                catch (MessageQueueException)
                {
                    continue;
                }
                idle = false;
                try
                {
                    Process(Convert.ToString(message.Body));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            if (idle)
            {
                Thread.Sleep(500);
            }
        }
    }

    private static void Process(string text)
    {
        string[] fields = text.Split('^');
        string servPath = fields[0];
        int branchID = int.Parse(fields[1]);
        FormType form = (FormType)int.Parse(fields[2]);
        Quarter quarter = (Quarter)int.Parse(fields[4]);
        string connectionString = fields[5].Replace("|DataDirectory|", Path.Combine(servPath, "App_Data") + Path.DirectorySeparatorChar);
        int finYear = int.Parse(fields[6]);
        int reviseNumber = int.Parse(fields[7]);
        string folder = Path.Combine(servPath, "UserFiles", finYear + "-" + (finYear + 1).ToString().Substring(2), branchID.ToString(),
            "Correction", form.ToString(), "Q" + (int)quarter);
        Directory.CreateDirectory(folder);
        string name = CorrectionStatementWriter.Generate(connectionString, branchID, form, quarter, reviseNumber, finYear, folder);
        Console.WriteLine("Generated " + name + " in " + folder);
        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            using (var command = new SqliteCommand(
                "UPDATE ACKNOWLEDGEMENT SET ISREQUESTACTIVE = 0 WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 AND ISREQUESTACTIVE = 1", connection))
            {
                command.Parameters.AddWithValue("@p0", branchID);
                command.Parameters.AddWithValue("@p1", (int)form);
                command.Parameters.AddWithValue("@p2", (int)quarter);
                command.ExecuteNonQuery();
            }
        }
    }
}
