/*
 * Supports Stripe payments in three ways: it lists the accepted currencies with their minimum
 * charge amounts, launches external payment executables from the application's Tools folder, and
 * maps Stripe error codes to translation keys. Each launch writes an XML file holding an empty
 * Data element to a temporary location and passes its quoted path as the only argument. The child
 * process runs hidden, with standard input and output redirected so the caller can exchange data
 * with it. When the executable is missing, no process starts and null is returned.
 */
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ValnoRa.DiLand.OrderCreation.Helpers
{
    public static class StripeHelper
    {
        /// <summary>
        /// Describes one currency: its lowercase code, the smallest amount that can be charged in
        /// whole currency units, and a flag for amounts that have no decimal part.
        /// </summary>
        public class StripeCurrency
        {
            public string Code { get; set; }
            public bool IsZeroDecimal { get; set; }
            public decimal MinAmount { get; set; }

            /// <summary>
            /// Shows the code with its minimum, for example "usd (0.50)" or "jpy (50)".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} ({1})", Code, MinAmount);
            }
        }

        public class StripeProcessParams
        {
            
        }

        /// <summary>
        /// Only jpy sets IsZeroDecimal; every other entry keeps the default false. Minimums follow
        /// each currency's unit value, for example huf 175.00 against usd 0.50.
        /// </summary>
        public static readonly List<StripeCurrency> Currencies = new List<StripeCurrency>
            {
                new StripeCurrency {Code = "usd", MinAmount = 0.50M},
                new StripeCurrency {Code = "aed", MinAmount = 2.00M},
                new StripeCurrency {Code = "aud", MinAmount = 0.50M},
                new StripeCurrency {Code = "bgn", MinAmount = 1.00M},
                new StripeCurrency {Code = "brl", MinAmount = 0.50M},
                new StripeCurrency {Code = "cad", MinAmount = 0.50M},
                new StripeCurrency {Code = "chf", MinAmount = 0.50M},
                new StripeCurrency {Code = "czk", MinAmount = 15.00M},
                new StripeCurrency {Code = "dkk", MinAmount = 2.50M},
                new StripeCurrency {Code = "eur", MinAmount = 0.50M},
                new StripeCurrency {Code = "gbp", MinAmount = 0.30M},
                new StripeCurrency {Code = "hkd", MinAmount = 4.00M},
                new StripeCurrency {Code = "huf", MinAmount = 175.00M},
                new StripeCurrency {Code = "inr", MinAmount = 0.50M},
                new StripeCurrency {Code = "jpy", MinAmount = 50, IsZeroDecimal = true},
                new StripeCurrency {Code = "mxn", MinAmount = 10M},
                new StripeCurrency {Code = "myr", MinAmount = 2M},
                new StripeCurrency {Code = "nok", MinAmount = 3.00M},
                new StripeCurrency {Code = "nzd", MinAmount = 0.50M},
                new StripeCurrency {Code = "pln", MinAmount = 2.00M},
                new StripeCurrency {Code = "ron", MinAmount = 2.00M},
                new StripeCurrency {Code = "sek", MinAmount = 3.00M},
                new StripeCurrency {Code = "sgd", MinAmount = 0.50M}
            };

        public static Process CreateStripeProcess(StripeProcessParams pp)
        {
            var settings = Settings.GetSettings();

            // The TemporaryContext supplies the file that carries data to the child process.
            TemporaryContext tc = new TemporaryContext();
            FileInfoEx file = tc.GetFile();

            // The file holds only an empty Data root, so the child receives a well-formed XML
            // document with no content.
            XElement jj = new XElement("Data");
            jj.Save(file.FullName, SaveOptions.None);

            // The path is resolved against the application base directory, not the current
            // directory, so the lookup does not depend on where the app was started.
            string toolsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools");
            string appPath = Path.Combine(toolsPath, "Stripe", "StripePayment.ConsoleApplication.exe");

            if (System.IO.File.Exists(appPath))
            {
                var pi = new ProcessStartInfo(appPath);
                // UseShellExecute must be false for stream redirection; once output is redirected,
                // the caller must read it, or the child can block on a full pipe.
                pi.UseShellExecute = false;
                pi.CreateNoWindow = true;
                pi.RedirectStandardInput = true;
                pi.RedirectStandardOutput = true;
                pi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                // Quotes keep a path with spaces from being split into several arguments.
                pi.Arguments = "\"" + file.FullName + "\"";
                return System.Diagnostics.Process.Start(pi);
            }
            return null;
        }

        /// <summary>
        /// Follows the same launch sequence as CreateStripeProcess, but starts the terminal
        /// executable from its own Tools subfolder.
        /// </summary>
        public static Process CreateStripeTerminalProcess(StripeProcessParams pp)
        {
            var settings = Settings.GetSettings();

            TemporaryContext tc = new TemporaryContext();
            FileInfoEx file = tc.GetFile();

            XElement jj = new XElement("Data");
            jj.Save(file.FullName, SaveOptions.None);

            string toolsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools");
            string appPath = Path.Combine(toolsPath, "StripeTerminal", "StripePayment.Terminal.exe");

            if (System.IO.File.Exists(appPath))
            {
                var pi = new ProcessStartInfo(appPath);
                pi.UseShellExecute = false;
                pi.CreateNoWindow = true;
                pi.RedirectStandardInput = true;
                pi.RedirectStandardOutput = true;
                pi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                pi.Arguments = "\"" + file.FullName + "\"";
                return System.Diagnostics.Process.Start(pi);
            }
            return null;
        }

        public static string GetTranslationKeyFromErrorCode(string stripeErrorCode)
        {
            string output;
            try
            {
                // Splits the code on underscores and title-cases each part, so "card_declined"
                // becomes "S_Texts_Stripe_Error_CardDeclined".
                output = "S_Texts_Stripe_Error_" + string.Concat(stripeErrorCode.Split('_').Select(CultureInfo.InvariantCulture.TextInfo.ToTitleCase));
            }
            catch (Exception)
            {
                // A null code throws inside Split and lands here, so the output is then the null
                // input itself.
                output = stripeErrorCode;
            }

            return output;
        }
    }
}
