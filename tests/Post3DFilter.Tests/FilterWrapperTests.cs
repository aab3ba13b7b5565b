/*
 * Checks FilterWrapper.Filter3DImage on a 16×16×8 volume, mostly holding a single point of value
 * 100. The helpers build the parameters and point images, and Filter runs the wrapper and asserts
 * a return of 0. The tests cover low-pass smoothing and Wiener sharpening, band-pass and
 * band-stop, segments, padding and bad input. The PSF1 tests (FilterType 10) first blur a point,
 * then recover it. They use natively allocated abort and progress handles and free them in finally
 * blocks.
 */
using System;
using System.Linq;
using Xunit;
using Zentevik.RennoZo.Algorithms.Post3DFilter;

namespace Zentevik.RennoZo.Algorithms.Post3DFilter.Tests
{
    public class FilterWrapperTests
    {
        const int Columns = 16, Rows = 16, Slices = 8;

        static FilterParameter SmallVolume(int filterType)
        {
            FilterParameter filterParameter = new FilterParameter();
            filterParameter.Columns = Columns;
            filterParameter.Rows = Rows;
            filterParameter.Slices = Slices;
            filterParameter.FilterType = filterType;
            return filterParameter;
        }

        /// <summary>
        /// Uses the same x-fastest layout as the filter's buffers, e.g. Index(8, 8, 4) = (4·16 +
        /// 8)·16 + 8 = 1160.
        /// </summary>
        static int Index(int x, int y, int z)
        {
            return (z * Rows + y) * Columns + x;
        }

        static Single[] Point(int x, int y, int z)
        {
            Single[] image = new Single[Columns * Rows * Slices];
            image[Index(x, y, z)] = 100.0f;
            return image;
        }

        static Single[] Filter(Single[] image, FilterParameter filterParameter)
        {
            Single[] output = new Single[image.Length];
            // Passing IntPtr.Zero runs without abort checking or progress reporting; any nonzero
            // return fails the test here.
            Assert.Equal(0, FilterWrapper.Filter3DImage(image, output, filterParameter, IntPtr.Zero, IntPtr.Zero));
            return output;
        }

        [Fact]
        public void TestFilterResetsFilterTypeToOne()
        {
            FilterParameter filterParameter = new FilterParameter();
            filterParameter.FilterType = 10;
            // The test expects TestFilter to return 1 and also to overwrite FilterType on the
            // passed object, so the parameter is changed in place.
            Assert.Equal(1, FilterWrapper.TestFilter(filterParameter));
            Assert.Equal(1, filterParameter.FilterType);
        }

