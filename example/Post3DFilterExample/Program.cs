/*
 * Builds a 32×32×16 volume holding a 4×4×4 cube of value 100, filters it twice through
 * FilterWrapper.Filter3DImage and prints the peak and sum of each result. The first call passes
 * IntPtr.Zero for both the abort flag and the progress pointer. The second call allocates both
 * natively, reads progress after the call and frees them at the end.
 */
using System;
using System.Linq;
using Zentevik.RennoZo.Algorithms.Post3DFilter;

namespace Zentevik.RennoZo.Algorithms.Post3DFilter.Example
{
    /// <summary>
    /// Filters a small volume holding a bright cube, first with the default Butterworth filter,
    /// then with PSF1 resolution recovery (FilterType 10).
    /// </summary>
    class Program
    {
        static void Main()
        {
            FilterParameter filterParameter = new FilterParameter();
            filterParameter.Columns = 32;
            filterParameter.Rows = 32;
            filterParameter.Slices = 16;

            // Voxels are stored with x fastest, then y, then z. The cube covers x and y 14–17 and
            // z 6–9, so the input sum is 64 × 100 = 6400.
            Single[] image = new Single[filterParameter.Columns * filterParameter.Rows * filterParameter.Slices];
            for (int z = 6; z < 10; z++)
                for (int y = 14; y < 18; y++)
                    for (int x = 14; x < 18; x++)
                        image[(z * filterParameter.Rows + y) * filterParameter.Columns + x] = 100.0f;
            Print("input", image);

            Single[] smoothed = new Single[image.Length];
            Int32 returnVal = FilterWrapper.Filter3DImage(image, smoothed, filterParameter, IntPtr.Zero, IntPtr.Zero);
            Console.WriteLine("Butterworth returned " + returnVal);
            Print("Butterworth", smoothed);

            filterParameter.FilterType = 10;
            // Dmax is set to the width of the volume: the column count times the pixel spacing in
            // millimetres.
            filterParameter.Dmax = filterParameter.Columns * filterParameter.PixelSpacingXmm;
            filterParameter.Iterations = 5;
            IntPtr abortFlag = FilterWrapper.InitAbortFlag();
            IntPtr ptrProgress = FilterWrapper.InitProgressPtr();
            Single[] recovered = new Single[image.Length];
            // The same input array is filtered again, so both runs start from the unfiltered cube.
            returnVal = FilterWrapper.Filter3DImage(image, recovered, filterParameter, abortFlag, ptrProgress);
            Console.WriteLine("PSF1 returned " + returnVal + ", progress " + FilterWrapper.GetProgressVal(ptrProgress) + "%");
            Print("PSF1", recovered);
            // The native handles are freed only after GetProgressVal, the last use of ptrProgress.
            FilterWrapper.FreeAbortFlag(abortFlag);
            FilterWrapper.FreeProgressPtr(ptrProgress);
        }

        static void Print(string name, Single[] image)
        {
            // The sum shows whether a filter kept the total intensity; the peak shows how far it
            // spread or sharpened the cube.
            Console.WriteLine(name + ": peak " + image.Max() + ", sum " + image.Sum());
        }
    }
}
