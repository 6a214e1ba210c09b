using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DKS;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain
{
  /// <summary>
  /// Upgrades stored data in place from an older data version; each block runs only when
  /// currentVersion is below its threshold, so one call can apply many steps in sequence.
  /// </summary>
  public static class UpdateSchemaHelper
  {
      /// <summary>
      /// Steps run in ascending version order and later steps may read values set by earlier ones;
      /// insert a new step at its version, not at the end.
      /// </summary>
      public static void UpdateSchema(Session session, int currentVersion)
      {
          Settings settings = Settings.GetSettings(session);

          if (currentVersion < 12)
          {
              //  Primo upgrade a versione 12 => Aggiorno i prodotti già presenti con IsSystem ora a .IsSystem = false;
              ApplyOnObject<Product>(session, product => product.IsSystem = false);
          }
          // These five products are flagged as system products on every run, not only on upgrade,
          // after the version 12 step has cleared the flag on all products.
          settings.EventCalmeLiondexPrintProduct.IsSystem = true;
          settings.EventContactSheetProduct.IsSystem = true;
          settings.GeneralPrintProduct.IsSystem = true;
          settings.TicketProduct.IsSystem = true;
          settings.IndexPrintProduct.IsSystem = true;

          if (currentVersion < 13)
          {
              //  23/01/2012: stiamo passando dalla slideshow photo search schema con il code InUse allo schema prededinito con il code *.
              //  perciò è greay aggiornare chi va dalla 12 alla 13 settando in automatico il code corretto per lo schema di default.
              var photoSearchSchema = settings.DefaultSlideshowPhotoSearchSchema;
              // The default search schema gets the "*" code only for data older than 13; newer
              // data keeps whatever code was saved.
              photoSearchSchema.Code = "*";
              photoSearchSchema.Name = "Default";
              photoSearchSchema.IsActive = true;
              photoSearchSchema.IsInitialized = true;
          }

          if (currentVersion < 18)
          {
              //  Primo upgrade alla versione 18: setto il nuovo enum EventsColorCorrection email calmelio a CalmelioColorCorrection.Normal
              ApplyOnObject<CalmelioOutputProfile>(session, channel => channel.EventsColorCorrection = CalmelioColorCorrection.Normal);
          }

          if (currentVersion < 19)
          {
              //  Primo upgrade alla versione 19: setto la nuova Proprietà "JpegQuality" a 90, essendo il default precedente
              ApplyOnObject<OutputProfile>(session, channel => channel.JpegQuality = 90);
          }

          if (currentVersion < 21)
          {
              // Imposto le proprietà di default del IxvonoOutputProfile
              ApplyOnObject<IxvonoOutputProfile>(session, x =>
              {
                x.CanSplitBetweenPrinters = true;
                x.CanChangePrinterManually = false;
              });
          }

          if (currentVersion < 22)
          {
              //  Primo upgrade alla versione 22: setto i nuovi parametri del IndexPrint
              settings.IndexPrintEnabled = false;
              settings.IndexPrintHeader = "Index Print";
              settings.IndexPrintLogo = null;
              settings.IndexPrintImageLabel = IndexPrintImageLabel.FileName;
              settings.IndexPrintRows = 5;
              settings.IndexPrintColumns = 6;
              settings.IndexPrintMinNoOfPhotos = 0;
              settings.IndexPrintMaxSizeInMm = 200;
          }

          if (currentVersion < 23)
          {
              //  Primo upgrade alla versione 23: setto la nuova Proprietà "ApplyCropByDefault" a true, essendo il default finora utilizzato.
              ApplyOnObject<Product>(session, x => x.ApplyCropByDefault = true);
          }

          if (currentVersion < 24)
          {
              //  Primo upgrade alla versione 24: setto le nuove Proprietà "FitImageBehaviour" e "FillImageBehaviour" a seconda
              //  delle vecchie proprietà "ApplyWhiteBordersOnImages" e "ApplyCropByDefault", per defaul setto la proprietà
              //  "FillImageBehaviour" a "Crop" mentre "FitImageBehaviour" a "CreateWhiteBorders" soltanto se "ApplyWhiteBordersOnImages" == true.
              ApplyOnObject<OutputProfile>(session, x =>
              {
                  // Only minilab profiles carry the fit and fill behaviours; every other profile
                  // type passes through unchanged.
                  MinilabOutputProfile minilabOutputProfile = x as MinilabOutputProfile;
                  if (minilabOutputProfile != null)
                  {
                      minilabOutputProfile.FillImageBehaviour = FillImageBehaviour.Crop;
                      // Derived from the older flag: ApplyWhiteBordersOnImages true gives
                      // ApplyWhiteBorders, false gives LeaveOriginal; fill is always Crop.
                      minilabOutputProfile.FitImageBehaviour = minilabOutputProfile.ApplyWhiteBordersOnImages ? FitImageBehaviour.ApplyWhiteBorders : FitImageBehaviour.LeaveOriginal;
                  }
              });
          }

          if (currentVersion < 25)
          {
              //  Primo upgrade alla versione 25: Aggiungo le differenziazioni fra LAB e TOP per i prodotti SnapBook.
              ApplyOnObject<SnapBookProduct>(session, x => x.SetDefaultChannelCodes());
          }

          if (currentVersion < 26)
          {
              //  Primo upgrade alla versione 26: Assegno il valore giusto sulla proprietà "HorizontalSpacingBetweenPhotos" dei prodotti
              //  di tipo "PassportPhotoProduct"
              ApplyOnObject<PassportPhotoProduct>(session, x =>
              {
                  // Copies the single old spacing into the new horizontal one, for example
                  // SpacingBetweenPhotos 3 gives HorizontalSpacingBetweenPhotos 3.
                  x.HorizontalSpacingBetweenPhotos = x.SpacingBetweenPhotos;
              });
          }

          if (currentVersion < 27)
          {
              //  Primo upgrade alla versione 27: setto la nuova Proprietà "VerifyRemainingPrints" a true, essendo il default finora utilizzato.
              ApplyOnObject<IxvonoOutputProfile>(session, x => x.VerifyRemainingPrints = true);
          }

          if (currentVersion < 34)
          {
              //  Primo upgrade alla versione 34: ricalcolo le statistiche di PrintedQuantity dipendenti dai cambiamenti in
              //  BoolParameterParent.GetCollectionForConnection
              EventPhotoStats.RecalcPrintedQuantity(session);
          }

          if (currentVersion < 36)
          {
              //  Primo upgrade alla versione 36: aggiorno il QuickBookProduct se ha un numero di foto per pagina pari a 4.
              //  Foto per pagina diventano 9 di default
              ApplyOnObject<QuickBookProduct>(session, product =>
             {
               // Only the old value 4 is replaced; any other per-page count the user chose is left
               // as it is.
               if (product.MaxNumberOfPhotosPerPage == 4)
               {
                   product.MaxNumberOfPhotosPerPage = 9;
               }
             });
          }

          if (currentVersion < 40)
          {
              //  Primo upgrade alla versione 40: aggiorno il StandardProductFrame assegnando una directory name se è null
              ApplyOnObject<StandardProductFrame>(session, product =>
              {
                  // Frames without a directory name get their unique id as the name, so each one
                  // gets a distinct folder; names already set are kept.
                  if (StringUtils.IsNullOrEmpty(product.DirectoryName))
                      product.DirectoryName = product.GlobalUniqueId.ToString();
              });
          }

          if (currentVersion < 41)
          {
              //  Primo upgrade alla versione 41: aggiorno lo Stats aggiungendo il campo RegisteredOn
              ApplyOnObject<Stats>(session, item => item.RegisteredOn = item.CreatedOn);
          }

          // This threshold and the next one repeat earlier values; each block still runs
          // independently whenever the version is below it.
          if (currentVersion < 40)
          {
              //  Primo upgrade alla versione 40: abilito EnableEmbeddedProfile sui profili DKS
              ApplyOnObject<DKSOutputProfile>(session, outputProfile => outputProfile.EnableEmbeddedProfile = true);
          }

          if (currentVersion < 41)
          {
              //  Primo upgrade alla versione 41: aggiungo ai profili Calmelio il volume CALMELIO0604 se mancante
              ApplyOnObject<OutputProfile>(session, obj =>
              {
                  // The collection holds all output profiles, so non-Calmelio ones are filtered out
                  // here.
                  if (obj is CalmelioOutputProfile)
                  {
                      // The name match ignores case, so an existing volume is reused rather than
                      // duplicated, and its name is then normalised to upper case.
                      var volume = obj.Volumes.FirstOrDefault(x => string.Equals(x.Name, "CALMELIO0604", StringComparison.OrdinalIgnoreCase));
                      if (volume == null)
                      {
                          // The new volume is created in the same session, so it is saved together
                          // with the profile.
                          volume = new OutputProfileVolume(session);
                          obj.Volumes.Add(volume);
                      }

                      volume.Name = "CALMELIO0604";
                  }
              });
          }

          if (currentVersion < 42)
          {
              //  Primo upgrade alla versione 42: aggiorno lo Stats aggiungendo il campo RegisteredOn
              ApplyOnObject<Stats>(session, item => item.RegisteredOn = item.CreatedOn);
          }

          if (currentVersion < 51)
          {
              //  Primo upgrade alla versione 51: aggiungo nuovi campi al Settings
              settings.NumberOfDaysBeforeSolnovexOrdersElimination = 10;
          }

          // From here thresholds are date-like numbers; they must stay greater than the earlier
          // small versions so that the comparisons keep working.
          if (currentVersion < 180119)
          {
              //  Primo upgrade alla versione 180119: aggiungo nuovi campi al Settings
              settings.ArchivePassportPhotosOnUsbEnabled = false;
              settings.ArchiveBioPassportPhotosOnUsbEnabled = true;
          }

          if (currentVersion < 180205)
          {
              //  Primo upgrade alla versione 180205: aggiungo nuovi campi al Product
              ApplyOnObject<Product>(session, item => item.IsAvailableInChangeProductList = true);
          }

          // Riaggiornamento dei canali LuminSys
          ApplyOnObject<LuminSysOutputProfile>(session, obj => obj.GenerateChannels(null));

          if (currentVersion < 190114)
          {
              //  Upgrade alla versione 190114: aggiorno il campo ProductPaperType per tutti i prodoptti
              //  skippando se è al valore di default perchè appena creati è meglio
              ApplyOnObject<Product>(session, item =>
              {
                  // Products still holding the default paper type are skipped; the rest move their
                  // value into the text list and switch to Manual.
                  if (item.ProductPaperType != default(ProductPaperType))
                  {
                      item.ProductPaperTypes = item.ProductPaperType.ToString();
                      item.ProductPaperType = ProductPaperType.Manual;
                  }
              });
          }

          if (currentVersion < 190329)
          {
              //'  Primo upgrade alla versione 190329: aggiorno il campo MinNoOfAcceptedPhotos e MaxNoOfAcceptedPhotos del PosterProduct a 1 e 50 rispettivamente solo
              //'  se i valori sono < 2 (per sistemare le installazioni generate con le precedenti "versioni" del PosterProduct) e
              //'   Primo upgrade alla versione 190329: Tema con Border "White" a 0 per sistemare le stesse installazioni 
              ApplyOnObject<PosterProduct>(session, item =>
             {
               // Only values below 2 are corrected, for example Min 0 becomes 1 and Max 1 becomes
               // 50; valid values are kept.
               if (item.MinNoOfAcceptedPhotos < 2)
                   item.MinNoOfAcceptedPhotos = 1;
               if (item.MaxNoOfAcceptedPhotos < 2)
                   item.MaxNoOfAcceptedPhotos = 50;
             });

              ApplyOnObject<QuickBookTheme>(session, item =>
             {
               // A null theme name is treated as empty, so it does not throw and does not match.
               if (string.Equals(item.Name.OrDefault(""), "White", StringComparison.OrdinalIgnoreCase))
                   item.BorderWidth = 0;
             });
          }

          if (currentVersion < 190910)
          {
              //  Upgrade alla versione 190910: aggiorno il campo IsANTSSupported a true
              ApplyOnObject<PassportPhotoProduct>(session, item =>
              {
                  item.IsANTSSupported = true;
                  item.IsUKePassportSupported = true;
              });
          }

          if (currentVersion < 20210622)
          {
              // Only installations set to FNP are reset, and ANTS is switched off with them; other
              // services are kept.
              if (settings.ANTSService == ANTSService.FNP)
              {
                  settings.ANTSService = ANTSService.Undefined;
                  settings.ANTSEnabled = false;
              }
          }

          if (currentVersion < 20240507)
          {
              // Aggiunta di una note pagina di copertina per Book / QuickBook / CorporateBook
              ApplyOnObject<QuickBookProduct>(session, item => item.HasCoverPage = true);
          }

          if (currentVersion < 20250319)
          {
              // This cleanup applies only to the IXVONO print tool product family; other
              // installations keep all products.
              if (DomainGlobal.IsIxvonoPrintToolFamilyProduct)
              {
                  var productTypeToVisibleProductSizes = new Dictionary<Type, List<string>>();
                  productTypeToVisibleProductSizes[typeof(PrintProduct)] = new List<string>
                  {
                      "9.9x10 Duplex",
                      "9.9x15 Duplex",
                      "9.9x20 Duplex",
                      "10x20 Duplex",
                      "13x18 Duplex",
                      "13x20 Duplex",
                      "15x20 Duplex",
                      "20x20 Duplex",
                      "20x25 Duplex",
                      "20x30 Duplex",
                  };
                  productTypeToVisibleProductSizes[typeof(DalvoVikCalendarProduct)] = new List<string>
                  {
                      "20x25 Duplex",
                      "20x30 Duplex",
                  };
                  productTypeToVisibleProductSizes[typeof(SingleSidePhotoCardProduct)] = new List<string>
                  {
                      "9.9x10 Duplex",
                      "9.9x15 Duplex",
                      "9.9x20 Duplex",
                      "13x18 Duplex",
                      "10x20 Duplex",
                      "13x20 Duplex",
                      "15x20 Duplex",
                      "20x20 Duplex",
                  };
                  productTypeToVisibleProductSizes[typeof(DoubleSidePhotoCardProduct)] = new List<string>
                  {
                      "9.9x10 Duplex",
                      "9.9x15 Duplex",
                      "9.9x20 Duplex",
                      "13x18 Duplex",
                      "10x20 Duplex",
                      "13x20 Duplex",
                      "15x20 Duplex",
                      "20x20 Duplex",
                  };

                  // Per tutti i tipologie di prodotto elencati nel dizionario (eccetto per il QuickBookProduct)...
                  foreach (var pair in productTypeToVisibleProductSizes)
                  {
                      // The exact type is compared, so subclasses of the listed types are not
                      // matched by the entry for their base type.
                      ApplyOnObject<Product>(session, item =>
                      {
                          // ... se l'item è di quel tipo ...
                          if (item.GetType() == pair.Key)
                          {
                              // ... e se il channel di default è di tipo duplex/fronte-retro e non è nella lista di quelle visibili ...
                              if (item.DefaultOutputProfileChannel is IxvonoOutputProfileChannel && item.DefaultOutputProfileChannel.IsDuplex && !pair.Value.Contains(item.DefaultOutputProfileChannel.Name))
                              {
                                  // Products are hidden first so that they stay out of view even
                                  // when CanDelete refuses deletion.
                                  item.Visible = false;
                                  item.OrderableObjectVisibility = OrderableObjectVisibility.Hidden;

                                  if (item.CanDelete())
                                      item.Delete();
                              }
                          }
                      });
                  }

                  ApplyOnObject<QuickBookProduct>(session, item =>
                  {
                      // QuickBooks whose name contains "LF Duplex" are kept; every other QuickBook
                      // on a duplex IXVONO channel is hidden and, where allowed, deleted.
                      if (item.Name.OrDefault("").Contains("LF Duplex"))
                          return;
                      else
                      {
                          // ... e se il channel di default è di tipo duplex / fronte-retro ...
                          if (item.DefaultOutputProfileChannel is IxvonoOutputProfileChannel && item.DefaultOutputProfileChannel.IsDuplex)
                          {
                              item.Visible = false;
                              item.OrderableObjectVisibility = OrderableObjectVisibility.Hidden;

                              if (item.CanDelete())
                                  item.Delete();
                          }
                      }
                  });
              }
          }

          // Runs on every call, whatever the version, after all other steps.
          ApplyOnObject<Product>(session, item => item.ApplyReplicationId());
      }

      /// <summary>
      /// The collection is copied to a list first, so an action that deletes items does not change
      /// the sequence being enumerated.
      /// </summary>
      private static void ApplyOnObject<T>(Session session, Action<T> actionOnItem)
      {
          foreach (var item in new XPCollection<T>(session).ToList())
          {
              actionOnItem(item);
          }
      }
  }
}
