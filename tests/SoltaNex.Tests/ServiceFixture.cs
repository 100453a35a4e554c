/*
 * Sets up a throwaway working directory, copies the shipped AJB.ini with WASPEEDTYPE forced to
 * Fast and WASPROFILEPATH pointed at a profile folder inside that directory, and writes the result
 * to C:\SLNREPORTS\AJB.ini. Tests queue rows in SENDWAPPSMS_LOG over the service's own DataLAccess
 * connection, run one queue pass through reflection, and then read back the row status together
 * with the outbox and log text written after a recorded byte offset. The signedIn flag lets
 * several tests reuse one browser session until SignOut is called. Dispose quits the browser and
 * deletes the working directory.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SoltaNex.Tests
{
    // The service's surroundings for the tests: a working directory holding its settings (the shipped AJB.ini,
    // Fast, with a profile of its own) and its log; the queue in the SQL Server stand-in; the WhatsApp Web
    // stand-in's outbox. Both stand-ins, Xvfb and http_proxy are started and set by ./run.sh test.
    public class ServiceFixture : IDisposable
    {
        public readonly string Profile;
        /// <summary>
        /// A fresh GUID per fixture instance, so each run gets its own settings, files and browser
        /// profile.
        /// </summary>
        readonly string work = Path.Combine(Path.GetTempPath(), "soltanex-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The outbox path comes from the environment; while the variable is unset, Length returns
        /// 0 and Since returns "", so Pass yields no lines.
        /// </summary>
        readonly string outbox = Environment.GetEnvironmentVariable("WHATSAPP_OUTBOX");
        const string LogFile = @"C:\SLNREPORTS\WAPPLOG.txt";
        /// <summary>
        /// True once initializewhatsapp has returned SUCCESS and SignOut has not been called since.
        /// </summary>
        bool signedIn;

        public ServiceFixture()
        {
            Directory.CreateDirectory(work);
            Profile = Path.Combine(work, "WhatsAppSession");
            string ini = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AJB.ini"));
            // (?m) makes ^ and $ match at each line, so only the WASPEEDTYPE line is replaced; if
            // the key is missing, nothing is added.
            ini = Regex.Replace(ini, "(?m)^WASPEEDTYPE=.*$", "WASPEEDTYPE=Fast");
            ini = Regex.Replace(ini, "(?m)^WASPROFILEPATH=.*$", "WASPROFILEPATH=" + Profile);
            // The current directory is process-wide: MakeFile writes its files here, and Dispose
            // has to move out of it before deleting it.
            Directory.SetCurrentDirectory(work);
            // Overwrites whatever settings already sit at this fixed path.
            File.WriteAllText(@"C:\SLNREPORTS\AJB.ini", ini);
        }

        public string MakeFile(string name, int size)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), name);
            // The byte cast wraps, so the content repeats 0..255; only the length matters, because
            // the outbox line reports the file size, e.g. "photo.png (700 bytes)".
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        public void EnsureSignedIn()
        {
            // If the assertion fails it throws before the flag is set, so the next call tries to
            // sign in again.
            if (!signedIn)
                Assert.Equal("SUCCESS", WHATSAPPAUTOMATION.initializewhatsapp());
            signedIn = true;
        }

        public void SignOut()
        {
            // Called whether or not a session is open; the flag is cleared afterwards either way.
            WHATSAPPAUTOMATION.disposewhatsapp();
            signedIn = false;
        }

        // The command lines of the Chrome processes on the tests' profile.
        public string[] Chrome() => Directory.GetDirectories("/proc").Where(d => Regex.IsMatch(Path.GetFileName(d), @"^\d+$"))
            .Select(d => { try { return File.ReadAllText(Path.Combine(d, "cmdline")).Replace('\0', ' '); } catch (IOException) { return ""; } })
            .Where(c => c.Contains("--user-data-dir=" + Profile) && !c.Contains("--type=")).ToArray();

        /// <summary>
        /// The default firm matches the firm name in the expected message texts, and the default
        /// type "Text" gives a plain message; the status columns are not written here.
        /// </summary>
        public int Queue(string smsType, string mobile, string name = "", string messageType = "Text", string text = "", string serviceName = "",
            string path = "", string invoice = "", string oldAmount = "", string amount = "", string firm = "SoltaNex Salon", string code = "")
        {
            using (var con = Open())
            {
                var cmd = new SqlCommand(@"INSERT INTO SENDWAPPSMS_LOG (MobileNo, ReceiverCode, ReceiverName, MessageType, ServiceName, MessageText,
                    ImagePdfPath, InvoiceNo, OldAmount, Amount, Firm, SMSType) VALUES (@mobile, @code, @name, @type, @service, @text, @path,
                    @invoice, @old, @amount, @firm, @sms); SELECT MAX(MessageId) FROM SENDWAPPSMS_LOG;", con);
                foreach (var (key, value) in new[] { ("@mobile", mobile), ("@code", code), ("@name", name), ("@type", messageType), ("@service", serviceName),
                    ("@text", text), ("@path", path), ("@invoice", invoice), ("@old", oldAmount), ("@amount", amount), ("@firm", firm), ("@sms", smsType) })
                    cmd.Parameters.AddWithValue(key, value);
                // The INSERT returns no result set, so ExecuteScalar reads the SELECT, and
                // MAX(MessageId) is the new row's id as long as nothing else inserts at the same
                // moment.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        public void ClearQueue()
        {
            // Removes every row, so a pass sees only the rows the current test queued.
            using (var con = Open())
                new SqlCommand("DELETE FROM SENDWAPPSMS_LOG", con).ExecuteNonQuery();
        }

        public (string SendStatus, string ReceiveStatus, string ReceiveTime) Status(int id)
        {
            using (var con = Open())
            using (var reader = new SqlCommand("SELECT SendStatus, ReceiveStatus, ReceiveTime FROM SENDWAPPSMS_LOG WHERE MessageId = " + id, con).ExecuteReader())
            {
                // One row is expected; DBNull.ToString() gives "", which is how an unsent row
                // shows an empty SendStatus.
                reader.Read();
                return (reader["SendStatus"].ToString(), reader["ReceiveStatus"].ToString(), reader["ReceiveTime"].ToString());
            }
        }

        // One pass of the queue, as the service's timer runs it; the lines the stand-in delivered meanwhile.
        public string[] Pass(WhatsAppService service = null)
        {
            // Outbox size before the pass; only bytes appended after this offset count as this
            // pass's deliveries.
            long mark = Length(outbox);
            // ProcessPendingMessages is private; any exception it throws comes back wrapped in
            // TargetInvocationException.
            typeof(WhatsAppService).GetMethod("ProcessPendingMessages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service ?? new WhatsAppService(), null);
            // The page posts to /sent with a fetch that is not awaited, so the last delivery may
            // reach the outbox after the pass returns; this pause gives it time.
            Thread.Sleep(500);
            // Lines end with Environment.NewLine, so splitting on '\n' and trimming the end also
            // removes a trailing '\r'.
            return Since(outbox, mark).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd()).ToArray();
        }

        public long LogMark() => Length(LogFile);

        public string LogSince(long mark) => Since(LogFile, mark);

        /// <summary>
        /// A file that does not exist yet counts as length 0, so a later Since returns all of it.
        /// </summary>
        static long Length(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;

        static string Since(string path, long mark)
        {
            if (!File.Exists(path))
                return "";
            // FileShare.ReadWrite allows the open while the writer still holds the file.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The mark is a byte offset, taken from the file length.
                stream.Position = mark;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        static SqlConnection Open()
        {
            // Going through DataLAccess means the tests use the same connection string as the
            // service; the caller owns and disposes the returned connection.
            var dlac = new DataLAccess();
            dlac.CreateConnection();
            dlac.SqlCon.Open();
            return dlac.SqlCon;
        }

        public void Dispose()
        {
            WHATSAPPAUTOMATION.disposewhatsapp();
            // Moves out of the working directory before it is deleted recursively.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(work, true);
        }
    }
}
