/*
 * Reads a DPOF order file line by line into a DPOFOrder. Header lines set its date, name and
 * channel, each [JOB] line starts a new DPOFJob, and quantity and image lines fill in the current
 * job. Every value is read by ExtractValue, which keeps the text after the equals sign and
 * converts it to the requested type.
 */
using System;

using System.Linq;



using System.IO;


using System.ComponentModel;

using System.Globalization;



namespace ValnoRa.Base.Libraries

{
    /// <summary>

    /// Parses a DPOF (AUTOPRINT.MRK) file.

    /// </summary>

    /// <remarks>

    /// Reference Standard: http://cipa.jp/std/documents/e/DC-009_E.pdf

    /// </remarks>

    public class DPOFOrderReader

    {

        public DPOFOrder Parse(string file)

        {

            DPOFOrder dpofOrder = new DPOFOrder();



            string[] lines = File.ReadAllLines(file);

            DPOFJob job = null;

            // Keys are matched anywhere in the line and case-insensitively, and because of the
            // else-if order a line is handled by the first key it contains. PRT QTY and IMG SRC
            // lines need an earlier [JOB] line, since job is null until then.
            foreach (string line in lines)

            {

                // Date

                if (line.IndexOf("GEN DTM", StringComparison.OrdinalIgnoreCase) >= 0)

                {

                    // ParseExact throws FormatException unless the value has exactly this
                    // colon-separated form.
                    dpofOrder.Date = DateTime.ParseExact(ExtractValue<string>(line), "yyyy:MM:dd:HH:mm:ss",CultureInfo.InvariantCulture);

                }

                // Operator

                else if (line.IndexOf("USR NAM", StringComparison.OrdinalIgnoreCase) >= 0)

                {

                    dpofOrder.Name = ExtractValue<string>(line);

                }

                // Channel

                else if (line.IndexOf("PRT PCH", StringComparison.OrdinalIgnoreCase) >= 0)

                {

                    dpofOrder.Channel = ExtractValue<string>(line);

                }

                // Job

                else if (line.IndexOf("[JOB]", StringComparison.OrdinalIgnoreCase) >= 0)

                {

                    // A job is added only when the next [JOB] line or the end of the file closes
                    // it.
                    if (job != null)

                    {

                        dpofOrder.Jobs.Add(job);

                    }

                    job = new DPOFJob();

                }

                // Quantity

                else if (line.IndexOf("PRT QTY", StringComparison.OrdinalIgnoreCase) >= 0)

                {

                    job.Quantity = ExtractValue<int>(line);

                }

                // Image

                else if (line.IndexOf("<IMG SRC", StringComparison.OrdinalIgnoreCase) >= 0)

                {

                    // Determine file path

                    string imageSource = ExtractValue<string>(line);

                    string[] pathSeparators = new string[] { "/", "\\" };

                    // Only the first separator found is used, tried in this order; for
                    // ../DCIM/100TEST/P001.JPG the text after the last slash, P001.JPG, is kept.
                    foreach (string separator in pathSeparators)

                    {

                        if (imageSource.Contains(separator))

                        {

                            imageSource = imageSource.Substring(imageSource.LastIndexOf(separator) + 1);

                            break;

                        }

                    }

                    job.ImageSource = imageSource;

                }

            }

            if (job != null)

            {

                dpofOrder.Jobs.Add(job);

            }



            return dpofOrder;

        }



        private T ExtractValue<T>(string line)

        {

            // Get the value of e.g. <DAT DTM = “2006:11:18:12:34:56”>

            // This will get 2006:11:18:12:34:56

            line = line.Replace("<", string.Empty);

            line = line.Replace(">", string.Empty);

            line = line.Replace("\"", string.Empty);

            // Without an equals sign, IndexOf returns -1, so the whole stripped line is used; for
            // <PRT QTY = 002> the value 002 converts to the int 2.
            string value = line.Substring(line.IndexOf("=") + 1).Trim();

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));

            return (T)converter.ConvertFromInvariantString(value);

        }



    }

}
