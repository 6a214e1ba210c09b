/*
 * On each interval, this compares the labels of ready removable and fixed drives with the stored
 * output-profile volume names, ignoring case. On a match, it asks that volume's output profile for
 * a move-orders job aimed at the drive root. If a job comes back, it raises VolumeFound carrying
 * the profile, the root directory and the job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    public class OutputProfileVolumeFinder : IntervalWorker
    {
        public event EventHandler<OutputProfileVolumeFoundEventArgs> VolumeFound;

        public OutputProfileVolumeFinder(TimeSpan interval)
            : base(interval)
        {
            // Set in the constructor, so the worker runs in a multithreaded apartment from its
            // first invocation.
            ApartmentState = ApartmentState.MTA;
        }

        protected override void OnInvoke()
        {
            using (UnitOfWork session = new UnitOfWork())
            {
                XPCollection<OutputProfileVolume> outputProfileVolumes = new XPCollection<OutputProfileVolume>(session);

                // With no volumes defined, drives are not even enumerated.
                if (outputProfileVolumes.Count > 0)
                {
                    // Drives form the outer loop and the first matching volume ends the inner
                    // loop, so each drive raises at most one event. For example, volumes named
                    // BACKUP and Backup both match a drive labelled backup, but only the one that
                    // comes first in the collection is used.
                    foreach (DriveInfo drive in GetCandidateDrives())
                    {
                        foreach (OutputProfileVolume outputProfileVolume in outputProfileVolumes)
                        {
                            if (outputProfileVolume.Name.Equals(drive.VolumeLabel, StringComparison.OrdinalIgnoreCase))
                            {
                                // drive.Name is the root path, such as E:\, and it becomes the
                                // event's directory.
                                Job job = outputProfileVolume.OutputProfile.GetMoveOrdersJob(drive.Name);
                                // A null job ends the check of this drive without raising an
                                // event; later volumes are not tried.
                                if (job == null) break;
                                OnVolumeFound(outputProfileVolume.OutputProfile, drive.Name, job);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only ready drives of removable or fixed type are requested from IOUtils.GetReadyDrives.
        /// </summary>
        private IEnumerable<DriveInfo> GetCandidateDrives()
        {
            foreach (DriveInfo drive in IOUtils.GetReadyDrives(DriveType.Removable, DriveType.Fixed))
            {
                // Vengono ritornati solo i drive nominati, per efficienza. I rimanenti non verrebbero
                // comunque processati, con un certo spreco di risorse
                if (!String.IsNullOrEmpty(drive.VolumeLabel)) yield return drive;
            }
        }

        private void OnVolumeFound(OutputProfile outputProfile, string directoryFullName, Job job)
        {
            DelegateUtils.Invoke(VolumeFound, this, new OutputProfileVolumeFoundEventArgs(outputProfile, directoryFullName, job));
        }
    }

    /// <summary>
    /// Payload of VolumeFound; all three properties are set only in the constructor.
    /// </summary>
    public class OutputProfileVolumeFoundEventArgs : EventArgs
    {
        public OutputProfileVolumeFoundEventArgs(OutputProfile outputProfile, string directoryFullName, Job job)
        {
            OutputProfile = outputProfile;
            // The root path is wrapped once here, so every handler receives the same
            // DirectoryInfoEx instance.
            Directory = new DirectoryInfoEx(directoryFullName, false);
            Job = job;
        }

        public DirectoryInfoEx Directory
        {
            get;
            private set;
        }

        public Job Job
        {
            get;
            private set;
        }

        public OutputProfile OutputProfile
        {
            get;
            private set;
        }
    }
}
