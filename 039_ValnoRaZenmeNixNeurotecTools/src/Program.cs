/*
 * Runs a line-based command loop over standard input and output. Each input line is parsed as an
 * XML element, and its attributes are copied into a string dictionary. The Command attribute picks
 * a handler, which reads that dictionary and writes its results into a second one. The results go
 * back as attributes of one Data element on one output line. Licensing commands call NLicense
 * directly. Detect sets up a Bio instance by reflection, starts detection, then blocks on a shared
 * event until WhenBioTaskDone has filled the shared result dictionary.
 */
using System;
using System.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using Neurotec.Licensing;
using ValnoRa.ZenmeNix.BioTools;

namespace ValnoRa.ZenmeNix.NeurotecTools
{
    using Bio = ValnoRa.ZenmeNix.BioTools.Bio; // ValnoRa.Bio, built beside it, would hide the name
    public static class Program
    {
        /// <summary>
        /// Detect resets this before each detection and waits on it. WhenBioTaskDone sets it once
        /// every result key is stored.
        /// </summary>
        static ManualResetEvent taskDoneEvent = new ManualResetEvent(false);
        /// <summary>
        /// Written by WhenBioTaskDone and copied into the reply by Detect. It is cleared only
        /// before the first detection, so a retry overwrites keys instead of starting empty.
        /// </summary>
        static Dictionary<string, object> taskDoneResult = new Dictionary<string, object>();

        [STAThread]
        public static void Main(string[] args)
        {
            while (true)
            {
                XElement ppIn = XElement.Parse(Console.ReadLine());
                Dictionary<string, object> ppOut = new Dictionary<string, object>();
                // Every attribute, Command included, arrives as a string, so handlers cast entries
                // and convert them themselves.
                foreach (XAttribute attribute in ppIn.Attributes())
                {
                    ppOut[attribute.Name.ToString()] = attribute.Value;
                }
                Dictionary<string, object> ppResult = new Dictionary<string, object>();
                // SetAttributeValue adds no attribute for a null value, so the Exception attribute
                // appears only when a handler threw.
                ppResult["Exception"] = null;

                try
                {
                    // An unrecognised command matches no case and is answered with an empty Data
                    // element. Exit returns without writing any reply.
                    switch (ppIn.Attribute("Command").Value)
                    {
                        case "DeactivateOnline":
                            DeactivateOnline(ppOut, ppResult);
                            break;
                        case "ActivateOnline":
                            ActivateOnline(ppOut, ppResult);
                            break;
                        case "Detect":
                            Detect(ppOut, ppResult);
                            break;
                        case "VerifyLicense":
                            VerifyLicense(ppOut, ppResult);
                            break;
						case "GenerateDeactivationIdForLicense":
                            GenerateDeactivationIdForLicense(ppOut, ppResult);
                            break;
						case "GenerateId":
                            GenerateId(ppOut, ppResult);
                            break;
                        case "Exit":
                            return;
                    }

                }
                catch (Exception ex)
                {
                    ppResult["Exception"] = ex.ToString();
                }

                var x = new XElement("Data");
                foreach (KeyValuePair<string, object> res in ppResult)
                {
                    x.SetAttributeValue(res.Key, res.Value);
                }
                Console.WriteLine(x.ToString());
            }
        }

        private static void ActivateOnline(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            // Online activation takes the id generated from the serial number, and the returned
            // license text is sent back under License.
            var id = NLicense.GenerateId((string)ppIn["SerialNumber"]);
            var lic = NLicense.ActivateOnline(id);
            ppOut["License"] = lic;
        }
        private static void DeactivateOnline(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            NLicense.DeactivateOnline((string)ppIn["License"]);
        }

