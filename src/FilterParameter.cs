/*
 * Holds the settings for one 3D image filter run in a single mutable object, which
 * FilterWrapper.Filter3DImage reads to build its native call. The constructor fills in a default
 * volume and filter setup, and callers then overwrite single values through the properties. Each
 * setter stores the new value only when it differs from the stored one, and no setter checks
 * ranges or keeps values consistent with each other. FilterType decides which values reach native
 * code. A value of 10 sends the volume size, slice spacing, Dmax, model name, Iterations and
 * Sieveblur to PSF1, and any other value sends the volume size, segments, spacings and the cutoff,
 * Gaussian, PSF, noise and band settings to Filter3D.
 */
namespace Zentevik.RennoZo.Algorithms.Post3DFilter
{
    public class FilterParameter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FilterParameter()
        {
            // Defaults to a 128 × 128 × 128 volume of 4-byte voxels with 4 mm spacing on every
            // axis, one segment and filter type 1. That volume holds 128 × 128 × 128 = 2,097,152
            // voxels, or 8,388,608 bytes at 4 bytes each. dmax and sliceToFilter are not set here,
            // so they stay at 0 until assigned.
            columns = 128;
            rows = 128;
            slices = 128;
            nSegments = 1;
            bytesPerPixel = 4;
            pixelSpacingXmm = 4.0f;
            pixelSpacingYmm = 4.0f;
            sliceSpacingmm = 4.0f;

            // The model name gets a non-null default because the PSF1 path in Filter3DImage calls
            // ToCharArray on it, and that call throws on null.
            manufacturersModelName = "GEMINI";
            filterType = 1;

            // Cutoff, order and sigma go to Filter3D, while iterations and sieveblur go to PSF1
            // and are read only when FilterType is 10.
            filterCutoff = 0.5f;
            filterOrder = 5.0f;
            sigma_mm = 4.0f;
            iterations = 1;
            sieveblur = 0.0f;
            kernel_redn_factor = 8;

            // Filter3DImage passes PaddingXY to Filter3D as its single padding argument.
            paddingXY = false;
            paddingZ = false;

            filterRank = 3;

            psfFWHMmm = 6.0f;
            // The noise levels and band edges are passed to Filter3D unchanged. With these
            // defaults the band runs from 0.0 to 0.1, with a 0.1 transition width and no band
            // stop.
            noiseSpectrumHigh = 5.0E-7;
            noiseSpectrumLow = 1.0E-8;
            bandpassFreqLow = 0.0f;
            bandpassFreqHigh = 0.1f;
            transitionBandwidth = 0.1f;
            bandStopFlag = false;
        }

        #region Private members
        /// <summary>
        /// Columns, Rows and Slices are the volume dimensions that both native calls receive
        /// alongside the input and output arrays.
        /// </summary>
        int columns, rows, slices, nSegments;
        /// <summary>
        /// dmax has no constructor default and is read only on the PSF1 path.
        /// </summary>
        float pixelSpacingXmm, pixelSpacingYmm, sliceSpacingmm, dmax;
        int sliceToFilter;
        string manufacturersModelName;
        int filterType;
        float filterCutoff, filterOrder, sigma_mm;
        int filterRank;
        bool paddingXY, paddingZ;
        float psfFWHMmm;
        /// <summary>
        /// These two are double to match the Double parameters of Filter3D, while the other
        /// real-valued settings are float to match its Single parameters.
        /// </summary>
        double noiseSpectrumHigh, noiseSpectrumLow;
        float bandpassFreqLow, bandpassFreqHigh, transitionBandwidth;
        bool bandStopFlag;
        int iterations;
        float sieveblur;
        int kernel_redn_factor;
        int bytesPerPixel;
        #endregion

        #region Properties
        /// <summary>
        /// Width of the volume, passed as width to Filter3D and as xdim to PSF1.
        /// </summary>
        public int Columns
        {
            get { return columns; }
            set
            {
                // The comparison makes assigning the current value a no-op, and every property in
                // this class follows the same pattern.
                if (columns != value)
                {
                    columns = value;
                }
            }
        }

        /// <summary>
        /// Height of the volume, passed as height to Filter3D and as ydim to PSF1.
        /// </summary>
        public int Rows
        {
            get { return rows; }
            set
            {
                if (rows != value)
                {
                    rows = value;
                }
            }
        }

        /// <summary>
        /// Number of slices, passed as frames to Filter3D and as zdim to PSF1.
        /// </summary>
        public int Slices
        {
            get { return slices; }
            set
            {
                if (slices != value)
                {
                    slices = value;
                }
            }
        }

        /// <summary>
        /// Read only on the Filter3D path.
        /// </summary>
        public int NSegments
        {
            get { return nSegments; }
            set
            {
                if (nSegments != value)
                {
                    nSegments = value;
                }
            }
        }

        public int SliceToFilter
        {
            get { return sliceToFilter; }
            set
            {
                if (sliceToFilter != value)
                {
                    sliceToFilter = value;
                }
            }
        }

        public float PixelSpacingXmm
        {
            get { return pixelSpacingXmm; }
            set
            {
                if (pixelSpacingXmm != value)
                {
                    pixelSpacingXmm = value;
                }
            }
        }

