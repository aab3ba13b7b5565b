/*
 * Binds the filter routines exported by ImageFiltersLib.dll and routes a FilterParameter to one of
 * them. Filter3DImage picks PSF1 when FilterType is 10 and Filter3D otherwise, copies the needed
 * settings into positional arguments, and returns the native Int32 result unchanged. The abort
 * flag and the progress value sit behind IntPtr handles: the Init functions return them, and the
 * Set, Clear, Get, Reset and Free functions take them.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.RennoZo.Algorithms.Post3DFilter
{
    public class FilterWrapper
    {
        /// <summary>
        /// DllImport binds by position, so the argument order and types here must match the native
        /// export. Both bool arguments use the default bool marshaling.
        /// </summary>
        [DllImport("ImageFiltersLib.dll")]
        public static extern Int32 Filter3D(Single[] input, Single[] output,
            Int32 width, Int32 height, Int32 frames, Int32 nSegments,
            Single pixelSpacingXmm, Single pixelSpacingYmm, Single sliceSpacingmm,
            Int32 filterType, Single cutoff, Single order, Single gaussianFilter_sigma_mm,
            Single psfFWHMmm, Double noiseSpectrumHigh, Double noiseSpectrumLow,
            Single bandpassFreqLow, Single bandpassFreqHigh, Single transitionBandwidth,
            bool bandStopFlag, bool padding);

        /// <summary>
        /// Besides the volume and settings, it takes the model name as a Char array and the abort
        /// and progress handles, which Filter3D does not take.
        /// </summary>
        [DllImport("ImageFiltersLib.dll")]
        public static extern Int32 PSF1(Single[] inData, Single[] outData,
            Int32 xdim, Int32 ydim, Int32 zdim, Single slicethickmm, Single dmax,
            Char[] manufactureModelName, Int32 iter, Single sieveblur,
            IntPtr abortFlag, IntPtr ptrProgress);

        /// <summary>
        /// Returns the handle that SetAbortFlag, ClearAbortFlag and FreeAbortFlag take.
        /// </summary>
        [DllImport("ImageFiltersLib.dll")]
        public static extern IntPtr InitAbortFlag();

        [DllImport("ImageFiltersLib.dll")]
        public static extern void SetAbortFlag(IntPtr abortFlag);

        [DllImport("ImageFiltersLib.dll")]
        public static extern void ClearAbortFlag(IntPtr abortFlag);

        [DllImport("ImageFiltersLib.dll")]
        public static extern void FreeAbortFlag(IntPtr abortFlag);

        /// <summary>
        /// Returns the handle that GetProgressVal, ResetProgressVal and FreeProgressPtr take.
        /// </summary>
        [DllImport("ImageFiltersLib.dll")]
        public static extern IntPtr InitProgressPtr();

        [DllImport("ImageFiltersLib.dll")]
        public static extern float GetProgressVal(IntPtr ptrProgress);

        [DllImport("ImageFiltersLib.dll")]
        public static extern void ResetProgressVal(IntPtr ptrProgress);

        [DllImport("ImageFiltersLib.dll")]
        public static extern void FreeProgressPtr(IntPtr ptrProgress);

        /// <summary>
        /// Only the PSF1 branch uses abortFlag and ptrProgress. For any other filter type, these
        /// arguments are not passed on.
        /// </summary>
        public static Int32 Filter3DImage(Single[] inImage, Single[] outImage, FilterParameter filterParameter,
                                            IntPtr abortFlag, IntPtr ptrProgress)
        {
            if (filterParameter.FilterType == 10)
            {
                return PSF1(inImage, outImage, filterParameter.Columns, filterParameter.Rows, filterParameter.Slices,
                                filterParameter.SliceSpacingmm, filterParameter.Dmax, filterParameter.ManufacturersModelName.ToCharArray(),
                                filterParameter.Iterations, filterParameter.Sieveblur, abortFlag, ptrProgress);
            }
            else
            {
                return Filter3D(inImage, outImage, filterParameter.Columns, filterParameter.Rows, filterParameter.Slices,
                                        filterParameter.NSegments, filterParameter.PixelSpacingXmm, filterParameter.PixelSpacingYmm,
                                        filterParameter.SliceSpacingmm, filterParameter.FilterType, filterParameter.FilterCutoff,
                                        filterParameter.FilterOrder, filterParameter.Sigma_mm, filterParameter.PsfFWHMmm,
                                        filterParameter.NoiseSpectrumHigh, filterParameter.NoiseSpectrumLow,
                                        filterParameter.BandpassFreqLow, filterParameter.BandpassFreqHigh,
                                        filterParameter.TransitionBandwidth, filterParameter.BandStopFlag, filterParameter.PaddingXY);
            }
        }

        /// <summary>
        /// Overwrites the caller's FilterType with 1 and returns it, so it always returns 1 and
        /// leaves the object set for the Filter3D path.
        /// </summary>
        public static Int32 TestFilter(FilterParameter filterParameter)
        {
            filterParameter.FilterType = 1;
            return filterParameter.FilterType;
        }
    }
}
