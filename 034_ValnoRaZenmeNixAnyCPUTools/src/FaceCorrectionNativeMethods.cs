/*
 * Declares the native entry point, which takes image size, byte count, a pixel pointer and
 * settings and returns a status.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.ZenmeNix.AnyCPUTools
{
    static class FaceCorrectionNativeMethods
    {
        [DllImport("FaceCorrection.dll", EntryPoint = "FaceCorrection")]
        public static extern int FaceCorrection(int width, int height, int img_size, IntPtr pImage, CORRECTION_PARAM cor_param);
    }
}
