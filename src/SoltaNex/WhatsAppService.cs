/*
 * Runs as a Windows service that starts WhatsApp automation in the background and then polls the
 * SENDWAPPSMS_LOG table for unsent rows. OnStart hands off to InitializeAsync, which arms a
 * one-shot timer. Timer_Elapsed runs one batch through ProcessPendingMessages and re-arms the
 * timer when that batch ends, so batches never overlap and the two-minute gap runs from the end of
 * one batch to the start of the next. Each batch reads every pending row into memory, picks a
 * WHATSAPPAUTOMATION send method by the row's SMSType, and writes the result and a send status
 * back to that row. Rows whose send threw, or whose result is neither "Success" nor "Invalid
 * Number", stay pending for a later batch. OnStop cancels start-up, stops the timer and releases
 * the automation, and progress and errors are appended to a text log file.
 */
using System;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

namespace SoltaNex
{
    public class WhatsAppService : ServiceBase
    {
        /// <summary>
        /// Built in the constructor from the dlac connection string; ProcessPendingMessages opens
        /// its own local connection with the same string rather than using this one.
        /// </summary>
        SqlConnection conn;
        /// <summary>
        /// Supplies the connection string; CreateConnection has to run before SqlCon is read, and
        /// the constructor does that first.
        /// </summary>
        DataLAccess dlac = new DataLAccess();
        /// <summary>
        /// Created only after InitializeAsync gets past initialization, so it stays null until
        /// then; OnStop's null-conditional call covers a stop before that point.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Re-entry guard for Timer_Elapsed, set and cleared only inside that handler.
        /// </summary>
        private bool isWorking = false;
        /// <summary>
        /// Created in OnStart; its token reaches only the ten-second start-up delay and the task
        /// that starts initialization, so cancelling it does not interrupt a batch that is already
        /// running.
        /// </summary>
        private CancellationTokenSource cts;
        private System.ComponentModel.IContainer components;

        public WhatsAppService()
        {
            // Must come before the next line, which reads SqlCon.ConnectionString; an exception
            // here surfaces while Main constructs the service, before ServiceBase.Run is reached.
            dlac.CreateConnection();
            conn = new SqlConnection(dlac.SqlCon.ConnectionString);
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns without waiting for WhatsApp initialization, because the service controller
        /// expects OnStart to finish promptly; the start-up work goes on in a thread-pool task.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Log("Starting WhatsApp Service...");
            cts = new CancellationTokenSource();
            // The task is neither awaited nor stored, so InitializeAsync catches every exception
            // itself rather than letting one go unobserved.
            Task.Run(async () => await InitializeAsync(cts.Token));
            Log("Start command returned immediately.");
        }

        /// <summary>
        /// Runs once per start: internet check, initialization, then arming the timer. The first
        /// batch therefore begins about two minutes after initialization returns, not right away.
        /// </summary>
        private async Task InitializeAsync(CancellationToken token)
        {
            try
            {
                if (!WHATSAPPAUTOMATION.CheckInternetConnection())
                {
                    Log("⚠ Internet not available. Waiting and retrying...");
                    // Waits ten seconds once and then goes on to initialize without checking the
                    // connection again. If OnStop cancels the token during this wait,
                    // TaskCanceledException goes to the catch below and the timer is never
                    // created.
                    await Task.Delay(10000, token); // wait 10 seconds
                }

                // Initialize WhatsApp (blocking call inside task)
                string result = await Task.Run(() => WHATSAPPAUTOMATION.initializewhatsapp(), token);
                // initializewhatsapp returns a message string that is logged as it is; the code
                // does not inspect it, so the timer is armed whatever the message says.
                Log(result); // logs success or error message

                timer = new System.Timers.Timer(120000); // 2 minutes
                timer.Elapsed += Timer_Elapsed;
                // With AutoReset off, the timer fires once per Start. Timer_Elapsed calls Start
                // again in its finally block, which turns this into repeated polling. Example: a
                // batch that fires at 10:00:00 and takes 30 seconds ends at 10:00:30, and the next
                // one fires at about 10:02:30.
                timer.AutoReset = false; // trigger only once
                timer.Start();
                // Written after the timer starts, even when the result logged above described an
                // error.
                Log("WhatsApp Service successfully initialized.");
            }
            catch (Exception ex)
            {
                Log("Initialization error: " + ex.ToString());
            }
        }