        public float PixelSpacingYmm
        {
            get { return pixelSpacingYmm; }
            set
            {
                if (pixelSpacingYmm != value)
                {
                    pixelSpacingYmm = value;
                }
            }
        }

        /// <summary>
        /// Passed as PSF1's dmax argument, so it matters only when FilterType is 10.
        /// </summary>
        public float Dmax
        {
            get { return dmax; }
            set
            {
                if (dmax != value)
                {
                    dmax = value;
                }
            }
        }

        /// <summary>
        /// The one spacing value used on both paths: Filter3D gets it as sliceSpacingmm and PSF1 as
        /// slicethickmm.
        /// </summary>
        public float SliceSpacingmm
        {
            get { return sliceSpacingmm; }
            set
            {
                if (sliceSpacingmm != value)
                {
                    sliceSpacingmm = value;
                }
            }
        }

        public float FilterCutoff
        {
            get { return filterCutoff; }
            set
            {
                if (filterCutoff != value)
                {
                    filterCutoff = value;
                }
            }
        }

        public float FilterOrder
        {
            get { return filterOrder; }
            set
            {
                if (filterOrder != value)
                {
                    filterOrder = value;
                }
            }
        }

        /// <summary>
        /// A value of 10 routes Filter3DImage to PSF1. Any other value, including the default 1, is
        /// passed to Filter3D as its filterType.
        /// </summary>
        public int FilterType
        {
            get { return filterType; }
            set
            {
                if (filterType != value)
                {
                    filterType = value;
                }
            }
        }

        /// <summary>
        /// Sent to PSF1 as iter.
        /// </summary>
        public int Iterations
        {
            get { return iterations; }
            set
            {
                if (iterations != value)
                {
                    iterations = value;
                }
            }
        }

        public int FilterRank
        {
            get { return filterRank; }
            set
            {
                if (filterRank != value)
                {
                    filterRank = value;
                }
            }
        }

        /// <summary>
        /// Sent to Filter3D as gaussianFilter_sigma_mm.
        /// </summary>
        public float Sigma_mm
        {
            get { return sigma_mm; }
            set
            {
                if (sigma_mm != value)
                {
                    sigma_mm = value;
                }
            }
        }

        public float Sieveblur
        {

            get { return sieveblur; }
            set
            {
                if (sieveblur != value)
                {
                    sieveblur = value;
                }
            }
        }

        public bool PaddingXY
        {
            get { return paddingXY; }
            set
            {
                if (paddingXY != value)
                {
                    paddingXY = value;
                }
            }
        }

        public bool PaddingZ
        {
            get { return paddingZ; }
            set
            {
                if (paddingZ != value)
                {
                    paddingZ = value;
                }
            }
        }

        public int BytesPerPixel
        {
            get { return bytesPerPixel; }
            set
            {
                if (bytesPerPixel != value)
                {
                    bytesPerPixel = value;
                }
            }
        }

        public int Kernel_redn_factor
        {
            get { return kernel_redn_factor; }
            set
            {
                if (kernel_redn_factor != value)
                {
                    kernel_redn_factor = value;
                }
            }
        }

        /// <summary>
        /// A null value makes Filter3DImage throw when FilterType is 10, because ToCharArray runs
        /// before the native call.
        /// </summary>
        public string ManufacturersModelName
        {
            get { return manufacturersModelName; }
            set
            {
                // For strings, != compares contents, so assigning an equal but distinct string
                // stores nothing.
                if (manufacturersModelName != value)
                {
                    manufacturersModelName = value;
                }
            }
        }

        public float PsfFWHMmm
        {
            get { return psfFWHMmm; }
            set
            {
                if (psfFWHMmm != value)
                {
                    psfFWHMmm = value;
                }
            }
        }

        public double NoiseSpectrumHigh
        {
            get { return noiseSpectrumHigh; }
            set
            {
                if (noiseSpectrumHigh != value)
                {
                    noiseSpectrumHigh = value;
                }
            }
        }

        public double NoiseSpectrumLow
        {
            get { return noiseSpectrumLow; }
            set
            {
                if (noiseSpectrumLow != value)
                {
                    noiseSpectrumLow = value;
                }
            }
        }

        public float BandpassFreqLow
        {
            get { return bandpassFreqLow; }
            set
            {
                if (bandpassFreqLow != value)
                {
                    bandpassFreqLow = value;
                }
            }
        }

        public float BandpassFreqHigh
        {
            get { return bandpassFreqHigh; }
            set
            {
                if (bandpassFreqHigh != value)
                {
                    bandpassFreqHigh = value;
                }
            }
        }

        public float TransitionBandwidth
        {
            get { return transitionBandwidth; }
            set
            {
                if (transitionBandwidth != value)
                {
                    transitionBandwidth = value;
                }
            }
        }

        /// <summary>
        /// Sent to Filter3D as bandStopFlag, together with the three band values above.
        /// </summary>
        public bool BandStopFlag
        {
            get { return bandStopFlag; }
            set
            {
                if (bandStopFlag != value)
                {
                    bandStopFlag = value;
                }
            }
        }
        #endregion
    }
}