        [Fact]
        public void Filter3DImageWithNullModelNameThrowsBeforePsf1()
        {
            FilterParameter filterParameter = SmallVolume(10);
            // The test expects this setup to throw NullReferenceException. The same array serves
            // as input and output.
            filterParameter.ManufacturersModelName = null;
            Single[] image = Point(8, 8, 4);
            Assert.Throws<NullReferenceException>(() =>
                FilterWrapper.Filter3DImage(image, image, filterParameter, IntPtr.Zero, IntPtr.Zero));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void LowPassFiltersSmoothAPointAndKeepItsSum(int filterType)
        {
            Single[] output = Filter(Point(8, 8, 4), SmallVolume(filterType));
            // The peak must drop below 90 but stay above 1. The sum must stay 100 to two decimals,
            // so the filter only redistributes the point.
            Assert.InRange(output.Max(), 1.0f, 90.0f);
            Assert.Equal(100.0, output.Sum(), 2);
        }

        [Fact]
        public void WienerFilterRaisesThePeakOfABlurredPoint()
        {
            FilterParameter blur = SmallVolume(2);
            // 2.3548 is the Gaussian FWHM-to-sigma factor, so this blur's FWHM equals PsfFWHMmm.
            blur.Sigma_mm = blur.PsfFWHMmm / 2.3548f;
            Single[] blurred = Filter(Point(8, 8, 4), blur);
            Single[] recovered = Filter(blurred, SmallVolume(3));
            Assert.True(recovered.Max() > 1.5f * blurred.Max());
        }

        [Fact]
        public void BandPassRemovesTheMeanAndBandStopIsItsComplement()
        {
            // Adding a constant 3 to every voxel gives the image a nonzero mean, which the
            // band-pass result must remove.
            Single[] image = Point(8, 8, 4).Select(value => value + 3.0f).ToArray();
            FilterParameter filterParameter = SmallVolume(4);
            filterParameter.BandpassFreqLow = 0.05f;
            filterParameter.BandpassFreqHigh = 0.1f;
            filterParameter.TransitionBandwidth = 0.02f;
            Single[] bandPass = Filter(image, filterParameter);
            filterParameter.BandStopFlag = true;
            Single[] bandStop = Filter(image, filterParameter);

            // Band-pass and band-stop outputs must add back to the input voxel by voxel, within
            // three decimals.
            Assert.Equal(0.0, bandPass.Sum(), 2);
            Assert.True(bandPass.Max() > 1.0f);
            for (int i = 0; i < image.Length; i++)
                Assert.Equal(image[i], bandPass[i] + bandStop[i], 3);
        }

        [Fact]
        public void SegmentsAreFilteredApart()
        {
            FilterParameter filterParameter = SmallVolume(2);
            filterParameter.NSegments = 2;
            // With 2 segments the 8 slices split 4/4. The point at z = 3 lies in the first half,
            // so no intensity may leak into slices 4–7.
            Single[] output = Filter(Point(8, 8, 3), filterParameter);
            Assert.Equal(100.0, output.Take(Columns * Rows * Slices / 2).Sum(), 2);
            Assert.All(output.Skip(Columns * Rows * Slices / 2), value => Assert.Equal(0.0f, value, 4));
        }

        [Fact]
        public void PaddingStopsTheWrapToTheOppositeEdge()
        {
            FilterParameter filterParameter = SmallVolume(2);
            Single[] circular = Filter(Point(0, 8, 4), filterParameter);
            filterParameter.PaddingXY = true;
            Single[] padded = Filter(Point(0, 8, 4), filterParameter);

            // Without padding, x wraps around, so the point's two neighbours at x = 1 and x = 15
            // get equal values.
            Assert.Equal(circular[Index(1, 8, 4)], circular[Index(Columns - 1, 8, 4)], 3);
            // With PaddingXY the far edge must get less than a thousandth of the near neighbour's
            // value.
            Assert.True(padded[Index(Columns - 1, 8, 4)] < 0.001f * padded[Index(1, 8, 4)]);
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(Columns, 99)]
        public void BadSizeOrUnknownFilterTypeReturnsNonzeroAndWritesNothing(int columns, int filterType)
        {
            FilterParameter filterParameter = SmallVolume(filterType);
            filterParameter.Columns = columns;
            Single[] output = Enumerable.Repeat(7.0f, Columns * Rows * Slices).ToArray();
            Assert.NotEqual(0, FilterWrapper.Filter3DImage(Point(8, 8, 4), output, filterParameter, IntPtr.Zero, IntPtr.Zero));
            Assert.All(output, value => Assert.Equal(7.0f, value));
        }

        static FilterParameter Psf1Volume()
        {
            FilterParameter filterParameter = SmallVolume(10);
            // Dmax = 16 columns × 2 mm = 32, matching the 2 mm pixel spacing that BlurredPoint
            // sets.
            filterParameter.Dmax = Columns * 2.0f;
            filterParameter.SliceSpacingmm = 2.0f;
            filterParameter.Iterations = 5;
            return filterParameter;
        }

        static Single[] BlurredPoint()
        {
            FilterParameter blur = Psf1Volume();
            blur.FilterType = 2;
            blur.PixelSpacingXmm = blur.PixelSpacingYmm = 2.0f;
            // A 5 mm FWHM gives sigma ≈ 2.12 mm, about 2.5 pixels wide at 2 mm spacing.
            blur.Sigma_mm = 5.0f / 2.3548f;
            return Filter(Point(8, 8, 4), blur);
        }

        [Fact]
        public void Psf1RaisesThePeakKeepsTheSumAndReportsProgress()
        {
            Single[] blurred = BlurredPoint();
            Single[] output = new Single[blurred.Length];
            IntPtr abortFlag = FilterWrapper.InitAbortFlag();
            IntPtr ptrProgress = FilterWrapper.InitProgressPtr();
            try
            {
                Assert.Equal(0, FilterWrapper.Filter3DImage(blurred, output, Psf1Volume(), abortFlag, ptrProgress));
                Assert.True(output.Max() > 2.0f * blurred.Max());
                // Recovery may shift the total slightly, so only a band of 97–103 around the
                // input's 100 is required.
                Assert.InRange(output.Sum(), 97.0, 103.0);
                // Progress reads exactly 100 after a finished run, and ResetProgressVal sets it
                // back to 0.
                Assert.Equal(100.0f, FilterWrapper.GetProgressVal(ptrProgress));
                FilterWrapper.ResetProgressVal(ptrProgress);
                Assert.Equal(0.0f, FilterWrapper.GetProgressVal(ptrProgress));
            }
            finally
            {
                FilterWrapper.FreeAbortFlag(abortFlag);
                FilterWrapper.FreeProgressPtr(ptrProgress);
            }
        }

        [Fact]
        public void Psf1StopsOnASetAbortFlagAndRunsOnceItIsCleared()
        {
            Single[] blurred = BlurredPoint();
            Single[] output = new Single[blurred.Length];
            IntPtr abortFlag = FilterWrapper.InitAbortFlag();
            try
            {
                FilterWrapper.SetAbortFlag(abortFlag);
                // With the flag set before the call, the filter returns 2 and leaves the
                // zero-initialised output untouched.
                Assert.Equal(2, FilterWrapper.Filter3DImage(blurred, output, Psf1Volume(), abortFlag, IntPtr.Zero));
                Assert.All(output, value => Assert.Equal(0.0f, value));
                FilterWrapper.ClearAbortFlag(abortFlag);
                // Clearing the flag lets the same handle be reused for a full run.
                Assert.Equal(0, FilterWrapper.Filter3DImage(blurred, output, Psf1Volume(), abortFlag, IntPtr.Zero));
                Assert.True(output.Max() > 0.0f);
            }
            finally
            {
                FilterWrapper.FreeAbortFlag(abortFlag);
            }
        }

        [Theory]
        [InlineData(0.0f, "GEMINI")]
        [InlineData(32.0f, "UNKNOWN")]
        public void Psf1WithoutDmaxOrWithAnUnknownModelReturnsNonzeroAndWritesNothing(float dmax, string model)
        {
            FilterParameter filterParameter = Psf1Volume();
            filterParameter.Dmax = dmax;
            filterParameter.ManufacturersModelName = model;
            Single[] output = Enumerable.Repeat(7.0f, Columns * Rows * Slices).ToArray();
            Assert.NotEqual(0, FilterWrapper.Filter3DImage(BlurredPoint(), output, filterParameter, IntPtr.Zero, IntPtr.Zero));
            Assert.All(output, value => Assert.Equal(7.0f, value));
        }
    }
}
