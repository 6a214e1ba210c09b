/*
 * Chooses DirectShow video input devices and builds DrariNooryMediaGroupAcceptor instances for
 * photo, PDF and 3D model folders. Each device method enumerates the cameras afresh and favours
 * any whose name contains "rear", compared case-insensitively. Each acceptor is given an extension
 * list and a minimum file length in bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.Library.Domain;
using static ValnoRa.DiLand.WindowsApp.DiLandApp;
using AForge.Video.DirectShow;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Helpers {
  public static class Helper {
    /// <summary>
    /// Returns null when no camera is found. Otherwise it returns the first camera whose lowercased
    /// name contains "rear", or the first enumerated camera if none does.
    /// </summary>
    public static FilterInfo GetDefaultVideoDevice() {
      FilterInfoCollection camerasCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
      if (camerasCollection == null || camerasCollection.Count == 0) {
        return null;
      }
      foreach (FilterInfo cameraInfo in camerasCollection) {
        if (cameraInfo.Name.ToLowerInvariant().Contains("rear")) {
          return cameraInfo;
        }
      }
      return camerasCollection[0];
    }

    public static DrariNooryMediaGroupAcceptor GetDoc2PrintProductDirectoryMediaGroupAcceptor() {
      // Accepts only .pdf files and passes 0 as the minimum length.
      return new DrariNooryMediaGroupAcceptor(new[] {".pdf"}, 0);
    }

    public static DrariNooryMediaGroupAcceptor GetDrariNooryMediaGroupAcceptor(bool useMinimumFileLength) {
      long minLength = 0;
      if (useMinimumFileLength) {
        // Converts kilobytes to bytes, so a setting of 200 gives 204800. When the flag is false, 0
        // is passed instead.
        minLength = Core.Settings.MinimumFileSizeInKB * 1024;
      }
      return new DrariNooryMediaGroupAcceptor(ImageExtensionHelper.GetExtensions(Core.Settings.ShowRawFiles, Core.Settings.ShowPdfFiles).ToArray(), minLength);
    }

    public static DrariNooryMediaGroupAcceptor GetProduct3dDirectoryMediaGroupAcceptor() {
      return new DrariNooryMediaGroupAcceptor(new[] {".dae", ".blend", ".3ds", ".ase", ".obj", ".ifc", ".xgl", ".zgl", ".ply", ".dxf", ".lwo", ".lws", ".lxo", ".stl", ".ac", ".ms3d"}, 0);
    }

    /// <summary>
    /// Returns null, not an empty list, when no camera exists. Rear-named cameras are inserted at
    /// the front, which reverses their order among themselves. For example, an enumeration of A,
    /// RearX, RearY yields RearY, RearX, A.
    /// </summary>
    public static List<FilterInfo> GetVideoDevices() {
      FilterInfoCollection camerasCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
      if (camerasCollection == null || camerasCollection.Count == 0) {
        return null;
      }
      List<FilterInfo> cameras = new List<FilterInfo>();
      foreach (FilterInfo cameraInfo in camerasCollection) {
        if (cameraInfo.Name.ToLowerInvariant().Contains("rear")) {
          cameras.Insert(0, cameraInfo);
        } else {
          cameras.Add(cameraInfo);
        }
      }
      return cameras;
    }
  }
}
