/*
 * Reads correction settings from the attributes of an XML file's root element, corrects the image
 * at PathIn and writes it to PathOut, and throws if that fails. It first runs in IDMode and, on
 * any result other than success, retries once in StandardMode with the same settings.
 */
using System;
using System.Xml.Linq;

namespace ValnoRa.ZenmeNix.AnyCPUTools
{
    internal static class FaceCorrection
    {
        internal static void Run(string path)
        {
            // Every listed attribute must be present, because a missing one makes its cast or its
            // Value read throw.
            var xml = XElement.Load(path);
            var vc = new FaceCorrector
            {
                ProcessMode = FaceCorrectorProcessMode.IDMode,
                LuminanceProcess = (bool)xml.Attribute("LuminanceProcess"),
                LumimanceProcessStrength = (int)xml.Attribute("LumimanceProcessStrength"),
                LumimanceProcessUpperLimit = (int)xml.Attribute("LumimanceProcessUpperLimit"),
                SkinColorProcess = (bool)xml.Attribute("SkinColorProcess"),
                SmoothingProcess = (bool)xml.Attribute("SmoothingProcess"),
                SmoothingProcessStrength = (int)xml.Attribute("SmoothingProcessStrength"),
                SmoothingProcessFilter = (int)xml.Attribute("SmoothingProcessFilter"),
                SmoothingProcessColorGamut = (int)xml.Attribute("SmoothingProcessColorGamut"),
            };
            var pathIn = xml.Attribute("PathIn").Value;
            var pathOut = xml.Attribute("PathOut").Value;
            var result = vc.DoCorrection(pathIn, pathOut);
            if (result != FaceCorrectorResult.NoError)
            {
                vc.ProcessMode = FaceCorrectorProcessMode.StandardMode;
                result = vc.DoCorrection(pathIn, pathOut);
            }
            // An ApplicationException is thrown only when the retry also fails, and its message is
            // the enum name, so -1 gives FaceDetectError.
            if (result != FaceCorrectorResult.NoError)
                throw new ApplicationException(result.ToString());
        }
    }
}