        /// <summary>
        /// Declared async void because it is an event handler. Every statement sits inside the try,
        /// so no exception escapes onto the timer's thread-pool thread.
        /// </summary>
        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // If an Elapsed call arrives while a batch is still running, it returns at once
            // instead of starting a second batch.
            if (isWorking) return;
            isWorking = true;

            try
            {
                // The timer has already stopped itself because AutoReset is false; this call keeps
                // it stopped while the batch runs.
                timer.Stop(); // temporarily pause while sending
                // Called before every batch, ahead of the internet check and the database read.
                WHATSAPPAUTOMATION.initializewhatsappspeed();

                // Measures wall-clock time for the whole pass, including the database read, every
                // send and every update.
                DateTime start = DateTime.Now;
                // The synchronous batch runs on another thread-pool task; awaiting it keeps
                // isWorking set until the batch returns.
                await Task.Run(() => ProcessPendingMessages());
                TimeSpan duration = DateTime.Now - start;
                Log($"Batch complete in {duration.TotalSeconds:N1} sec.");
            }
            catch (Exception ex)
            {
                Log($"Timer error: {ex}");
            }
            finally
            {
                // Cleared before the restart so that the next Elapsed is accepted. This runs even
                // when the batch threw.
                isWorking = false;
                // Restarting here, rather than leaving AutoReset on, is what makes the interval
                // count from the end of the batch.
                timer.Start(); // resume timer after finishing
            }
        }

