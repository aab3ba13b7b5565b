/*
 * Stand-in for the native ImageFiltersLib.dll that FilterWrapper binds through DllImport. The real
 * library can't be had, so this small replacement does the filtering itself: a plain discrete
 * Fourier transform along x, y and z, a transfer function, and the inverse transform.
 * Index of a voxel: (z * height + y) * width + x. A C# bool arrives as a 4-byte int.
 */
#include <complex.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

#define FILTER_OK 0
#define FILTER_BAD_INPUT 1
#define FILTER_ABORTED 2

/* The one scanner model PSF1 knows, and its PSF FWHM in mm (its spatial resolution). */
static const char GEMINI_MODEL[] = "GEMINI";
static const double GEMINI_PSF_FWHM_MM = 5.0;

static const double PI = 3.14159265358979323846;
static const double FWHM_PER_SIGMA = 2.3548;

typedef struct
{
    int type;
    float cutoff, order, sigmaMm, psfFWHMmm;
    double noiseSpectrumHigh, noiseSpectrumLow;
    float bandpassFreqLow, bandpassFreqHigh, transitionBandwidth;
    int bandStopFlag;
} Transfer;

static double gaussian(double sigmaMm, double f)
{
    return exp(-2.0 * PI * PI * sigmaMm * sigmaMm * f * f);
}

/* Raised-cosine fall from 1 at the band edge to 0 at distance width outside it. */
static double edge(double distance, double width)
{
    if (distance <= 0.0)
        return 1.0;
    if (distance >= width)
        return 0.0;
    return 0.5 * (1.0 + cos(PI * distance / width));
}

/* f: radial frequency in cycles/mm; v: normalised radial frequency, 1 = Nyquist. */
static double transfer(const Transfer *t, double f, double v)
{
    switch (t->type)
    {
    case 1:
        return 1.0 / (1.0 + pow(v / t->cutoff, 2.0 * t->order));
    case 2:
        return gaussian(t->sigmaMm, f);
    case 3:
    {
        double p = gaussian(t->psfFWHMmm / FWHM_PER_SIGMA, f);
        double noise = t->noiseSpectrumLow
            + (t->noiseSpectrumHigh - t->noiseSpectrumLow) * (v < 1.0 ? v : 1.0);
        return p / (p * p + noise);
    }
    default:
    {
        double h = edge(t->bandpassFreqLow - f, t->transitionBandwidth)
            * edge(f - t->bandpassFreqHigh, t->transitionBandwidth);
        return t->bandStopFlag ? 1.0 - h : h;
    }
    }
}

/* In-place DFT of every line along one axis; sign -1 forward, +1 inverse (unscaled). */
static void dft_axis(double complex *a, const int dims[3], int axis, int sign)
{
    int n = dims[axis];
    size_t stride = axis == 0 ? 1 : axis == 1 ? (size_t)dims[0] : (size_t)dims[0] * dims[1];
    size_t total = (size_t)dims[0] * dims[1] * dims[2];
    double complex *twiddle = malloc(n * sizeof *twiddle);
    double complex *line = malloc(n * sizeof *line);
    for (int j = 0; j < n; j++)
        twiddle[j] = cexp(sign * 2.0 * PI * I * j / n);
    for (size_t start = 0; start < total; start++)
    {
        if ((start / stride) % n != 0)
            continue;
        for (int k = 0; k < n; k++)
        {
            double complex sum = 0.0;
            for (int j = 0; j < n; j++)
                sum += a[start + j * stride] * twiddle[(size_t)j * k % n];
            line[k] = sum;
        }
        for (int k = 0; k < n; k++)
            a[start + k * stride] = line[k];
    }
    free(line);
    free(twiddle);
}

/* Filters one w x h x d stack; with pad, x and y are zero-padded to twice their size. */
static void filter_volume(const float *in, float *out, int w, int h, int d, int pad,
                          const double spacing[3], const Transfer *t)
{
    int dims[3] = { pad ? 2 * w : w, pad ? 2 * h : h, d };
    size_t total = (size_t)dims[0] * dims[1] * dims[2];
    double complex *a = calloc(total, sizeof *a);
    for (int z = 0; z < d; z++)
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                a[((size_t)z * dims[1] + y) * dims[0] + x] = in[((size_t)z * h + y) * w + x];
    for (int axis = 0; axis < 3; axis++)
        dft_axis(a, dims, axis, -1);
    size_t i = 0;
    for (int z = 0; z < dims[2]; z++)
        for (int y = 0; y < dims[1]; y++)
            for (int x = 0; x < dims[0]; x++)
            {
                int k[3] = { x, y, z };
                double f2 = 0.0, v2 = 0.0;
                for (int axis = 0; axis < 3; axis++)
                {
                    int n = dims[axis];
                    int signedK = k[axis] <= n / 2 ? k[axis] : k[axis] - n;
                    double f = signedK / (n * spacing[axis]), v = 2.0 * signedK / n;
                    f2 += f * f;
                    v2 += v * v;
                }
                a[i++] *= transfer(t, sqrt(f2), sqrt(v2));
            }
    for (int axis = 0; axis < 3; axis++)
        dft_axis(a, dims, axis, 1);
    for (int z = 0; z < d; z++)
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                out[((size_t)z * h + y) * w + x] =
                    (float)(creal(a[((size_t)z * dims[1] + y) * dims[0] + x]) / total);
    free(a);
}

