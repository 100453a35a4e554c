/*
 * Checks the service against a browser session and the queue table: starting and stopping, profile
 * reset by session age, one pass over queued rows, skipping a pass when the internet check fails,
 * file attachments, and amount and point templates. A single ServiceFixture is shared by all tests
 * in the class, so the browser session, profile and working directory carry over from test to
 * test. That is why each sending test calls EnsureSignedIn and ClearQueue first. OnStart, OnStop
 * and ProcessPendingMessages are private and are reached through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;

namespace SoltaNex.Tests
{
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        readonly ServiceFixture fx;

        public ServiceTests(ServiceFixture fixture)
        {
            fx = fixture;
        }

        /// <summary>
        /// Finds a private instance method by name and runs it with args as its parameter list.
        /// </summary>
        static void Call(WhatsAppService service, string method, params object[] args) =>
            typeof(WhatsAppService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);

        string StartService(WhatsAppService service)
        {
            long mark = fx.LogMark();
            // The string[] is wrapped in an object[], because a bare new string[0] would be read
            // as an empty argument list and OnStart would get no parameter.
            Call(service, "OnStart", new object[] { new string[0] });
            // Polls for up to 240 × 500 ms = 2 minutes and returns the log either way, so a
            // timeout shows up as a failed Contains with the log text in the message.
            for (int i = 0; i < 240 && !fx.LogSince(mark).Contains("WhatsApp Service successfully initialized."); i++)
                Thread.Sleep(500);
            return fx.LogSince(mark);
        }

        [Fact]
        public void Start_signs_in_visibly_first_then_headless_and_stop_quits_chrome()
        {
            // Closing the session and deleting the profile leaves no saved session, so the start
            // has to sign in in a visible window.
            fx.SignOut();
            if (Directory.Exists(fx.Profile))
                Directory.Delete(fx.Profile, true);

            var service = new WhatsAppService();
            string log = StartService(service);
            Assert.Contains("Starting WhatsApp Service...", log);
            Assert.Contains(" - SUCCESS", log);
            Assert.True(File.Exists(Path.Combine(fx.Profile, "session_created.txt")));
            // Assert.Single needs exactly one browser process on the profile; Chrome() leaves out
            // child processes, which carry --type=.
            Assert.DoesNotContain("--headless", Assert.Single(fx.Chrome()));

            long mark = fx.LogMark();
            Call(service, "OnStop");
            Assert.Contains("WhatsApp Service stopped cleanly.", fx.LogSince(mark));
            // After OnStop, no browser process may remain on the profile.
            Assert.Empty(fx.Chrome());

            // The profile now holds a session, so a fresh service instance starts headless.
            service = new WhatsAppService();
            Assert.Contains(" - SUCCESS", StartService(service));
            Assert.Contains("--headless", Assert.Single(fx.Chrome()));
            Call(service, "OnStop");
            Assert.Empty(fx.Chrome());
        }

        [Fact]
        public void A_session_older_than_WASPROFILESSN_days_resets_the_profile()
        {
            // Makes sure the profile exists, then closes the browser so that initializewhatsapp
            // reads session_created.txt again when it starts.
            fx.EnsureSignedIn();
            fx.SignOut();
            string session = Path.Combine(fx.Profile, "session_created.txt"), marker = Path.Combine(fx.Profile, "marker.txt");
            // A file that survives only if the profile folder is kept.
            File.WriteAllText(marker, "kept");

            // With the shipped setting, a session 3 days old is kept and one 4 days old is reset;
            // these two cases pin the boundary.
            File.WriteAllText(session, DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal("SUCCESS", WHATSAPPAUTOMATION.initializewhatsapp());
            Assert.True(File.Exists(marker));
            fx.SignOut();

            File.WriteAllText(session, DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal("SUCCESS", WHATSAPPAUTOMATION.initializewhatsapp());
            Assert.False(File.Exists(marker));
            // The reset writes a new session_created.txt stamped with the current time.
            Assert.True(DateTime.Now - DateTime.Parse(File.ReadAllText(session)) < TimeSpan.FromMinutes(5));
            // A reset profile has no session, so sign-in opens a visible window again.
            Assert.DoesNotContain("--headless", Assert.Single(fx.Chrome()));
            fx.SignOut();
        }

        [Fact]
        public void A_pass_sends_rows_in_order_and_writes_back_their_status()
        {
            fx.EnsureSignedIn();
            fx.ClearQueue();
            int campaign = fx.Queue("B-WAPP", "919800000001", name: "Ravi", text: "Hi {CustomerName}, new offers at {Firm}");
            int service = fx.Queue("R-WAPP", "919800000002", name: "Asha", serviceName: "Hair Spa", text: "{CustomerName}, your {ServiceNameNext} is due at {Firm}");
            int member = fx.Queue("M-WAPP", "919800000003", name: "Meena", serviceName: "31-01-2027", text: "{CustomerName}, membership ends {MembershipExpiryDate}");
            int balance = fx.Queue("SB-WAPP", "919800000004", name: "Kumar Traders", code: "S01", amount: "2500", text: "Dear {SuppName}, balance Rs. {Amount} - {Firm}");
            // An invalid mobile number; the pass marks it with SendStatus 2 and sends nothing.
            int invalid = fx.Queue("B-WAPP", "98ab", name: "Nobody", text: "Hello");
            // The only row whose firm is "No Such Firm"; the pass leaves it at SendStatus 0
            // "Failed".
            int missing = fx.Queue("BS-WAPP", "919800000006", name: "Ravi", invoice: "B9", amount: "10", firm: "No Such Firm");

            long mark = fx.LogMark();
            var service1 = new WhatsAppService();
            string[] lines = fx.Pass(service1);
            // Only the four valid rows reach the outbox, in the order they were queued.
            Assert.Equal(4, lines.Length);
            // Each outbox line starts with a timestamp, so only the phone-and-text tail is
            // compared.
            Assert.EndsWith("919800000001\tHi Ravi, new offers at SoltaNex Salon", lines[0]);
            Assert.EndsWith("919800000002\tAsha, your Hair Spa is due at SoltaNex Salon", lines[1]);
            Assert.EndsWith("919800000003\tMeena, membership ends 31-01-2027", lines[2]);
            Assert.EndsWith("919800000004\tDear Kumar Traders, balance Rs. 2500 - SoltaNex Salon", lines[3]);
            foreach (int id in new[] { campaign, service, member, balance })
            {
                var status = fx.Status(id);
                Assert.Equal(("1", "Success"), (status.SendStatus, status.ReceiveStatus));
                Assert.Matches(@"^\d\d:\d\d:\d\d$", status.ReceiveTime);
            }
            var rejected = fx.Status(invalid);
            Assert.Equal(("2", "Invalid Number"), (rejected.SendStatus, rejected.ReceiveStatus));
            Assert.Equal(("0", "Failed"), (fx.Status(missing).SendStatus, fx.Status(missing).ReceiveStatus));

            // On a second pass with the same instance, nothing is delivered: sent and rejected
            // rows are not picked up again.
            Assert.Empty(fx.Pass(service1));
            string log = fx.LogSince(mark);
            // Counting the parts of a split gives the number of occurrences; the trailing space
            // keeps id 1 from matching 12. The failed row was attempted in both passes, the sent
            // row only once.
            Assert.Equal(2, log.Split(new[] { $"Sending MessageId {missing} " }, StringSplitOptions.None).Length - 1);
            Assert.Equal(1, log.Split(new[] { $"Sending MessageId {campaign} " }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void A_pass_is_skipped_without_internet()
        {
            fx.ClearQueue();
            int id = fx.Queue("B-WAPP", "919800000001", name: "Ravi", text: "Hello");
            long mark = fx.LogMark();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Points the process-wide default proxy at a local port, so the internet check's
            // request fails; the finally block restores it for later tests.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                Assert.Empty(fx.Pass());
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
            Assert.Contains("Internet not available. Skipping", fx.LogSince(mark));
            // A skipped pass leaves the row untouched.
            Assert.Equal("", fx.Status(id).SendStatus);
        }

        [Fact]
        public void Campaign_media_and_bill_documents_deliver_the_file()
        {
            fx.EnsureSignedIn();
            fx.ClearQueue();
            // Each file has a different size, so each outbox line identifies its file.
            string brochure = fx.MakeFile("brochure.pdf", 1500), photo = fx.MakeFile("photo.png", 700), bill = fx.MakeFile("bill.pdf", 900);
            // A Pdf+Text row sends the document with the filled text as its caption; the Image row
            // has no text, so its line has no caption part.
            fx.Queue("B-WAPP", "919800000001", name: "Ravi", messageType: "Pdf+Text", text: "Our brochure, {CustomerName}", path: brochure);
            fx.Queue("B-WAPP", "919800000002", messageType: "Image", path: photo);
            int billed = fx.Queue("PBS-WAPP", "919800000003", messageType: "Pdf", path: bill);

            string[] lines = fx.Pass();
            Assert.Equal(3, lines.Length);
            Assert.EndsWith("919800000001\tbrochure.pdf (1500 bytes) caption: Our brochure, Ravi", lines[0]);
            Assert.EndsWith("919800000002\tphoto.png (700 bytes)", lines[1]);
            Assert.EndsWith("919800000003\tbill.pdf (900 bytes)", lines[2]);
            Assert.Equal("1", fx.Status(billed).SendStatus);
        }

        [Fact]
        public void Amount_notices_fill_their_templates()
        {
            fx.EnsureSignedIn();
            fx.ClearQueue();
            fx.Queue("BS-WAPP", "919800000001", name: "Ravi", invoice: "B101", amount: "1500");
            // No text is queued for these rows, so the texts come from templates. An empty name
            // shows up as "Customer" in the expected line, and an amount of "0" is still printed.
            fx.Queue("JMAAS-WAPP", "919800000009", name: "", invoice: "J7", oldAmount: "800", amount: "650");
            fx.Queue("BMAAS-WAPP", "919800000009", name: "Lata", invoice: "B4471", oldAmount: "1900", amount: "2350");
            fx.Queue("JCAAS-WAPP", "919800000009", name: "Tara", invoice: "J300", oldAmount: "700", amount: "500");
            fx.Queue("ACAAS-WAPP", "919800000009", name: "Tara", invoice: "A90", oldAmount: "450", amount: "0");

            string[] lines = fx.Pass();
            Assert.Equal(5, lines.Length);
            Assert.EndsWith("919800000001\tDear Ravi, your bill B101 comes to Rs. 1500. Thank you, SoltaNex Salon", lines[0]);
            Assert.EndsWith("919800000009\tSoltaNex Salon: job J7 of Customer changed from Rs. 800 to Rs. 650", lines[1]);
            Assert.EndsWith("919800000009\tSoltaNex Salon: bill B4471 of Lata changed from Rs. 1900 to Rs. 2350", lines[2]);
            Assert.EndsWith("919800000009\tSoltaNex Salon: job J300 of Tara for Rs. 500 cancelled", lines[3]);
            Assert.EndsWith("919800000009\tSoltaNex Salon: appointment A90 of Tara for Rs. 0 cancelled", lines[4]);
        }

        [Fact]
        public void Point_and_package_texts_are_sent_as_the_first_messages_of_a_fresh_service()
        {
            fx.EnsureSignedIn();
            fx.ClearQueue();
            // Clears the private static con field of WHATSAPPAUTOMATION, so the pass starts with
            // it unset, as in a freshly started service.
            typeof(WHATSAPPAUTOMATION).GetField("con", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            int points = fx.Queue("JRPS-WAPP", "919800000001", text: "You earned 50 reference points");
            int package = fx.Queue("APKGS-WAPP", "919800000002", text: "Package balance: Rs. 1200");

            string[] lines = fx.Pass();
            // Both texts are sent as queued, in order, and each row is marked sent.
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("919800000001\tYou earned 50 reference points", lines[0]);
            Assert.EndsWith("919800000002\tPackage balance: Rs. 1200", lines[1]);
            Assert.Equal("1", fx.Status(points).SendStatus);
            Assert.Equal("1", fx.Status(package).SendStatus);
        }
    }
}
