/*
 * Sends WhatsApp Web messages to customers and administrators by driving one shared Chrome session
 * through Selenium. initializewhatsapp has to run first: it reads settings from an ini file, picks
 * the pause lengths, keeps or wipes a persistent browser profile, starts ChromeDriver and, when a
 * login is needed, waits until the chat screen appears. Each Send method then asks SQL Server
 * stored procedures for a base chat URL and, in most cases, a message template. It fills the
 * placeholders, opens the chat for the number, and types text or attaches a file, sleeping between
 * steps. All methods share static state (driver, wait, url, smstext, con, cmd), so calls that
 * overlap overwrite each other's values, and disposewhatsapp closes the browser.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using SeleniumExtras.WaitHelpers;

namespace SoltaNex
{
    /// <summary>
    /// Everything is static, so there is one browser session per process. Public methods report
    /// outcomes as return values (status strings, or a bool for CheckInternetConnection) and catch
    /// their own exceptions, apart from initializewhatsappspeed, which has no try block.
    /// </summary>
    internal class WHATSAPPAUTOMATION
    {
        /// <summary>
        /// Each send calls CreateConnection on this shared instance and then copies its SqlCon
        /// connection string into a fresh SqlConnection.
        /// </summary>
        private static DataLAccess dlac = new DataLAccess();
        /// <summary>
        /// Reassigned by every send. In the methods that run both stored procedures, the same
        /// connection object is opened, closed, and opened and closed again.
        /// </summary>
        private static SqlConnection con;
        /// <summary>
        /// Also reassigned per call. Output parameters are read after the connection is closed,
        /// which works because the values stay on the parameter objects once ExecuteNonQuery
        /// returns.
        /// </summary>
        private static SqlCommand cmd;

        // Initialize Variables
        private static string smstext = "";
        private static string url = "";
        /// <summary>
        /// Only Fast and Slow are matched, exactly and case-sensitively; any other value, including
        /// an empty ini entry, gets the default timings.
        /// </summary>
        private static string speedtype = "Average";
        /// <summary>
        /// Filled from the FIRMNAME ini key and used only by SendBulkSms for {Firm}; every other
        /// method fills {Firm} from its firm parameter.
        /// </summary>
        private static string firmname = "";
        /// <summary>
        /// Locator for the message box where plain text is typed. It is passed to By.XPath wherever
        /// it is used, and initializewhatsapp replaces this starting value with the WACSSSELECTOR
        /// ini entry.
        /// </summary>
        private static string cssselector = "._1UWac._1LbR4";
        /// <summary>
        /// Caption box that the media-plus-text branches of SendBulkSms look up after a file has
        /// been chosen.
        /// </summary>
        private static string csscaption = "//div[@contenteditable='true' and (@data-tab='10' or contains(@class,'copyable-text'))]";
        /// <summary>
        /// Attach button; every file-sending branch clicks it before a file input is looked up.
        /// </summary>
        private static string cssattach = "//span[@data-icon = 'plus']";
        /// <summary>
        /// File input that accepts any type; PDF documents are sent through it.
        /// </summary>
        private static string cssinputdoc = "//input[@accept='*']";
        /// <summary>
        /// File input limited to images and a few video formats; SendBulkSms uses it for Image,
        /// Video, Image+Text and any unmatched file type.
        /// </summary>
        private static string cssinputimg = "//input[@accept='image/*,video/mp4,video/3gpp,video/quicktime']";
        private static string cssimgpreview = "//div[contains(@class,'image-preview')]";
        /// <summary>
        /// Send button clicked after a file is chosen; plain text messages are sent with the Enter
        /// key instead.
        /// </summary>
        private static string csssend = "//span[@data-icon = 'send']";
        /// <summary>
        /// Chat icon whose visibility initializewhatsapp takes as the sign that the QR login has
        /// finished.
        /// </summary>
        private static string csschat = "//span[@data-icon='chat']";
        /// <summary>
        /// Millisecond pauses for Thread.Sleep. These starting values apply only until
        /// initializewhatsapp or initializewhatsappspeed runs, since both overwrite all four from
        /// the speed profile (for example, Average sets 1000 small, 3000 normal, 5000 long, 3000
        /// after-event).
        /// </summary>
        private static int waittime = 1000;
        private static int waittimesmall = 3500;
        private static int waittimelong = 5000;
        /// <summary>
        /// Final pause after a file is sent, before the method returns and a later call navigates
        /// the same tab elsewhere.
        /// </summary>
        private static int waittimeeafterallevent = 3000;
        /// <summary>
        /// Single browser instance shared by every send. It is null until initializewhatsapp
        /// creates it, so a send called earlier throws inside its try and returns a failure result.
        /// </summary>
        private static IWebDriver driver;
        /// <summary>
        /// Created with a 90 second limit when a saved profile existed at start-up and 120 seconds
        /// otherwise. Every element lookup in the send methods polls through it up to that limit.
        /// </summary>
        private static WebDriverWait wait;

        /// <summary>
        /// Maximum age in days of the saved login before initializewhatsapp wipes the profile and
        /// asks for a new QR scan.
        /// </summary>
        private static int profileSsn = 4;
        /// <summary>
        /// Chrome user-data folder holding the WhatsApp login and the session_created.txt timestamp
        /// file.
        /// </summary>
        private static string profilePath = @"C:\WhatsAppSession";
        /// <summary>
        /// Folder whose subfolders hold ChromeDriver builds; GetLatestChromeDriverFolder picks one
        /// of them.
        /// </summary>
        private static string driverbasepath = @"C:\SLNREPORTS";
        /// <summary>
        /// Start page opened after launch; only initializewhatsapp overwrites it, from WASURL.
        /// </summary>
        private static string whatsappurl = "https://web.whatsapp.com/";
       
        /// <summary>
        /// Prepares the shared browser and returns SUCCESS or an error text; it must complete
        /// before any send. It reads settings, chooses timings and decides whether the stored login
        /// is too old. It then launches Chrome on the profile, headless only when no QR scan is
        /// expected, and opens the start page. If a login is needed, it blocks until the chat icon
        /// shows or the wait runs out.
        /// </summary>
        public static string initializewhatsapp()
        {
            
            string result = "";
            try
            {
                // All settings come from one fixed ini path under section AJB. Every key read here
                // overwrites the matching static field, so a missing key replaces the built-in
                // default with whatever IniReadValue returns for it.
                IniFile ini = new IniFile(@"C:\SLNREPORTS\AJB.ini");
                driverbasepath = ini.IniReadValue("AJB", "WASDRIVERPATH");
                cssselector = ini.IniReadValue("AJB", "WACSSSELECTOR");
                csscaption = ini.IniReadValue("AJB", "WASCSSCAPTION");
                cssattach = ini.IniReadValue("AJB", "WACSSATTACH");
                cssinputdoc = ini.IniReadValue("AJB", "WACSSINPUTDOC");
                cssinputimg = ini.IniReadValue("AJB", "WACSSINPUTIMG");
                cssimgpreview = ini.IniReadValue("AJB", "WACSSIMGPREVIEW");
                csssend = ini.IniReadValue("AJB", "WACSSSEND");
                csschat = ini.IniReadValue("AJB", "WACSSCHAT");

                profilePath = ini.IniReadValue("AJB", "WASPROFILEPATH");
                // Convert.ToInt32 throws on non-numeric text; that exception lands in the outer
                // catch, and initialization stops before Chrome starts.
                profileSsn = Convert.ToInt32(ini.IniReadValue("AJB", "WASPROFILESSN"));
                firmname = ini.IniReadValue("AJB", "FIRMNAME");
                whatsappurl = ini.IniReadValue("AJB", "WASURL");
               
                speedtype = ini.IniReadValue("AJB", "WASPEEDTYPE");
                // Each profile sets the delay a send waits around reading the page source (long +
                // normal + normal). Worked out: Fast 3000+2000+2000 = 7 s, Slow 9000+5000+5000 =
                // 19 s, default 5000+3000+3000 = 11 s.
                switch (speedtype)
                {
                    case "Fast":
                        waittimesmall = 1000;
                        waittime = 2000;
                        waittimelong = 3000;
                        waittimeeafterallevent = 2000;
                        break;
                    case "Slow":
                        waittimesmall = 1000;
                        waittime = 5000;
                        waittimelong = 9000;
                        waittimeeafterallevent = 6500;
                        break;
                    default:
                        waittimesmall = 1000;
                        waittime = 3000;
                        waittimelong = 5000;
                        waittimeeafterallevent = 3000;
                        break;
                }

                // These ServicePointManager settings are process-wide and apply to classes built
                // on it, such as the WebClient in CheckInternetConnection.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Ssl3 |
                    SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;
                // The timestamp file lives inside the profile folder, so the recursive delete
                // below removes it too; that is why it is written again straight after the reset.
                string sessionFile = Path.Combine(profilePath, "session_created.txt");
                // Creating the folder first lets the first-run branch write the timestamp file
                // into it.
                if (!Directory.Exists(profilePath))
                {
                    Directory.CreateDirectory(profilePath);
                }

                // 🔁 Reset session after N days
                bool forceQR = false;
                if (File.Exists(sessionFile))
                {
                    // Parses the text written earlier in yyyy-MM-dd HH:mm:ss form; a value that
                    // cannot be parsed throws, and the outer catch reports it as an initialization
                    // error.
                    DateTime created = DateTime.Parse(File.ReadAllText(sessionFile));
                    // Example with profileSsn 4: a file dated 4.5 days ago gives TotalDays 4.5,
                    // which is at least 4, so the profile is wiped, while 3.9 days keeps it. A
                    // setting of 0 wipes it on every start.
                    if ((DateTime.Now - created).TotalDays >= profileSsn)
                    {
                        try
                        {
                            // Deleting the whole Chrome profile removes the stored login. If a
                            // file in it cannot be deleted, for example because another Chrome is
                            // still using the folder, the method returns the reset error without
                            // starting the browser.
                            Directory.Delete(profilePath, true);
                            Directory.CreateDirectory(profilePath);
                            forceQR = true;
                            // Stamps the new session at reset time; it is stamped again after the
                            // QR login succeeds.
                            File.WriteAllText(sessionFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        catch (Exception ex)
                        {
                            result = "Error resetting old session: " + ex.Message;
                            return result;
                        }
                    }
                }
                else
                {
                    // first ever run
                    File.WriteAllText(sessionFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // With no timestamp file there is no known login age, so a QR scan is always
                    // required.
                    forceQR = true;
                }

                // A Default\Local Storage folder is taken as the sign that Chrome has stored a
                // previous login in this profile. After a reset it is absent, because the folder
                // was just emptied.
                bool sessionExists = Directory.Exists(Path.Combine(profilePath, "Default", "Local Storage"));
                Environment.SetEnvironmentVariable("SE_DISABLE_DRIVER_MANAGEMENT", "1");
                // The driver executable is loaded from the folder chosen by
                // GetLatestChromeDriverFolder. If that helper throws, the error is logged there
                // and then reaches the outer catch here.
                var chromeService = ChromeDriverService.CreateDefaultService(GetLatestChromeDriverFolder());
                // Hides the driver's console window and its start-up banner.
                chromeService.HideCommandPromptWindow = true;
                chromeService.SuppressInitialDiagnosticInformation = true;

                ChromeOptions options = new ChromeOptions();
                // Pointing Chrome at the persistent profile is what lets a login survive between
                // runs; Default matches the folder checked for Local Storage above.
                options.AddArgument("--user-data-dir=" + profilePath);
                options.AddArgument("--profile-directory=Default");
                options.AddArgument("--disable-notifications");
                options.AddArgument("--no-sandbox");
                options.AddArgument("--disable-gpu");
                options.AddArgument("--disable-dev-shm-usage");
                // Drops Chrome's enable-automation switch and turns off the automation extension
                // option.
                options.AddExcludedArgument("enable-automation");
                options.AddAdditionalOption("useAutomationExtension", false);

                // ✅ Only use headless if QR not required
                if (sessionExists && !forceQR)
                {
                    // Chrome's newer headless mode; with no real window, the size argument gives
                    // the page a fixed viewport.
                    options.AddArgument("--headless=new");
                    options.AddArgument("--window-size=1200,800");
                }
                // Starting Chrome with a profile folder that another Chrome already holds fails
                // here, and the outer catch reports the error.
                driver = new ChromeDriver(chromeService, options);
                // The longer 120 s limit applies when no saved profile exists and a QR code has to
                // be scanned. The same wait object is reused for every element lookup in the send
                // methods.
                wait = new WebDriverWait(driver, TimeSpan.FromSeconds(sessionExists ? 90 : 120));
                // Opens the start page in the single tab that every later send reuses.
                driver.Navigate().GoToUrl(whatsappurl);

                // When a saved login is reused, nothing checks that the chat list loaded; SUCCESS
                // follows straight after navigation.
                if (forceQR || !sessionExists)
                {
                    // Blocks until the chat icon is visible. If no login happens within the limit,
                    // WebDriverTimeoutException goes to the outer catch and the method returns an
                    // error text, while driver still refers to the open browser.
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath(csschat)));
                    // Reset timestamp again after successful QR/login
                    File.WriteAllText(sessionFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                result = "SUCCESS";

            }
            catch (Exception ex)
            {
                // A failure after Chrome started leaves driver pointing at that browser, and
                // disposewhatsapp can still close it.
                result = "Error initializing WhatsApp: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns the folder to load chromedriver from: the subfolder of driverbasepath whose full
        /// path sorts last as a string, or driverbasepath itself when it has no subfolders.
        /// Failures are written to DriverErrorLog.txt and rethrown.
        /// </summary>
        private static string GetLatestChromeDriverFolder()
        {
            try
            {
                string basePath = driverbasepath;
                // A missing base folder throws instead of falling back to any default location.
                if (!Directory.Exists(basePath))
                    throw new DirectoryNotFoundException($"ChromeDriver base path not found: {basePath}");

                // Get version folders like v142.0.7444.0
                var folders = Directory.GetDirectories(basePath)
                                 .OrderByDescending(f => f)
                                 .ToList();

                // The descending string order puts the path that sorts last first. With no
                // subfolders, FirstOrDefault gives null and the base folder itself is used, which
                // suits chromedriver placed directly in it.
                string latest = folders.FirstOrDefault() ?? basePath;

                if (!Directory.Exists(latest))
                    throw new Exception($"No valid ChromeDriver folder found under: {basePath}");

                return latest;
            }
            catch (Exception ex)
            {
                // Appends the full exception text with a local timestamp; the relative file name
                // resolves against the process's current directory.
                File.AppendAllText("DriverErrorLog.txt", $"[{DateTime.Now}] {ex}\r\n");
                // Rethrowing with throw; keeps the original stack trace for initializewhatsapp's
                // catch, which turns the error into its result string.
                throw;
            }
        }

        /// <summary>
        /// Closes the shared browser: Quit ends the browser and the driver service, then Dispose
        /// releases the driver object. The field is not cleared, so initializewhatsapp has to run
        /// again before another send. When no driver was ever created, the null-conditional calls
        /// do nothing and SUCCESS is returned; any exception is returned as its message text.
        /// </summary>
        public static string disposewhatsapp()
        {
            try
            {
                driver?.Quit();
                driver?.Dispose();
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reloads the same ini settings and timing profile as initializewhatsapp, except WASURL,
        /// without touching the running browser. New selectors and pause lengths take effect on the
        /// next send. There is no try block, so an unreadable ini value or a non-numeric
        /// WASPROFILESSN throws to the caller.
        /// </summary>
        public static string initializewhatsappspeed()
        {
            IniFile ini = new IniFile(@"C:\SLNREPORTS\AJB.ini");
            driverbasepath = ini.IniReadValue("AJB", "WASDRIVERPATH");
            cssselector = ini.IniReadValue("AJB", "WACSSSELECTOR");
            csscaption = ini.IniReadValue("AJB", "WASCSSCAPTION");
            cssattach = ini.IniReadValue("AJB", "WACSSATTACH");
            cssinputdoc = ini.IniReadValue("AJB", "WACSSINPUTDOC");
            cssinputimg = ini.IniReadValue("AJB", "WACSSINPUTIMG");
            cssimgpreview = ini.IniReadValue("AJB", "WACSSIMGPREVIEW");
            csssend = ini.IniReadValue("AJB", "WACSSSEND");
            csschat = ini.IniReadValue("AJB", "WACSSCHAT");

            profilePath = ini.IniReadValue("AJB", "WASPROFILEPATH");
            profileSsn = Convert.ToInt32(ini.IniReadValue("AJB", "WASPROFILESSN"));
            firmname = ini.IniReadValue("AJB", "FIRMNAME");
           
            speedtype = ini.IniReadValue("AJB", "WASPEEDTYPE");
            // Same table as in initializewhatsapp; a change to one switch needs the same change in
            // the other to keep the two in step.
            switch (speedtype)
            {
                case "Fast":
                    waittimesmall = 1000;
                    waittime = 2000;
                    waittimelong = 3000;
                    waittimeeafterallevent = 2000;
                    break;
                case "Slow":
                    waittimesmall = 1000;
                    waittime = 5000;
                    waittimelong = 9000;
                    waittimeeafterallevent = 6500;
                    break;
                default:
                    waittimesmall = 1000;
                    waittime = 3000;
                    waittimelong = 5000;
                    waittimeeafterallevent = 3000;
                    break;
            }
            // This fixed text is returned on every normal exit, whatever speed was chosen.
            return "NET SPEED SET SUCCESSFULLY";
        }

        /// <summary>
        /// Sends one message of the kind named by filetype to mobno. Text uses the plain message
        /// box; Pdf, Video and Image attach a file with no caption; Image+Text, Pdf+Text and any
        /// other value attach a file with smsg as caption. Only {CustomerName} and {Firm} are
        /// filled, with {Firm} taken from the ini FIRMNAME, not from the firm parameter. The result
        /// is Success, Invalid Number, a no-number text, or Failed followed by the exception text.
        /// </summary>
        public static string SendBulkSms(string mobno, string custname, string smsg, string imagepath, string pdfpath, string filetype,
         string passdefmsgtype, string firm)
        {
            try
            {
                  // Base URL lookup: CALLSMSAPI returns, in the @SMSAPI output of at most 1050
                  // characters, the address for message type passdefmsgtype and API type SMS
                  // WhatsApp.
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS WhatsApp");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  // A NULL output comes back as DBNull, whose ToString is an empty string; url is
                  // then empty, and the navigation uses the number alone.
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                // An empty or null number returns before any navigation, so the browser stays on
                // whatever page it last showed.
                if (!string.IsNullOrEmpty(mobno))
                {
                    // The number is appended exactly as passed, with no trimming or encoding.
                    driver.Navigate().GoToUrl(url + mobno);
                    // Two sleeps let the chat page load before its source is read, and a third
                    // follows; with the default profile that is 5 s plus 3 s before reading and 3
                    // s after.
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    // An invalid number is recognised only by this exact English sentence in the
                    // page source; any page without it goes on to the sending steps.
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    // A null filetype throws here, and the catch below turns that into Failed plus
                    // the exception text.
                    if (filetype.Equals("Text"))
                    {
                        // wait.Until retries the lookup while the element is missing and throws a
                        // timeout once the wait's 90 or 120 s limit passes.
                        IWebElement element1 = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                        element1.Click();
                        Thread.Sleep(waittimesmall);
                        // Placeholders are replaced in order, {CustomerName} then {Firm}. A null
                        // custname removes its placeholder, because string.Replace treats a null
                        // replacement as empty.
                        element1.SendKeys(smsg.Replace("{CustomerName}", custname).Replace("{Firm}", firmname));
                        Thread.Sleep(waittimesmall);
                        // Enter submits the typed text as the message; there is no send-button
                        // click on this path.
                        element1.SendKeys(Keys.Enter);
                        Thread.Sleep(waittimesmall);
                        return "Success";
                    }
                    else if (filetype.Equals("Pdf"))
                    {
                        // The attach click comes first, and the file input is looked up only after
                        // it.
                        wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                        Thread.Sleep(waittimesmall);
                        // Sending a path to a file input makes the browser choose that file, so
                        // pdfpath has to name an existing file on this machine.
                        wait.Until(d => d.FindElement(By.XPath(cssinputdoc))).SendKeys(pdfpath);
                        Thread.Sleep(waittime);
                        wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                        // The after-event pause lets the upload run before the method returns and
                        // a later call navigates the tab away.
                        Thread.Sleep(waittimeeafterallevent);
                        return "Success";
                    }
                    else if (filetype.Equals("Video"))
                    {
                        wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                        Thread.Sleep(waittimesmall);
                        // Video goes through the image and video input, and its file comes from
                        // pdfpath, not imagepath.
                        wait.Until(d => d.FindElement(By.XPath(cssinputimg))).SendKeys(pdfpath);
                        Thread.Sleep(waittime);
                        wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                        Thread.Sleep(waittimeeafterallevent);
                        return "Success";
                    }
                    else if (filetype.Equals("Image"))
                    {
                        wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                        Thread.Sleep(waittimesmall);
                        // Image is the only branch that reads imagepath, and it ends with waittime
                        // instead of waittimeeafterallevent.
                        wait.Until(d => d.FindElement(By.XPath(cssinputimg))).SendKeys(imagepath);
                        Thread.Sleep(waittime);
                        wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                        Thread.Sleep(waittime);
                        return "Success";
                    }
                    else if (filetype.Equals("Image+Text"))
                    {
                        wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                        Thread.Sleep(waittimesmall);
                        // Image+Text also takes its file from pdfpath.
                        wait.Until(d => d.FindElement(By.XPath(cssinputimg))).SendKeys(pdfpath);
                        Thread.Sleep(waittime);
                        // The caption box is looked up only after the file has been chosen. Its
                        // text gets the same placeholder filling as the Text branch, with {Firm}
                        // again from the ini.
                        IWebElement caption = wait.Until(d => d.FindElement(By.XPath(csscaption)));
                        caption.Click();
                        caption.SendKeys(smsg.Replace("{CustomerName}", custname).Replace("{Firm}", firmname));
                        Thread.Sleep(waittimesmall);
                        wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                        Thread.Sleep(waittimeeafterallevent);
                        return "Success";
                    }
                    else if (filetype.Equals("Pdf+Text"))
                    {
                        wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                        Thread.Sleep(waittimesmall);
                        // Pdf+Text uses the document input, unlike Image+Text, which uses the
                        // image input.
                        wait.Until(d => d.FindElement(By.XPath(cssinputdoc))).SendKeys(pdfpath);
                        Thread.Sleep(waittime);
                        IWebElement caption = wait.Until(d => d.FindElement(By.XPath(csscaption)));
                        caption.Click();
                        caption.SendKeys(smsg.Replace("{CustomerName}", custname).Replace("{Firm}", firmname));
                        Thread.Sleep(waittimesmall);
                        wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                        Thread.Sleep(waittimeeafterallevent);
                        return "Success";
                    }
                    else
                    {
                        // Any other filetype value, including an empty string, follows the same
                        // steps as Image+Text.
                        wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                        Thread.Sleep(waittimesmall);
                        wait.Until(d => d.FindElement(By.XPath(cssinputimg))).SendKeys(pdfpath);
                        Thread.Sleep(waittime);
                        IWebElement caption = wait.Until(d => d.FindElement(By.XPath(csscaption)));
                        caption.Click();
                        caption.SendKeys(smsg.Replace("{CustomerName}", custname).Replace("{Firm}", firmname));
                        Thread.Sleep(waittimesmall);
                        wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                        Thread.Sleep(waittimeeafterallevent);
                        return "Success";
                    }
                }
                else
                    return "MOBILE NO. NOT FOUND OR SOMETHING ELSE";
            }
            catch (SqlException SqlEx)
            {
                SqlEx.ToString();
                // Returns Failed followed by the whole exception text, whereas the other send
                // methods return Failed alone.
                return "Failed " + SqlEx.ToString();
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed " + Ex.ToString();                
            }
        }

        /// <summary>
        /// Sends a text-only service reminder. smsg is filled in order {ServiceNameNext},
        /// {CustomerName}, {Firm}, with {Firm} taken from the firm parameter. Only filetype Text
        /// sends anything; any other value returns the same text as an empty number. All
        /// exceptions, SQL ones included, give a plain Failed.
        /// </summary>
        public static string SendBulkServiceReminderSms(string mobno, string custname, string servicename, string smsg, string filetype,
        string passdefmsgtype, string firm)
        {
            try
            {
                  // Same CALLSMSAPI lookup as SendBulkSms, with API type SMS WhatsApp.
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS WhatsApp");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                // Order matters when a value holds a placeholder: a service name containing
                // {CustomerName} has that part replaced by the next Replace call. The filled text
                // is kept in the shared smstext field.
                smstext = smsg.Replace("{ServiceNameNext}", servicename).Replace("{CustomerName}", custname).Replace("{Firm}", firm); 

                // The template is filled before this check, so a null smsg gives Failed even when
                // the number is empty.
                if (!string.IsNullOrEmpty(mobno))
                {
                    driver.Navigate().GoToUrl(url + mobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    // Same text-entry steps as SendBulkSms; with the default profile that is three
                    // 1 s pauses around the click, the typing and Enter.
                    if (filetype.Equals("Text"))
                    {
                        IWebElement element1 = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                        element1.Click();
                        Thread.Sleep(waittimesmall);
                        element1.SendKeys(smstext);
                        Thread.Sleep(waittimesmall);
                        element1.SendKeys(Keys.Enter);
                        Thread.Sleep(waittimesmall);
                        return "Success";
                    }
                    else
                        return "MOBILE NO. NOT FOUND OR SOMETHING ELSE";
                }
                else
                    return "MOBILE NO. NOT FOUND OR SOMETHING ELSE";
            }
            catch (SqlException SqlEx)
            {
                SqlEx.ToString();
                return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Same steps as SendBulkServiceReminderSms, but the first placeholder is
        /// {MembershipExpiryDate}. It is filled with memshipexpirydate exactly as passed, so the
        /// caller chooses the date format.
        /// </summary>
        public static string SendBulkMembershipReminderSms(string mobno, string custname, string memshipexpirydate, string smsg, string filetype,
        string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS WhatsApp");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                // The date text goes in unchanged; no date parsing or formatting happens here.
                smstext = smsg.Replace("{MembershipExpiryDate}", memshipexpirydate).Replace("{CustomerName}", custname).Replace("{Firm}", firm);

                if (!string.IsNullOrEmpty(mobno))
                {
                    driver.Navigate().GoToUrl(url + mobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    // Only Text sends; any other filetype returns the no-number text without
                    // typing anything.
                    if (filetype.Equals("Text"))
                    {
                        IWebElement element1 = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                        element1.Click();
                        Thread.Sleep(waittimesmall);
                        element1.SendKeys(smstext);
                        Thread.Sleep(waittimesmall);
                        element1.SendKeys(Keys.Enter);
                        Thread.Sleep(waittimesmall);
                        return "Success";
                    }
                    else
                        return "MOBILE NO. NOT FOUND OR SOMETHING ELSE";
                }
                else
                    return "MOBILE NO. NOT FOUND OR SOMETHING ELSE";
            }
            catch (SqlException SqlEx)
            {
                SqlEx.ToString();
                return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Sends a balance message to a supplier or customer. Both {SuppName} and {CustName} are
        /// filled with scname, and {Amount} with remamount. There is no empty-number check, so an
        /// empty mobno opens the bare URL from CALLSMSAPI, and the outcome depends on that page.
        /// </summary>
        public static string SendSuppCustBalSms(string sccode, string scname, string mobno, string remamount, string smsg, string passdefmsgtype, string firm, string session)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType",  passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS WhatsApp");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                // With both names filled from scname, one template serves either party, whichever
                // placeholder it uses.
                smstext = smsg.Replace("{SuppName}", scname).Replace("{CustName}", scname).Replace("{Amount}", remamount).Replace("{Firm}", firm);

                driver.Navigate().GoToUrl(url + mobno);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                // The text goes through the message box located by cssselector and is submitted
                // with Enter.
                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                element.SendKeys(smstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (SqlException SqlEx)
            {
                SqlEx.ToString();
                return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Sends the bill amount message. The text comes from the database, not from smsg:
        /// CALLSMSTEXT returns the active template for SMS Bill Amount and this firm. Nothing is
        /// opened unless both that template and mobNo are non-empty; otherwise the result is
        /// Failed.
        /// </summary>
        public static string SendBillSms(string mobNo, string custName, string billNo, string amount, string smsg, string filetype, string passdefmsgtype, string firm)
        {
            try
            {
                  // First lookup: the template of at most 520 characters, chosen by message type,
                  // SMS type, Active status and firm.
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Bill Amount");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  // A NULL template becomes an empty string through DBNull's ToString, and the
                  // check below treats it as missing.
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(mobNo))
                {
                    // Example: the template "Dear {CustomerName}, bill {Bill/Job/AppointNo} of
                    // {Bill/Job/AppointAmount}" with an empty custName, billNo 42 and amount 150
                    // becomes "Dear Customer, bill 42 of 150".
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", billNo).Replace("{Bill/Job/AppointAmount}", amount).Replace("{Firm}", firm);

                  // The second lookup reuses the closed connection and reopens it. Its API type is
                  // SMS Bill Amount, not SMS WhatsApp, so the bill URL is configured separately
                  // from the bulk one.
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Bill Amount");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + mobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    // The sending steps match the text branch of SendBulkSms.
                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                // A single catch covers database and browser errors alike, and both give Failed.
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Admin copy of the bill amount message. It runs the same two lookups with type SMS Bill
        /// Amount(Admin) and sends to admMobno. The same four placeholders as SendBillSms are
        /// filled, with amount going into {Bill/Job/AppointAmount}.
        /// </summary>
        public static string SendBillAmtAdminSms(string admMobno, string custName, string billNo, string oldAmount, string amount, string smsg, string filetype, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Bill Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admMobno))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", billNo).Replace("{Bill/Job/AppointAmount}", amount).Replace("{Firm}", firm);

                  // The admin URL is looked up under its own API type, matching the template type
                  // above.
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Bill Amount(Admin)");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    // The admin number is appended to the URL exactly as passed.
                    driver.Navigate().GoToUrl(url + admMobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Sends a PDF bill with no text. It looks up the SMS WhatsApp URL, opens the chat,
        /// attaches pdfpath through the document input and clicks send. An empty number returns
        /// Failed before any navigation.
        /// </summary>
        public static string SendProBillSms(string mobNo, string pdfpath, string filetype, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS WhatsApp");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                if (!string.IsNullOrEmpty(mobNo))
                {

                    driver.Navigate().GoToUrl(url + mobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    wait.Until(d => d.FindElement(By.XPath(cssattach))).Click();
                    Thread.Sleep(waittimesmall);
                    // pdfpath has to name an existing local file for the browser to choose it.
                    wait.Until(d => d.FindElement(By.XPath(cssinputdoc))).SendKeys(pdfpath);

                    // Uses the long pause here, where SendBulkSms's Pdf branch uses the normal
                    // one: 5 s instead of 3 s with the default profile.
                    Thread.Sleep(waittimelong);
                    wait.Until(d => d.FindElement(By.XPath(csssend))).Click();
                    Thread.Sleep(waittimeeafterallevent);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Admin message for a changed bill amount, using type SMS Bill Modify Amount(Admin) for
        /// both lookups. The template gets {Bill/Job/AppointOldAmount} from oldbillamt and
        /// {Bill/Job/AppointNewAmount} from gamt, along with the number, customer and firm.
        /// </summary>
        public static string SendBMAmtAdminSms(string admMobNo, string custName, string admbillno, string oldbillamt, string gamt, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Bill Modify Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admMobNo))
                {
                    // Example: bill 7, old 100 and new 120 turn "{Bill/Job/AppointNo}:
                    // {Bill/Job/AppointOldAmount} to {Bill/Job/AppointNewAmount}" into "7: 100 to
                    // 120".
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", admbillno).Replace("{Bill/Job/AppointOldAmount}", oldbillamt).Replace("{Bill/Job/AppointNewAmount}", gamt).Replace("{Firm}", firm);

                    // The URL lookup uses the same modify type as the template lookup.
                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Bill Modify Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admMobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Admin message for a cancelled bill, using type SMS Bill Cancel Amount(Admin); gamt fills
        /// {Bill/Job/AppointCancelAmount}.
        /// </summary>
        public static string SendBCAmtAdminSms(string admMobNo, string custName, string admbillno, string oldbillamt, string gamt, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Bill Cancel Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admMobNo))
                {
                    // Only the number, cancel amount, customer and firm slots are filled; any
                    // other brace placeholder in the template is sent as literal text.
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", admbillno).Replace("{Bill/Job/AppointCancelAmount}", gamt).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Bill Cancel Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admMobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Job counterpart of SendBillSms, using type SMS Job Amount for both lookups; invoiceNo
        /// fills the shared {Bill/Job/AppointNo} slot.
        /// </summary>
        public static string SendJobSms(string mobNo, string custName, string invoiceNo, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Job Amount");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(mobNo))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointAmount}", amount).Replace("{Firm}", firm);

                  // The job URL is configured under SMS Job Amount, separately from the bill and
                  // bulk ones.
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Job Amount");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + mobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (SqlException SqlEx)
            {
                // The separate SqlException catch returns the same plain Failed as the general
                // one.
                SqlEx.ToString();
                return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Admin copy of the job amount message, using type SMS Job Amount(Admin) and sending to
        /// admMobNo.
        /// </summary>
        public static string SendJobAmtAdminSms(string admMobNo, string custName, string invoiceNo, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Job Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admMobNo))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointAmount}", amount).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Job Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admMobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Admin message for a changed job amount, using type SMS Job Modify Amount(Admin); it
        /// fills the old and new amount slots as SendBMAmtAdminSms does.
        /// </summary>
        public static string SendJobMAmtAdminSms(string admMobNo, string custName, string invoiceNo, string oldbillamt, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Job Modify Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admMobNo))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointOldAmount}", oldbillamt).Replace("{Bill/Job/AppointNewAmount}", amount).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Job Modify Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admMobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }

        /// <summary>
        /// Admin message for a cancelled job, using type SMS Job Cancel Amount(Admin); amount fills
        /// the cancel slot.
        /// </summary>
        public static string SendJobCAmtAdminSms(string admmobno, string custName, string invoiceNo, string oldbillamt, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Job Cancel Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admmobno))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointCancelAmount}", amount).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Job Cancel Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admmobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Sends passsmstext, already composed by the caller, unchanged, using the URL for SMS Job
        /// Reference Point. There is no template lookup, no placeholder filling and no empty-number
        /// check.
        /// </summary>
        public static string SendJobRefPntSms(string mobNo, string passsmstext, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Job Reference Point");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                driver.Navigate().GoToUrl(url + mobNo);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                // Sent as given; any braces left in passsmstext appear in the message exactly as
                // typed.
                element.SendKeys(passsmstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Same steps as SendJobRefPntSms, but the URL comes from API type SMS Job Point.
        /// </summary>
        public static string SendJobPntSms(string mobNo, string passsmstext, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Job Point");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                driver.Navigate().GoToUrl(url + mobNo);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                element.SendKeys(passsmstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Sends a package message composed by the caller. Its API type, SMS Package Total/Ser/Bal
        /// Amount, is shared with SendAppointPckgSms, so both open chats through one configured
        /// URL.
        /// </summary>
        public static string SendJobPckgSms(string mobNo, string passsmstext, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                cmd.Parameters.AddWithValue("@APIType", "SMS Package Total/Ser/Bal Amount");
                cmd.Parameters.AddWithValue("@IsEnabled", "1");
                cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
                url = cmd.Parameters["@SMSAPI"].Value.ToString();

                driver.Navigate().GoToUrl(url + mobNo);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                element.SendKeys(passsmstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Appointment counterpart of SendBillSms, using type SMS Appoint Amount for both lookups;
        /// invoiceNo fills {Bill/Job/AppointNo}.
        /// </summary>
        public static string SendAppointSms(string mobNo, string custName, string invoiceNo, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Appoint Amount");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(mobNo))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointAmount}", amount).Replace("{Firm}", firm);

                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Appoint Amount");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + mobNo);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Admin copy of the appointment amount message, using type SMS Appoint Amount(Admin) and
        /// sending to admmobno.
        /// </summary>
        public static string SendAppointAmtAdminSms(string admmobno, string custName, string invoiceNo, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Appoint Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admmobno))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointAmount}", amount).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Appoint Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admmobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Admin message for a changed appointment amount, using type SMS Appoint Modify
        /// Amount(Admin); oldbillamt and amount fill the old and new amount slots.
        /// </summary>
        public static string SendAppointMAmtAdminSms(string admmobno, string custName, string invoiceNo, string oldbillamt, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Appoint Modify Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admmobno))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointOldAmount}", oldbillamt).Replace("{Bill/Job/AppointNewAmount}", amount).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Appoint Modify Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admmobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Admin message for a cancelled appointment, using type SMS Appoint Cancel Amount(Admin);
        /// amount fills {Bill/Job/AppointCancelAmount}.
        /// </summary>
        public static string SendAppointCAmtAdminSms(string admmobno, string custName, string invoiceNo, string oldbillamt, string amount, string smsg, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection(); 
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSTEXT", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@SMSType", "SMS Appoint Cancel Amount(Admin)");
                  cmd.Parameters.AddWithValue("@SMSStatus", "Active");
                  cmd.Parameters.AddWithValue("@SMSFirm", firm);
                  cmd.Parameters.Add("@SMSText", SqlDbType.VarChar, 520);
                  cmd.Parameters["@SMSText"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  smstext = (cmd.Parameters["@SMSText"].Value.ToString());

                if (!string.IsNullOrEmpty(smstext) && !string.IsNullOrEmpty(admmobno))
                {
                    smstext = smstext.Replace("{CustomerName}", string.IsNullOrEmpty(custName) ? "Customer" : custName).
                    Replace("{Bill/Job/AppointNo}", invoiceNo).Replace("{Bill/Job/AppointCancelAmount}", amount).Replace("{Firm}", firm);

                    cmd = new SqlCommand("CALLSMSAPI", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                    cmd.Parameters.AddWithValue("@APIType", "SMS Appoint Cancel Amount(Admin)");
                    cmd.Parameters.AddWithValue("@IsEnabled", "1");
                    cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                    cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                    url = cmd.Parameters["@SMSAPI"].Value.ToString();

                    driver.Navigate().GoToUrl(url + admmobno);
                    Thread.Sleep(waittimelong);
                    Thread.Sleep(waittime);
                    string pageSource = driver.PageSource;
                    Thread.Sleep(waittime);
                    if (pageSource.Contains("Phone number shared via url is invalid"))
                    {
                        return "Invalid Number";
                    }

                    IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                    element.Click();
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(smstext);
                    Thread.Sleep(waittimesmall);
                    element.SendKeys(Keys.Enter);
                    Thread.Sleep(waittimesmall);
                    return "Success";
                }
                else
                    return "Failed";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Sends a caller-composed package message for appointments through the same URL type as
        /// SendJobPckgSms.
        /// </summary>
        public static string SendAppointPckgSms(string mobNo, string passsmstext, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Package Total/Ser/Bal Amount");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                driver.Navigate().GoToUrl(url + mobNo);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                element.SendKeys(passsmstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Sends caller-composed text unchanged, using the URL for SMS Appoint Reference Point,
        /// with no empty-number check.
        /// </summary>
        public static string SendAppointRefPntSms(string mobNo, string passsmstext, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Appoint Reference Point");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                driver.Navigate().GoToUrl(url + mobNo);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                element.SendKeys(passsmstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        /// <summary>
        /// Same steps as SendAppointRefPntSms, but the URL comes from API type SMS Appoint Point.
        /// </summary>
        public static string SendAppointPntSms(string mobNo, string passsmstext, string fileType, string passdefmsgtype, string firm)
        {
            try
            {
                  dlac.CreateConnection();
                  con = new SqlConnection(dlac.SqlCon.ConnectionString);
                  cmd = new SqlCommand("CALLSMSAPI", con);
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.Parameters.AddWithValue("@MessageType", passdefmsgtype);
                  cmd.Parameters.AddWithValue("@APIType", "SMS Appoint Point");
                  cmd.Parameters.AddWithValue("@IsEnabled", "1");
                  cmd.Parameters.Add("@SMSAPI", SqlDbType.VarChar, 1050);
                  cmd.Parameters["@SMSAPI"].Direction = ParameterDirection.Output;
                  con.Open();
                  cmd.ExecuteNonQuery();
                  con.Close();
                  url = cmd.Parameters["@SMSAPI"].Value.ToString();

                driver.Navigate().GoToUrl(url + mobNo);
                Thread.Sleep(waittimelong);
                Thread.Sleep(waittime);
                string pageSource = driver.PageSource;
                Thread.Sleep(waittime);
                if (pageSource.Contains("Phone number shared via url is invalid"))
                {
                    return "Invalid Number";
                }

                IWebElement element = wait.Until(d => d.FindElement(By.XPath(cssselector)));
                element.Click();
                Thread.Sleep(waittimesmall);
                element.SendKeys(passsmstext);
                Thread.Sleep(waittimesmall);
                element.SendKeys(Keys.Enter);
                Thread.Sleep(waittimesmall);
                return "Success";
            }
            catch (Exception Ex)
            {
                Ex.ToString();
                return "Failed";
            }
        }
        // -------------------------------------------------------
        public static bool CheckInternetConnection()
        {
            // Checks reachability by opening a read stream to Google's home page. It returns true
            // if the request succeeds and false on any exception, such as a DNS failure, a timeout
            // or an HTTP error status. The page body is never read, and both the stream and the
            // client are disposed before returning.
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

    }
}
