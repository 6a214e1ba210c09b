/*
 * Reassigns the default output profile channel of each automatic product within one unit of work,
 * with subclasses deciding which channel to store. The base job loads the auto products and skips
 * those in fixed channel mode or without a precomputed automatic channel. For each remaining
 * product it stores whatever the subclass returns, and an exception on one product is logged
 * before the loop moves on. The reset variant copies the automatic channel as it is. The set
 * variant looks for the nearest channel on an output profile that handles the product's profile
 * type, and falls back to the automatic channel when none is found.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Attività per la generazione automatica del canale di default per un articolo in funzione della modalità dello stesso e del canale automatico precalcolato
    /// </summary>
    public abstract class SetupDefaultOutputProfileChannelsOnAutoProductsJob : UnitOfWorkJob
    {
        /// <summary>
        /// Called only for products that are not in fixed mode and have a non-null automatic
        /// channel; whatever it returns becomes the product's default channel.
        /// </summary>
        protected abstract OutputProfileChannel GetDefaultOutputProfileChannel(Product product);

        public SetupDefaultOutputProfileChannelsOnAutoProductsJob()
        {
            Logger = ValnoRa.Base.Logging.LogManager.GetLogger(this);
        }

        public override bool CancellationSupported
        {
            get
            {
                return false;
            }
        }

        public override bool ProgressSupported
        {
            get
            {
                return false;
            }
        }

        protected override void ExecuteIntoUnitOfWork(DevExpress.Xpo.UnitOfWork uow)
        {
            var products = DomainHelper.GetAutoProducts(uow);
            foreach (var product in products)
            {
                try
                {
                    if (product.OutputProfileChannelMode == ProductOutputProfileChannelMode.Fixed) continue; // Task #8492: ho chiesto a un cliente e non e' una feature valida 
                    // This check means subclasses never receive a null automatic channel, which
                    // the set variant reads the Name of when logging.
                    if (product.AutoOutputProfileChannel == null) continue;

                    product.DefaultOutputProfileChannel = GetDefaultOutputProfileChannel(product);
                }
                catch (Exception ex)
                {
                    // The error is logged per product, so one failing product does not stop the
                    // rest of the batch.
                    Logger.Error(ex);
                }
            }
        }
    }

    public class ResetDefaultOutputProfileChannelsOnAutoProductsJob : SetupDefaultOutputProfileChannelsOnAutoProductsJob
    {
        protected override OutputProfileChannel GetDefaultOutputProfileChannel(Product product)
        {
            return product.AutoOutputProfileChannel;
        }
    }

    public class SetDefaultOutputProfileChannelsOnAutoProductsJob : SetupDefaultOutputProfileChannelsOnAutoProductsJob
    {
        protected override OutputProfileChannel GetDefaultOutputProfileChannel(Product product)
        {
            var candidateChannelToUse = GetChannelToUseOrNull(product.UnitOfWork, product.AutoOutputProfileChannel, product.OutputProfileType);
            if (candidateChannelToUse != null) return candidateChannelToUse;
            return product.AutoOutputProfileChannel;
        }

        private OutputProfileChannel GetChannelToUseOrNull(Session session, OutputProfileChannel autoChannel, OutputProfileType outputProfileType)
        {
            // Profiles are visited in ascending order of type priority, so the first profile that
            // supports the type and yields a nearby channel wins, and the search stops there.
            List<OutputProfile> outputProfiles = DomainHelper.GetOutputProfiles(session).OrderBy(x => x.GetOutputProfileTypePriority()).ToList();
            foreach (var outputProfile in outputProfiles)
            {
                foreach (var targetOutputProfileType in outputProfile.GetOutputProfileTypes())
                {
                    if (targetOutputProfileType == outputProfileType)
                    {
                        OutputProfileChannel nearestChannelOrNull = outputProfile.FindNearestChannelOrNull(autoChannel, true, 8d);
                        if (nearestChannelOrNull != null)
                        {
                            Logger.Info("Set", Base.Logging.LogParams.Add("Auto", autoChannel.Name).And("Result", nearestChannelOrNull.Name));
                            return nearestChannelOrNull;
                        };
                    };
                };
            };
            Logger.Info("Unset", Base.Logging.LogParams.Add("Auto", autoChannel.Name));
            return null;
        }
    }
}