        /// <summary>
        /// Makes one polling pass: it snapshots the pending rows, sends each one through the method
        /// chosen by its SMSType, and writes the outcome back. A failure on one message is logged
        /// and the loop moves on to the rest. A failure outside the loop ends the pass.
        /// </summary>
        private void ProcessPendingMessages()
        {
            try
            {
                // With no connection, the pass does no database work at all, and every row stays
                // pending for the next timer cycle.
                if (!WHATSAPPAUTOMATION.CheckInternetConnection())
                {
                    Log("⚠️ Internet not available. Skipping WhatsApp message processing.");
                    return; // skip sending if internet not available
                }

                // Opens a fresh connection for each pass; the using block closes it on the normal
                // path, on the early returns and on exceptions.
                using (SqlConnection conn = new SqlConnection(dlac.SqlCon.ConnectionString))
                {
                    conn.Open();

                    // A row counts as pending when SendStatus is NULL or '0'; rows marked '1' or
                    // '2' are never read again. Rows come oldest MessageId first.
                    SqlCommand cmd = new SqlCommand(@"
                SELECT MessageId, MobileNo, ReceiverCode, ReceiverName, MessageType, ServiceName, MessageText, ImagePdfPath, InvoiceNo, OldAmount, Amount, Firm, SMSType
                FROM SENDWAPPSMS_LOG
                WHERE ISNULL(SendStatus,'0')='0'
                ORDER BY MessageId ASC;", conn);

                    // The reader has no using block; it is closed explicitly below, before any
                    // UPDATE runs on this connection.
                    SqlDataReader reader = cmd.ExecuteReader();
                    // The tuple fields follow the selected columns in order; every value except
                    // the id is held as a string.
                    var messages = new System.Collections.Generic.List<(int id, string mobile, string code, string name, string type, string serviceName, string msgText, string imagePdfPath, string invoiceNo, string oldAmt, string amount, string Firm, string SMSType)>();


                    while (reader.Read())
                    {
                        // ToString on a NULL column gives an empty string, so a row with a NULL
                        // SMSType falls through to the final else branch. Convert.ToInt32 on a
                        // NULL MessageId throws, and that ends the whole pass in the outer catch.
                        messages.Add((
                            Convert.ToInt32(reader["MessageId"]),
                            reader["MobileNo"].ToString(),
                            reader["ReceiverCode"].ToString(),
                            reader["ReceiverName"].ToString(),
                            reader["MessageType"].ToString(),
                            reader["ServiceName"].ToString(),
                            reader["MessageText"].ToString(),
                            reader["ImagePdfPath"].ToString(),
                            reader["InvoiceNo"].ToString(),
                            reader["OldAmount"].ToString(),
                            reader["Amount"].ToString(),
                            reader["Firm"].ToString(),
                            reader["SMSType"].ToString()
                        ));
                    }
                    // Must close before ExecuteNonQuery runs on conn. SqlClient allows only one
                    // open reader per connection unless MARS is enabled, so the updates would
                    // throw otherwise.
                    reader.Close();

                    // No rows to send; returning inside the using block still closes the
                    // connection.
                    if (messages.Count == 0)
                    {
                        Log("ℹ️ No pending messages found to send.");
                        return;
                    }

                    // Rows are handled one at a time, and each is updated right after its own
                    // send. If the process dies midway, earlier rows keep their status and later
                    // rows stay pending.
                    foreach (var msg in messages)
                    {
                        try
                        {
                            Log($"📨 Sending MessageId {msg.id} to {msg.mobile}...");

                            string result = "";

                            // string.Equals(string) is ordinal and case-sensitive, so a value such
                            // as "b-wapp" matches no branch and reaches the final else.
                            if (msg.SMSType.Equals("B-WAPP"))
                            {
                                // Passes the same ImagePdfPath value as both the fourth and the
                                // fifth argument.
                                result = WHATSAPPAUTOMATION.SendBulkSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.msgText,
                                    msg.imagePdfPath,
                                    msg.imagePdfPath,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("R-WAPP"))
                            {
                                // The R-WAPP and M-WAPP branches pass the same arguments,
                                // including ServiceName, and differ only in the method they call.
                                result = WHATSAPPAUTOMATION.SendBulkServiceReminderSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.serviceName,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("M-WAPP"))
                            {
                                result = WHATSAPPAUTOMATION.SendBulkMembershipReminderSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.serviceName,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("BS-WAPP"))
                            {
                                // Bill messages pass the invoice number and the current Amount but
                                // not OldAmount.
                                result = WHATSAPPAUTOMATION.SendBillSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("BAAS-WAPP"))//BillAmtAdminSMS
                            {
                                // The admin amount branches (BAAS, BMAAS, BCAAS) pass OldAmount
                                // and Amount together, in that order.
                                result = WHATSAPPAUTOMATION.SendBillAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (
                                        msg.SMSType.Equals("PBS-WAPP") || //ProductBillSMS
                                        msg.SMSType.Equals("SBS-WAPP") || //InventoryBillSMS
                                        msg.SMSType.Equals("PMBS-WAPP")  ||//ProductMembershipBillSMS
                                        msg.SMSType.Equals("JBS-WAPP") || //JobBillSMS
                                        msg.SMSType.Equals("JVS-WAPP") || //JobProdSalesSMS
                                        msg.SMSType.Equals("ABS-WAPP") || //AppointBillSMS
                                        msg.SMSType.Equals("AVS-WAPP")    //ApntProdSalesSMS
                                    )
                            {
                                // Seven codes share this call, which receives only the mobile, the
                                // file path, the type, the label and the firm; the name, text and
                                // amounts are not passed.
                                result = WHATSAPPAUTOMATION.SendProBillSms(
                                    msg.mobile,
                                    msg.imagePdfPath,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("BMAAS-WAPP"))//BillMemberAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendBMAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("BCAAS-WAPP"))//BillCorpAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendBCAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JS-WAPP"))//JobSMS
                            {
                                // The JS and JAAS job branches pass only the current Amount, like
                                // the plain bill branch; the JMAAS and JCAAS branches below add
                                // OldAmount.
                                result = WHATSAPPAUTOMATION.SendJobSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JAAS-WAPP"))//JobAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendJobAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JMAAS-WAPP"))//JobMemberAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendJobMAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JCAAS-WAPP"))//JobCorpAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendJobCAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JRPS-WAPP"))//JobRefPntSMS
                            {
                                // The point, reference-point and package branches, for jobs and
                                // for appointments, pass only the mobile, text, type, label and
                                // firm.
                                result = WHATSAPPAUTOMATION.SendJobRefPntSms(
                                    msg.mobile,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JPS-WAPP"))//JobPntSMS
                            {
                                result = WHATSAPPAUTOMATION.SendJobPntSms(
                                    msg.mobile,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("JPKGS-WAPP"))//JobPckgSMS
                            {
                                result = WHATSAPPAUTOMATION.SendJobPckgSms(
                                    msg.mobile,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("AS-WAPP"))//ApntSMS
                            {
                                // The appointment branches pass the same arguments as their job
                                // counterparts, including the same use of invoiceNo, OldAmount and
                                // Amount.
                                result = WHATSAPPAUTOMATION.SendAppointSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("AAAS-WAPP"))//ApntAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendAppointAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("AMAAS-WAPP"))//ApntMemberAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendAppointMAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("ACAAS-WAPP"))//ApntCorpAmtAdminSMS
                            {
                                result = WHATSAPPAUTOMATION.SendAppointCAmtAdminSms(
                                    msg.mobile,
                                    msg.name,
                                    msg.invoiceNo,
                                    msg.oldAmt,
                                    msg.amount,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("ARPS-WAPP"))//ApntRefPntSMS
                            {
                                result = WHATSAPPAUTOMATION.SendAppointRefPntSms(
                                    msg.mobile,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("APS-WAPP"))//ApntPntSMS
                            {
                                result = WHATSAPPAUTOMATION.SendAppointPntSms(
                                    msg.mobile,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }
                            else if (msg.SMSType.Equals("APKGS-WAPP"))//ApntPckgSMS
                            {
                                result = WHATSAPPAUTOMATION.SendAppointPckgSms(
                                    msg.mobile,
                                    msg.msgText,
                                    msg.type,
                                    "Whats App Automation",
                                    msg.Firm
                                );
                            }                            
                            else
                            {
                                // Any SMSType matched by no branch above, including an empty one,
                                // lands here. The argument order differs: ReceiverCode comes first
                                // and the mobile third, MessageType is not passed, and the last
                                // argument is an empty string.
                                result = WHATSAPPAUTOMATION.SendSuppCustBalSms(
                                 msg.code,
                                 msg.name,
                                 msg.mobile,
                                 msg.amount,
                                 msg.msgText,
                                 "Whats App Automation",
                                 msg.Firm,
                                 ""
                                );
                            }

                            // Update logs after sending
                            SqlCommand update = new SqlCommand(@"
                        UPDATE SENDWAPPSMS_LOG 
                        SET 
                            ReceiveDate = GETDATE(),
                            ReceiveTime = CONVERT(varchar(8), GETDATE(), 108),
                            ReceiveStatus = @status,
                            SendStatus = @send
                        WHERE MessageId = @id", conn);

                            // The result text is stored as it is in ReceiveStatus, whether it
                            // reports success or failure.
                            update.Parameters.AddWithValue("@status", result);
                            // Maps the result to a send status. "Success" gives '1' and "Invalid
                            // Number" gives '2', both of which leave the pending filter. Any other
                            // text, such as "Timeout", gives '0', so the row is read and sent
                            // again on the next pass. The comparisons are exact and
                            // case-sensitive.
                            update.Parameters.AddWithValue("@send", result == "Success" ? "1" : (result == "Invalid Number" ? "2" : "0"));
                            update.Parameters.AddWithValue("@id", msg.id);
                            // Runs on the same connection as the query; this works only because
                            // the reader was closed first.
                            update.ExecuteNonQuery();

                            Log($"✅ MessageId {msg.id} → {result}");
                        }
                        catch (Exception inner)
                        {
                            // If a send or its update throws, the row keeps its old SendStatus and
                            // is retried on a later pass. Only the exception message is logged,
                            // not the stack trace.
                            Log($"❌ Error sending MessageId {msg.id}: {inner.Message}");
                        }
                    }

                    // The count covers every row read in this pass, including rows that failed or
                    // threw.
                    Log($"✅ Completed sending {messages.Count} messages.");
                }
            }
            catch (Exception ex)
            {
                // Catches failures in opening the connection, running the query and reading the
                // rows; the pass ends here, and Timer_Elapsed still restarts the timer afterwards.
                Log("❌ Error in ProcessPendingMessages: " + ex.Message);
            }
        }


        /// <summary>
        /// Stops in this order: cancel start-up, stop polling, release the automation. It does not
        /// wait for a batch that is already inside ProcessPendingMessages.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // Affects only the ten-second start-up delay, or an initialization task that has
                // not yet begun.
                cts.Cancel();
                timer?.Stop();
                // Runs whether or not the timer was ever created.
                WHATSAPPAUTOMATION.disposewhatsapp();
                Log("WhatsApp Service stopped cleanly.");
            }
            catch (Exception ex)
            {
                Log("Stop error: " + ex);
            }
        }

        /// <summary>
        /// Appends one timestamped line per call to a fixed file. Any I/O error is swallowed, so a
        /// logging failure never ends the caller's try block or the service.
        /// </summary>
        private void Log(string text)
        {
            try
            {
                // AppendAllText creates the file when it is missing but not its folder; if the
                // folder does not exist, the exception is swallowed and nothing is logged.
                System.IO.File.AppendAllText(@"C:\SLNREPORTS\WAPPLOG.txt",
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {text}\r\n");
            }
            catch
            {
                // Ignore logging errors
            }
        }

        // Optional dispose
        protected override void Dispose(bool disposing)
        {
            // Disposes the container built in InitializeComponent only on an explicit dispose, not
            // on finalization, and then lets ServiceBase release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the ServiceName property inherited
        /// from ServiceBase.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