int Filter3D(const float *input, float *output, int width, int height, int frames, int nSegments,
             float pixelSpacingXmm, float pixelSpacingYmm, float sliceSpacingmm,
             int filterType, float cutoff, float order, float gaussianFilter_sigma_mm,
             float psfFWHMmm, double noiseSpectrumHigh, double noiseSpectrumLow,
             float bandpassFreqLow, float bandpassFreqHigh, float transitionBandwidth,
             int bandStopFlag, int padding)
{
    if (width <= 0 || height <= 0 || frames <= 0 || nSegments <= 0 || frames % nSegments != 0
        || filterType < 1 || filterType > 4)
        return FILTER_BAD_INPUT;
    Transfer t = { filterType, cutoff, order, gaussianFilter_sigma_mm, psfFWHMmm,
                   noiseSpectrumHigh, noiseSpectrumLow, bandpassFreqLow, bandpassFreqHigh,
                   transitionBandwidth, bandStopFlag };
    double spacing[3] = { pixelSpacingXmm, pixelSpacingYmm, sliceSpacingmm };
    int depth = frames / nSegments;
    size_t stack = (size_t)width * height * depth;
    for (int s = 0; s < nSegments; s++)
        filter_volume(input + s * stack, output + s * stack, width, height, depth, padding,
                      spacing, &t);
    return FILTER_OK;
}

int *InitAbortFlag(void)
{
    return calloc(1, sizeof(int));
}

void SetAbortFlag(int *abortFlag)
{
    *abortFlag = 1;
}

void ClearAbortFlag(int *abortFlag)
{
    *abortFlag = 0;
}

void FreeAbortFlag(int *abortFlag)
{
    free(abortFlag);
}

float *InitProgressPtr(void)
{
    return calloc(1, sizeof(float));
}

float GetProgressVal(const float *ptrProgress)
{
    return *ptrProgress;
}

void ResetProgressVal(float *ptrProgress)
{
    *ptrProgress = 0.0f;
}

void FreeProgressPtr(float *ptrProgress)
{
    free(ptrProgress);
}

/* Richardson-Lucy deconvolution with the model's Gaussian PSF; the model name has no terminator. */
int PSF1(const float *inData, float *outData, int xdim, int ydim, int zdim, float slicethickmm,
         float dmax, const char *manufactureModelName, int iter, float sieveblur,
         const int *abortFlag, float *ptrProgress)
{
    if (xdim <= 0 || ydim <= 0 || zdim <= 0 || iter <= 0 || dmax <= 0.0f
        || strncmp(manufactureModelName, GEMINI_MODEL, strlen(GEMINI_MODEL)) != 0)
        return FILTER_BAD_INPUT;
    Transfer psf = { .type = 2, .sigmaMm = GEMINI_PSF_FWHM_MM / FWHM_PER_SIGMA };
    Transfer sieve = { .type = 2, .sigmaMm = sieveblur / FWHM_PER_SIGMA };
    double spacing[3] = { dmax / xdim, dmax / ydim, slicethickmm };
    size_t total = (size_t)xdim * ydim * zdim;
    float *estimate = malloc(total * sizeof *estimate), *ratio = malloc(total * sizeof *ratio);
    for (size_t i = 0; i < total; i++)
        estimate[i] = inData[i] > 0.0f ? inData[i] : 0.0f;
    int result = FILTER_OK;
    for (int k = 0; k < iter; k++)
    {
        if (abortFlag && *abortFlag)
        {
            result = FILTER_ABORTED;
            break;
        }
        filter_volume(estimate, ratio, xdim, ydim, zdim, 0, spacing, &psf);
        for (size_t i = 0; i < total; i++)
            ratio[i] = ratio[i] > 0.0f ? inData[i] / ratio[i] : 0.0f;
        filter_volume(ratio, ratio, xdim, ydim, zdim, 0, spacing, &psf);
        for (size_t i = 0; i < total; i++)
            estimate[i] *= ratio[i];
        if (sieveblur > 0.0f)
            filter_volume(estimate, estimate, xdim, ydim, zdim, 0, spacing, &sieve);
        if (ptrProgress)
            *ptrProgress = 100.0f * (k + 1) / iter;
    }
    if (result == FILTER_OK)
        memcpy(outData, estimate, total * sizeof *outData);
    free(ratio);
    free(estimate);
    return result;
}
