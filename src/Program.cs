/*
 * Repeatedly downloads the page at the configured URL, hashes its text with SHA-512 and compares
 * that hash to one kept in user settings. When the two differ, it opens the page through the
 * shell. Main starts each download asynchronously and polls a flag that the completion handler
 * sets after it stores the error or the new hash. The stored hash is read lazily through lastHash
 * and written back to settings on every assignment, so it survives restarts.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;

namespace CheckPageChanged
{
    class Program
    {
        static SHA512 sha512o = SHA512.Create();
        /// <summary>
        /// The hash is taken over the page text encoded with this code page, not over the raw
        /// response bytes.
        /// </summary>
        static Encoding strEncoder = CodePagesEncodingProvider.Instance.GetEncoding("windows-1250");
        /// <summary>
        /// Set by the completion handler; Main polls it once a second to wait for the download.
        /// </summary>
        static bool downloadFinished;
        static String lastString;
        static Exception lastException;
        static byte[] currentHash;

        static void Main(string[] args)
        {
            Console.WriteLine();
            Console.WriteLine("CheckPageChanged ver {0}, Pat Example (c) 2013",
                Assembly.GetExecutingAssembly().GetName().Version.ToString(2));
            Console.WriteLine("Checking: {0}",
                Properties.Settings.Default.url2test);

            WebClient wc = new WebClient();
            Uri urltotest = new Uri(Properties.Settings.Default.url2test);

            wc.DownloadStringCompleted += wc_DownloadStringCompleted;

            while(true)
            {
                Console.WriteLine();
                Console.Write("Download started ({0})..", DateTime.Now);
                // Reset before each start so that the poll loop waits for this download and an
                // earlier error is not reported again.
                downloadFinished = false;
                lastException = null;
                wc.DownloadStringAsync(urltotest);

                while (downloadFinished == false)
                {
                    Console.Write(".");
                    Thread.Sleep(1000);
                }

                if (lastException != null)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Error ocured: {0}", lastException);
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine("Please press enter to continue...");
                    Console.ReadLine();
                }
                else
                {
                    // On the first successful pass with no stored hash, the current hash becomes
                    // the baseline, so no change is reported.
                    if (lastHash == null && currentHash != null)
                        lastHash = currentHash;

                    if (lastHash != null && 
                        currentHash != null && 
                        !currentHash.SequenceEqual(lastHash))
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("Page changed!!!!");
                        // UseShellExecute lets the URL open in the system's default handler
                        // instead of being run as a program.
                        Process.Start(new ProcessStartInfo(Properties.Settings.Default.url2test) { UseShellExecute = true });
                        Console.WriteLine();
                        Console.ForegroundColor = ConsoleColor.Gray;
                        Console.WriteLine("Please press enter to continue...");
                        Console.ReadLine();
                        // Stored only after the user confirms, which also saves it to settings, so
                        // the same change is not reported again.
                        lastHash = currentHash;
                    }
                }

                Console.WriteLine();
                Console.ForegroundColor = ConsoleColor.Gray;
                Console.WriteLine("Now waiting for {0} seconds... Press CTRL+C to exit.", 
                    Properties.Settings.Default.waitTimeInSeconds);
                // With the default of 3600 seconds this sleeps 3,600,000 ms, which is one hour.
                Thread.Sleep(Properties.Settings.Default.waitTimeInSeconds * 1000);
            }
        }

        static bool lastHash_readFromConfig;
        static byte[] lastHash_internal_do_not_change;
        static byte[] lastHash 
        {
            get
            {
                // Reads the Base64 setting only once; an empty or whitespace setting means there
                // is no baseline yet.
                if(!lastHash_readFromConfig)
                {
                    lastHash_internal_do_not_change = 
                        String.IsNullOrWhiteSpace(Properties.Settings.Default.lastHash_internal_do_not_change) ? 
                        null : 
                        Convert.FromBase64String(Properties.Settings.Default.lastHash_internal_do_not_change);

                    lastHash_readFromConfig = true;
                }

                return lastHash_internal_do_not_change;
            }
            set 
            {
                // Marks the value as loaded, so a later get returns this value without rereading
                // settings.
                lastHash_readFromConfig = true;
                lastHash_internal_do_not_change = value;
                Properties.Settings.Default.lastHash_internal_do_not_change = 
                    Convert.ToBase64String(lastHash_internal_do_not_change);
                Properties.Settings.Default.Save();
            }
        }

        static void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lastException = e.Error;
            if (e.Error == null)
            {
                lastString = e.Result;
                // Only a successful result replaces currentHash; on error the previous hash stays,
                // but Main skips the comparison.
                currentHash = sha512o.ComputeHash(strEncoder.GetBytes(lastString));
            }
            downloadFinished = true;
        }
    }
}
