/*
 * Holds pointers to a native image, a sharpness filter and an L3D object, and passes each call on
 * to NativeMethods with the matching pointer. Load hands a caller's pixel buffer to the image, and
 * GetBits returns the image's pixel pointer. WriteBMP saves the image, the Affecte methods set
 * sharpness, smooth and threshold values on the filter, and ApplyL3D applies the L3D object to the
 * image. Dispose(true) calls ReleaseNative.
 */
using System;
using System.Runtime.InteropServices;


namespace DibWrapper
{
    public partial class CDibWrapper : IDisposable
    {

        // Our Image Pointer
        private unsafe CDib* m_dib;
        // Our sharpness filter
        private unsafe CSharpness* m_sharpness;
        private unsafe CL3D* m_l3d;

        

        // return the BMP imag
        public unsafe CDib *Get_Dib()
        {
            return m_dib;
        }



        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Load(IntPtr p, int w, int h)
        {
            // The bit depth is fixed at 24, so the buffer at p must hold 24-bit pixel data for a w
            // by h image.
            byte* imageptr = (byte*)p.ToPointer();

            NativeMethods.CDib_SetDib(m_dib, w, h, 24, imageptr);

            return true;
        }


        public unsafe IntPtr GetBits()
        {
            return (System.IntPtr)NativeMethods.CDib_GetBits(m_dib);
        }

        #region <Buttons>

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool WriteBMP(string filename)
        {
            // The name is copied to unmanaged memory so the native writer gets a stable char
            // pointer, and the finally block frees it even if CDib_Write throws.
            IntPtr s = Marshal.StringToHGlobalAuto(filename);
            try
            {
                char* ptr = (char*)s.ToPointer();
                NativeMethods.CDib_Write(m_dib, ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(s);
            }

            return true;
        }

        public unsafe void Affecte_Sharpness(int Val)
        {
            NativeMethods.CSharpness_Affecte_Sharpness(m_sharpness, Val);
        }


        public unsafe void Affecte_Smooth(int Val)
        {
            NativeMethods.CSharpness_Affecte_Smooth(m_sharpness, Val);
        }


        public unsafe void Affecte_Threshold(int Val)
        {
            NativeMethods.CSharpness_Affecte_Threshold(m_sharpness, Val);
        }

        public unsafe void ApplyL3D()
        {
            // The image pointer is passed with the L3D pointer, so the effect works on the
            // currently loaded pixels.
            NativeMethods.CL3D_Affecte_OnApply(m_l3d, m_dib);
        }

        #endregion


        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The native pointers have already been released, so finalization is skipped.
            GC.SuppressFinalize(this);
        }


    }
}
