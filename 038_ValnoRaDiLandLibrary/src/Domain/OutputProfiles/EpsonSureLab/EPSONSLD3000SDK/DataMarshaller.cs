using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    /// <summary>
    /// This class marshal a struct from caller to library just for using inside this library.
    /// </summary>
    internal class DataMarshaller : IDisposable
    {

        /// <summary>
        /// Owned by this instance and valid only until Dispose; after that it is IntPtr.Zero.
        /// </summary>
        public IntPtr MarshallingPtr { get; private set; }

        /// <summary>
        /// In this constructor a <see cref="Size">Size</see> struct is marshalled as SEMLSize in call wrapper.
        /// </summary>
        /// <param name="in_Structure">The class containing the data to be converted.</param>
        public DataMarshaller(Size in_Structure)
        {
            Header.Struct.SEMLSize SEMLibrarystruct = KayakConverters.SizeToSEMLSize(in_Structure);

            // Marshal.SizeOf gives the unmanaged layout size of the struct, which is the size the
            // SDK reads.
            MarshallingPtr = Marshal.AllocHGlobal(Marshal.SizeOf(SEMLibrarystruct));
            Marshal.StructureToPtr(SEMLibrarystruct, MarshallingPtr, true);
        }
        /// <summary>
        /// In this constructor a <see cref="Rect">Rect</see> struct is marshalled as SEMLRect in call wrapper.
        /// </summary>
        /// <param name="in_Structure">The class containing the data to be converted.</param>
        public DataMarshaller(Rect in_Structure)
        {
            Header.Struct.SEMLRect SEMLibrarystruct = KayakConverters.RectToSEMLRect(in_Structure);

            MarshallingPtr = Marshal.AllocHGlobal(Marshal.SizeOf(SEMLibrarystruct));
            Marshal.StructureToPtr(SEMLibrarystruct, MarshallingPtr, true);
        }

        /// <summary>
        /// Destructor of class
        /// </summary>
        ~DataMarshaller()
        {
            Dispose();
        }

        /// <summary>
        /// Dispose method of class
        /// </summary>
        public void Dispose()
        {
            if (MarshallingPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(MarshallingPtr);
                // Zeroing the pointer makes a repeated Dispose call, or the finalizer running
                // later, skip the free instead of freeing the same block twice.
                MarshallingPtr = IntPtr.Zero;
            }
            // After an explicit Dispose, the finalizer has nothing left to release, so it is
            // skipped.
            GC.SuppressFinalize(this);
        }
    }
}
