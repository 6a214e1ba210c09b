/* Plain stand-in of the Windows-only face-retouch library FaceCorrection.dll (not to be had):
   no retouch is done; every call answers 0 (NoError) and leaves the pixels as they are.
   Built off Windows by 034's project as libFaceCorrection.so, which Mono finds for "FaceCorrection.dll". */
typedef struct
{
	int process_mode;
	int luminance_process;
	int luminance_strength;
	int luminance_upper_limit;
	int skin_color_process;
	int smoothing_process;
	int smoothing_strength;
	int smoothing_filter;
	int smoothing_color_gamut;
} CORRECTION_PARAM;

int FaceCorrection(int width, int height, int img_size, unsigned char *image, CORRECTION_PARAM param)
{
	return 0;
}