        private static void Detect(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            // The boolean result is ignored here, unlike in VerifyLicense.
            Bio.ObtainComponents(false);
            Bio bio = new Bio();
            var bioType = bio.GetType();
            foreach (var pp in ppIn)
            {
                // An input key that names a writable public Bio property is converted with that
                // property type's TypeConverter from invariant text. For example,
                // FacesMaximalYaw="30" becomes 30 if the property is numeric. Other keys, such as
                // Command, change nothing unless Bio has a property of that name.
                PropertyInfo prop = bioType.GetProperty(pp.Key);
                if (prop != null && prop.CanWrite && ppIn.ContainsKey(prop.Name))
                {
                    var t = TypeDescriptor.GetConverter(prop.PropertyType);
                    prop.SetValue(bio, t.ConvertFromInvariantString((string)ppIn[prop.Name]));
                }
            }

            bio.TaskDone += WhenBioTaskDone;
            // Resetting before Detect means WaitOne waits for this run's TaskDone, not an earlier
            // signal. There is no timeout.
            taskDoneEvent.Reset();
            var imageFileName = (string)ppIn["PathIn"];
            taskDoneResult.Clear();
            bio.Detect((string)ppIn["PathIn"]);
            taskDoneEvent.WaitOne();
            var res = taskDoneResult["TaskResult"] as TaskResult;
            if (res != null)
            {
                // On BadObject, detection runs once more with the yaw limit at 45. The second
                // run's keys overwrite the first run's in taskDoneResult.
                if (res.TaskStatus == BiometricStatus.BadObject)
                {
                    bio.FacesMaximalYaw = 45f;
                    taskDoneEvent.Reset();
                    bio.Detect(imageFileName);
                    taskDoneEvent.WaitOne();
                }
            }

            foreach (var prop in taskDoneResult)
            {
                ppOut[prop.Key] = prop.Value;
            }
        }

        private static void GenerateDeactivationIdForLicense(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            var id = NLicense.GenerateDeactivationIdForLicense((string)ppIn["License"]);
            ppOut["Id"] = id;
        }

        private static void GenerateId(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            var id = NLicense.GenerateId((string)ppIn["SerialNumber"]);
            ppOut["Id"] = id;
        }

        private static void VerifyLicense(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            bool bRes;
            try
            {
                // A failure to obtain components is reported as Licensed=false, with the exception
                // text under its own key.
                bRes = Bio.ObtainComponents(false);
            }
            catch (Exception ex)
            {
                bRes = false;
                ppOut["ObtainComponentsException"] = ex.ToString();
            }

            ppOut["Licensed"] = bRes;
        }

        private static void WhenBioTaskDone(object sender, TaskDoneEventArgs e)
        {
            // The TaskResult object is stored for Detect's status check and is also copied into
            // the reply.
            taskDoneResult["TaskResult"] = e.TaskResult;
            var t = e.TaskResult.GetType();
            // Every IcaoWarnings member is first set false, then the listed ones true. So the
            // reply always carries one Icao flag for each enum member.
            foreach (IcaoWarnings w in Enum.GetValues(typeof(IcaoWarnings)))
            {
                taskDoneResult["Icao" + w.ToString()] = false;
            }
            if (e.TaskResult.IcaoWarnings != null)
            {
                foreach (IcaoWarnings w in e.TaskResult.IcaoWarnings)
                {
                    taskDoneResult["Icao" + w.ToString()] = true;
                }
            }
            foreach (PropertyInfo prop in t.GetProperties())
            {
                if (prop.CanRead)
                {
                    var objValue = prop.GetValue(e.TaskResult, null);
                    // Null values and collections are skipped. Everything else becomes invariant
                    // text through the property type's converter.
                    if (objValue is ICollection || objValue == null)
                        continue;

                    var conv = TypeDescriptor.GetConverter(prop.PropertyType);
                    taskDoneResult[prop.Name] = conv.ConvertToInvariantString(objValue);
                }
            }

            // The event is set last, so Detect resumes only after all keys are written.
            taskDoneEvent.Set();
        }
    }
}
