/*
 * Binds the command names of the photo-editing view to the actions they run, by filling a
 * CommandRegistry passed in by the caller. Each entry maps a string either to a method of the view
 * or to a lambda that calls one of a few shared helpers with fixed arguments.
 * ExecuteOnSelectedPhotos runs a per-PhotoItem action, EnqueueCommand steps an ImageEffect by +1
 * or -1, ToggleCommand toggles an effect, ChangePreviewMode switches the preview mode, and
 * CheckMenuVisibilitiesAndOpenContextMenu opens a button's menu. No command action runs during
 * registration; each runs only when the registry invokes its name, so the entries can be
 * registered in any order.
 */
using System;
using System.Windows;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {

    public partial class EditPhotosView {
        /// <summary>
        /// The string given to Register is the only link between a caller and its action. Renaming
        /// a string here changes the name callers must use, while the method or lambda behind it
        /// stays the same.
        /// </summary>
        private void RegisterCommands(CommandRegistry r) {
            // mic is used as it stands. SelectNone calls UnselectAll, so the command name and the
            // method it reaches differ.
            r.Register("SelectAll", () => mic.SelectAll());
            r.Register("SelectNone", () => mic.UnselectAll());
            r.Register("ZoomIn", ZoomIn);
            r.Register("ZoomOut", ZoomOut);
            r.Register("ReloadChangesFromHistory", ReloadChangesFromHistory);
            // ChangeEffects and SwitchToEdit further down both call SwitchToEdit(SwitchType.Edit),
            // so the two names run the same action.
            r.Register("ChangeEffects", () => SwitchToEdit(SwitchType.Edit));
            r.Register("ToggleFreeCrop", ToggleFreeCrop);
            r.Register("DoNotApplyCrop", DoNotApplyCrop);
            r.Register("DoNotApplyCropForAll", DoNotApplyCropForAll);
            // ApplyCrop sets the flag to true on the selected photos only. ApplyCropForAll and
            // both DoNotApply variants are separate view methods, not per-photo lambdas.
            r.Register("ApplyCrop", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.ApplyCrop = true));
            r.Register("ApplyCropForAll", ApplyCropForAll);
            r.Register("OpenChangeAllPhotosButtonContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(ChangeAllPhotosButton));
            r.Register("OpenIxvonoQuickLabChangeAllPhotosButtonContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(IxvonoQuickLabChangeAllPhotosButton));
            r.Register("ShowDoublePhotoControl", ShowDoublePhotoControl);
            // Each crop-move command runs one step of movement on every selected PhotoItem per
            // invocation. Three MoveCropToUp calls make three MoveCropToUp calls per selected
            // photo.
            r.Register("MoveCropToUp", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.MoveCropToUp()));
            r.Register("MoveCropToDown", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.MoveCropToDown()));
            r.Register("MoveCropToLeft", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.MoveCropToLeft()));
            r.Register("MoveCropToRight", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.MoveCropToRight()));
            r.Register("IncrementCropSize", IncrementCropSize);
            // DecrementCropSize works by calling ZoomIn on each selected PhotoItem.
            // IncrementCropSize is a view method instead, so changes to one side of the crop size
            // do not affect the other.
            r.Register("DecrementCropSize", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.ZoomIn()));
            // The margin steps are applied per selected photo, the same way as the crop moves
            // above.
            r.Register("IncrementPercMargin", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.IncrementPercMargin()));
            r.Register("DecrementPercMargin", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.DecrementPercMargin()));
            r.Register("RotateCrop", () => ExecuteOnSelectedPhotos((PhotoItem p) => p.RotateCrop()));
            r.Register("EnterCrop", EnterCrop);
            r.Register("LeaveCrop", LeaveCrop);
            r.Register("OptimizeSelectedPhotos", OptimizeSelectedPhotos);
            // SwitchToDefaultCropOrPreview maps to PhotoPreviewMode.Auto. SwitchToPreview and
            // SwitchToFrames both map to PhotoPreviewMode.DefaultCrop, so those two names give the
            // same mode.
            r.Register("SwitchToDefaultCropOrPreview", () => ChangePreviewMode(PhotoPreviewMode.Auto));
            r.Register("SwitchToCrop", () => ChangePreviewMode(PhotoPreviewMode.Crop));
            r.Register("SwitchToPreview", () => ChangePreviewMode(PhotoPreviewMode.DefaultCrop));
            r.Register("SwitchToFrames", () => ChangePreviewMode(PhotoPreviewMode.DefaultCrop));
            r.Register("SwitchToTilt", () => ChangePreviewMode(PhotoPreviewMode.Tilt));
            r.Register("SwitchToRedEye", () => ChangePreviewMode(PhotoPreviewMode.RedEyeCorrection));
            r.Register("IncrementQuantity", IncrementQuantity);
            r.Register("DecrementQuantity", DecrementQuantity);
            r.Register("IncrementAllQuantity", IncrementAllQuantity);
            r.Register("DecrementAllQuantity", DecrementAllQuantity);
            r.Register("AddText", AddText);
            r.Register("AddDateStamp", AddDateStamp);
            r.Register("AddDateStampToAll", AddDateStampToAll);
            r.Register("AddOrChangeSingleText", AddOrChangeSingleText);
            r.Register("EditText", EditText);
            // Each paper command passes a fixed PaperType to ChangePaperType, one name per member
            // used: Glossy, Matte and Luster.
            r.Register("ApplyGlossyPaperType", () => ChangePaperType(PaperType.Glossy));
            r.Register("ApplyMattePaperType", () => ChangePaperType(PaperType.Matte));
            r.Register("ApplyLusterPaperType", () => ChangePaperType(PaperType.Luster));
            r.Register("SetDefaultCrop", SetDefaultCrop);
            r.Register("ResetDefaultCrop", ResetDefaultCrop);
            r.Register("DryLabDeleteOrder", DryLabDeleteOrder);
            // Both DryLab entries go through ConfirmDryLabOrder. The flag is false for saving only
            // and true for saving and then processing.
            r.Register("DryLabSaveOrder", () => ConfirmDryLabOrder(false));
            r.Register("DryLabSaveAndProcessOrder", () => ConfirmDryLabOrder(true));
            r.Register("MoveToFirstPhoto", MoveToFirstPhoto);
            r.Register("MoveToLastPhoto", MoveToLastPhoto);
            // Next and previous pass a relative offset of +1 or -1 to MoveToPhoto. First and last
            // are separate methods and take no offset.
            r.Register("MoveToNextPhoto", () => MoveToPhoto(1));
            r.Register("MoveToPrevPhoto", () => MoveToPhoto(-1));
            r.Register("RemoveFromOrder", RemoveFromOrder);
            // RotateLeft passes 270 rather than -90, so Rotate only receives 90 or 270 from here.
            // 270 is 360 - 90, three quarter turns in the direction of RotateRight's single one.
            r.Register("RotateLeft", () => Rotate(270));
            r.Register("RotateRight", () => Rotate(90));
            r.Register("ClonePhoto", ClonePhotos);
            // The four AddPhotosFrom entries differ only in the AddPhotosMode they pass to
            // AddProducts. The plain AddPhotos command is a separate method.
            r.Register("AddPhotosFromCurrentSource", () => AddProducts(AddPhotosMode.CurrentPhotoSource));
            r.Register("AddPhotosFromNewSource", () => AddProducts(AddPhotosMode.NewPhotoSource));
            r.Register("AddPhotosFromNewEvent", () => AddProducts(AddPhotosMode.NewEvent));
            r.Register("AddPhotosFromNewSocialNetworkAlbum", () => AddProducts(AddPhotosMode.NewSocialNetworkAlbum));
            r.Register("AddPhotos", AddPhotos);
            // Each menu command passes the button whose context menu should open. CloseContextMenu
            // takes no argument and goes through CloseContextMenus.
            r.Register("OpenAddPhotosContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(AddPhotosButton));
            r.Register("OpenDebugButtonContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(DebugButton));
            r.Register("CloseContextMenu", CloseContextMenus);
            // The adjustable effects follow one pattern: the Increment name enqueues +1 and the
            // Decrement name enqueues -1 for the same ImageEffect, one call per invocation. For
            // example, IncrementR pressed twice makes two EnqueueCommand(Red, 1) calls.
            r.Register("IncrementR", () => EnqueueCommand(ImageEffect.Red, 1));
            r.Register("DecrementR", () => EnqueueCommand(ImageEffect.Red, -1));
            r.Register("IncrementG", () => EnqueueCommand(ImageEffect.Green, 1));
            r.Register("DecrementG", () => EnqueueCommand(ImageEffect.Green, -1));
            r.Register("IncrementB", () => EnqueueCommand(ImageEffect.Blue, 1));
            r.Register("DecrementB", () => EnqueueCommand(ImageEffect.Blue, -1));
            r.Register("IncrementBrightness", () => EnqueueCommand(ImageEffect.Brightness, 1));
            r.Register("DecrementBrightness", () => EnqueueCommand(ImageEffect.Brightness, -1));
            r.Register("IncrementContrast", () => EnqueueCommand(ImageEffect.Contrast, 1));
            r.Register("DecrementContrast", () => EnqueueCommand(ImageEffect.Contrast, -1));
            r.Register("IncrementSaturation", () => EnqueueCommand(ImageEffect.Saturation, 1));
            r.Register("DecrementSaturation", () => EnqueueCommand(ImageEffect.Saturation, -1));
            r.Register("IncrementSharpen", () => EnqueueCommand(ImageEffect.Sharpen, 1));
            r.Register("DecrementSharpen", () => EnqueueCommand(ImageEffect.Sharpen, -1));
            r.Register("IncrementGamma", () => EnqueueCommand(ImageEffect.Gamma, 1));
            r.Register("DecrementGamma", () => EnqueueCommand(ImageEffect.Gamma, -1));
            // Toggle-style effects go through ToggleCommand with a value of 1, unlike the stepped
            // effects above.
            r.Register("AutoColor", () => ToggleCommand(ImageEffect.AutoColor, 1));
            r.Register("AutoContrast", () => ToggleCommand(ImageEffect.AutoContrast, 1));
            // The ForAll and AutoRedEye/AutoCorrection entries are view methods rather than
            // ToggleCommand lambdas, so their behaviour is defined there.
            r.Register("AutoContrastForAll", AutoContrastForAll);
            r.Register("AutoRedEye", AutoRedEye);
            r.Register("AutoCorrection", AutoCorrection);
            r.Register("AutoCorrectionForAll", AutoCorrectionForAll);
            r.Register("AutoLevels", () => ToggleCommand(ImageEffect.AutoLevels, 1));
            // AutoWhiteBalance is the only ToggleCommand entry here that passes 0 instead of 1.
            r.Register("AutoWhiteBalance", () => ToggleCommand(ImageEffect.AutoWhiteBalance, 0));
            r.Register("BlackAndWhite", () => ToggleCommand(ImageEffect.BlackAndWhite, 1));
            r.Register("Sepia", () => ToggleCommand(ImageEffect.Sepia, 1));
            r.Register("CancelEffects", CancelEffects);
            r.Register("CancelProductFrame", CancelProductFrame);
            r.Register("Invert", () => ToggleCommand(ImageEffect.Invert, 1));
            // HorizontalFlip maps to ImageEffect.Mirror, while VerticalFlip uses
            // ImageEffect.VerticalFlip, so the command name and enum member differ only for the
            // horizontal case.
            r.Register("HorizontalFlip", () => ToggleCommand(ImageEffect.Mirror, 1));
            r.Register("VerticalFlip", () => ToggleCommand(ImageEffect.VerticalFlip, 1));
            r.Register("IncrementCurveShadow", () => EnqueueCommand(ImageEffect.Curve_Shadow, 1));
            r.Register("DecrementCurveShadow", () => EnqueueCommand(ImageEffect.Curve_Shadow, -1));
            // The CurveBrightness command names drive ImageEffect.Curve_Midtones, while Shadow and
            // Highlight keep matching names.
            r.Register("IncrementCurveBrightness", () => EnqueueCommand(ImageEffect.Curve_Midtones, 1));
            r.Register("DecrementCurveBrightness", () => EnqueueCommand(ImageEffect.Curve_Midtones, -1));
            r.Register("IncrementCurveHighlight", () => EnqueueCommand(ImageEffect.Curve_Highlight, 1));
            r.Register("DecrementCurveHighlight", () => EnqueueCommand(ImageEffect.Curve_Highlight, -1));
            r.Register("IncrementLevelsHighlight", () => EnqueueCommand(ImageEffect.Levels_Highlight, 1));
            r.Register("DecrementLevelsHighlight", () => EnqueueCommand(ImageEffect.Levels_Highlight, -1));
            r.Register("IncrementLevelsShadow", () => EnqueueCommand(ImageEffect.Levels_Shadow, 1));
            r.Register("DecrementLevelsShadow", () => EnqueueCommand(ImageEffect.Levels_Shadow, -1));
            // The Enhance and RedEye effects of this group are registered by hand. The Jade
            // members are picked up by the loop below instead.
            r.Register("IncrementLanrenexMaticEnhance", () => EnqueueCommand(ImageEffect.LanrenexMaticEnhance, 1));
            r.Register("DecrementLanrenexMaticEnhance", () => EnqueueCommand(ImageEffect.LanrenexMaticEnhance, -1));
            r.Register("IncrementLanrenexMaticRedEye", () => EnqueueCommand(ImageEffect.LanrenexMaticRedEye, 1));
            r.Register("DecrementLanrenexMaticRedEye", () => EnqueueCommand(ImageEffect.LanrenexMaticRedEye, -1));
            // Registers an Increment/Decrement pair for every ImageEffect member whose name
            // contains "LanrenexMaticJade", so adding such a member to the enum creates its commands
            // with no change here. The generated names are "Increment" or "Decrement" followed by
            // the enum member's name, so renaming a member renames its commands.
            foreach (var effect in Enum.GetValues(typeof (ImageEffect))) {
                // ToString on an enum value gives the member's name, which is what the filter and
                // the generated command names are built from.
                string effectName = effect.ToString();
                // String.Contains(string) compares ordinally and is case-sensitive, so a member
                // whose name differs only in letter case is not matched.
                if (effectName.Contains("LanrenexMaticJade")) {
                    // effect is typed object because Enum.GetValues returns an Array, so it is
                    // cast back to ImageEffect when the command runs. The foreach variable is
                    // fresh for each iteration, so each lambda keeps its own member rather than
                    // the last one in the loop.
                    r.Register("Increment" + effectName, () => EnqueueCommand((ImageEffect) effect, 1));
                    r.Register("Decrement" + effectName, () => EnqueueCommand((ImageEffect) effect, -1));
                }
            }
            // Each face-correction setting is a stepped effect with its own Increment/Decrement
            // pair, each sending +1 or -1 to EnqueueCommand.
            r.Register("IncrementFaceCorrectionOnOff", () => EnqueueCommand(ImageEffect.FaceCorrectionOnOff, 1));
            r.Register("DecrementFaceCorrectionOnOff", () => EnqueueCommand(ImageEffect.FaceCorrectionOnOff, -1));
            r.Register("IncrementFaceCorrectionLuminanceProcess", () => EnqueueCommand(ImageEffect.FaceCorrectionLuminanceProcess, 1));
            r.Register("DecrementFaceCorrectionLuminanceProcess", () => EnqueueCommand(ImageEffect.FaceCorrectionLuminanceProcess, -1));
            // These four names are registered with the spelling Lumimance, while the enum member
            // is spelled Luminance. A lookup must use the spelling shown in the string.
            r.Register("IncrementFaceCorrectionLumimanceProcessStrength", () => EnqueueCommand(ImageEffect.FaceCorrectionLuminanceProcessStrength, 1));
            r.Register("DecrementFaceCorrectionLumimanceProcessStrength", () => EnqueueCommand(ImageEffect.FaceCorrectionLuminanceProcessStrength, -1));
            r.Register("IncrementFaceCorrectionLumimanceProcessUpperLimit", () => EnqueueCommand(ImageEffect.FaceCorrectionLuminanceProcessUpperLimit, 1));
            r.Register("DecrementFaceCorrectionLumimanceProcessUpperLimit", () => EnqueueCommand(ImageEffect.FaceCorrectionLuminanceProcessUpperLimit, -1));
            r.Register("IncrementFaceCorrectionSkinColorProcess", () => EnqueueCommand(ImageEffect.FaceCorrectionSkinColorProcess, 1));
            r.Register("DecrementFaceCorrectionSkinColorProcess", () => EnqueueCommand(ImageEffect.FaceCorrectionSkinColorProcess, -1));
            r.Register("IncrementFaceCorrectionSmoothingProcess", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcess, 1));
            r.Register("DecrementFaceCorrectionSmoothingProcess", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcess, -1));
            r.Register("IncrementFaceCorrectionSmoothingProcessColorGamut", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcessColorGamut, 1));
            r.Register("DecrementFaceCorrectionSmoothingProcessColorGamut", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcessColorGamut, -1));
            r.Register("IncrementFaceCorrectionSmoothingProcessFilter", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcessFilter, 1));
            r.Register("DecrementFaceCorrectionSmoothingProcessFilter", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcessFilter, -1));
            r.Register("IncrementFaceCorrectionSmoothingProcessStrength", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcessStrength, 1));
            r.Register("DecrementFaceCorrectionSmoothingProcessStrength", () => EnqueueCommand(ImageEffect.FaceCorrectionSmoothingProcessStrength, -1));
            // The Auto effects are switched on above through ToggleCommand with 1, but these
            // Cancel names send -1 through EnqueueCommand instead.
            r.Register("CancelAutoColor", () => EnqueueCommand(ImageEffect.AutoColor, -1));
            r.Register("CancelAutoContrast", () => EnqueueCommand(ImageEffect.AutoContrast, -1));
            r.Register("CancelAutoLevels", () => EnqueueCommand(ImageEffect.AutoLevels, -1));
            r.Register("EditPhotos", EditPhotos);
            r.Register("EditTexts", EditTexts);
            r.Register("CropPhotos", CropPhotos);
            r.Register("RedEyePhotos", RedEyePhotos);
            r.Register("ResetCrop", ResetCrop);
            r.Register("SwitchToEdit", () => SwitchToEdit(SwitchType.Edit));
            r.Register("AddEventPhotos", AddEventPhotos);
            // ReloadOriginal runs CancelEffects, the same method as the CancelEffects command, so
            // the two names behave the same.
            r.Register("ReloadOriginal", CancelEffects);
            r.Register("ReloadOriginalWithDefaultCommands", ReloadOriginalWithDefaultCommands);
            r.Register("SetCurrentPhotoAsEventTagIcon", SetCurrentPhotoAsEventTagIcon);
            r.Register("EditWithExternalTool", EditWithExternalTool);
            r.Register("ChangeEventTags", ChangeEventTags);
            // Show and hide pass true or false to the same ChangeEventPhotoVisibility method.
            // ShowOrHideEventPhotos is a separate method.
            r.Register("ShowEventPhoto", () => ChangeEventPhotoVisibility(true));
            r.Register("HideEventPhoto", () => ChangeEventPhotoVisibility(false));
            r.Register("ShowOrHideEventPhotos", ShowOrHideEventPhotos);
            // The copy, paste and apply-same entries are all view methods. Which photos they
            // touch, such as next photos or all photos, is chosen by the method named, not by an
            // argument here.
            r.Register("CopyCommands", CopyCommands);
            r.Register("PasteCommands", PasteCommands);
            r.Register("ApplyLastAppliedCommands", ApplyLastAppliedCommands);
            r.Register("ApplySameCommandsToNextPhotos", ApplySameCommandsToNextPhotos);
            r.Register("ApplySameCommandsToAll", ApplySameCommandsToAll);
            r.Register("PasteCommandsToNextPhotos", PasteCommandsToNextPhotos);
            r.Register("PasteCommandsToAll", PasteCommandsToAll);
            r.Register("ApplySameProductsAndFramesToNextPhotos", ApplySameProductsAndFramesToNextPhotos);
            r.Register("ApplySameEventTagsToNextPhotos", ApplySameEventTagsToNextPhotos);
            r.Register("ChangeFineRotation", ChangeFineRotation);
            // The fine-rotation commands change FineRotationAngle on every selected photo, by a
            // step of 1 or by a reset to 0. Nothing here limits the range: starting from 2,
            // Decrement gives 1 and Reset gives 0.
            r.Register("ResetFineRotationAngle", () => ExecuteOnSelectedPhotos((PhotoItem x) => x.FineRotationAngle = 0));
            r.Register("DecrementFineRotationAngle", () => ExecuteOnSelectedPhotos((PhotoItem x) => x.FineRotationAngle -= 1));
            r.Register("IncrementFineRotationAngle", () => ExecuteOnSelectedPhotos((PhotoItem x) => x.FineRotationAngle += 1));
            // ChangeProduct and ChangeProductForAll share ChangeProductsAndFrames. The false or
            // true argument selects the current selection or all photos, as the names say.
            r.Register("ChangeProduct", () => ChangeProductsAndFrames(false));
            r.Register("InputQuantity", InputQuantity);
            r.Register("ChangeProductForAll", () => ChangeProductsAndFrames(true));
            r.Register("CloneAndAddProducts", CloneAndAddProducts);
            r.Register("NewPreset", NewPreset);
            r.Register("MeasurePrint", MeasurePrint);
            // Closing passes false to ShowOrHideDoublePhotoControl, while opening uses the
            // separate ShowDoublePhotoControl method registered near the top.
            r.Register("CloseDoublePhotoControl", () => ShowOrHideDoublePhotoControl(false));
            r.Register("ShowHotKeys", ShowHotKeys);
            // Setting and cancelling the color profile are separate methods with no arguments
            // here.
            r.Register("SetColorProfileToUse", SetColorProfileToUse);
            r.Register("CancelColorProfileToUse", CancelColorProfileToUse);
        }
    }
}
