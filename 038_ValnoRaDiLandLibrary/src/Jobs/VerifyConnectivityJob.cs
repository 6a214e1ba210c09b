/*
 * Checks connectivity for each given output profile and then for each of its upload profiles.
 * Failures are collected as text messages instead of stopping the job. A failure on an output
 * profile skips that profile's uploads. Each upload failure is caught on its own so the remaining
 * uploads are still checked. The messages are returned in the result.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base.Jobs;
    using Domain;
    using static Base.Lang;

    public class VerifyConnectivityJob : Job
    {
        readonly ICollection<OutputProfile> outputProfiles;

        public VerifyConnectivityJob(params OutputProfile[] outputProfiles)
        {
            // Copies the params array into a list.
            this.outputProfiles = outputProfiles.ToList();
        }
        
        protected override void OnExecute()
        {
            // One step per output profile plus one per upload profile: two profiles with 3 and 1
            // uploads give 2 + 4 = 6.
            var maximum = outputProfiles.Count + outputProfiles.SelectMany(x => x.UploadProfiles).Count();
            var progress = 0;
            VerifyConnectivityJobResult result = new VerifyConnectivityJobResult();

            foreach (OutputProfile outputProfile in outputProfiles)
            {
                ReportProgress(progress++, maximum);
                try
                {
                    // A profile with no uploads is reported, but its own check still runs.
                    if (!outputProfile.ThereAreUploadProfiles())
                    {
                        result.Errors.Add(outputProfile.Name + " => " + LocManager.GetString("S_Texts_NoUploadProfiles"));
                    }
                    // If this throws, the outer catch records the message and none of this
                    // profile's uploads are checked.
                    outputProfile.VerifyConnectivity();
                    foreach (var uploadProfile in outputProfile.UploadProfiles)
                    {
                        CheckStatus(true);
                        try
                        {
                            uploadProfile.VerifyConnectivity();
                            IncrementProgressValue(1);
                        }
                        catch(Exception e)
                        {
                            // Formatted as output profile name, upload name and exception text.
                            result.Errors.Add(uploadProfile.OutputProfile.Name + " => " + uploadProfile.Name + ": " + e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    result.Errors.Add(outputProfile.Name + ": " + e.Message);
                }
            }

            Result = result;
        }
    }

    public class VerifyConnectivityJobResult : JobResult
    {
        public VerifyConnectivityJobResult()
        {
            Errors = new List<string>();
        }

        public ICollection<string> Errors { get; private set; }
    }
}
