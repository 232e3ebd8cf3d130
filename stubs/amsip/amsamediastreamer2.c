/* Stand-in for amsamediastreamer2.dll, the media streamer of the amsip SDK, which can't be had here: the softphone
 * only calls ms_exit when it shuts amsip down. The stand-in amsip.dll runs no media, so there is nothing to stop. */
#ifdef _WIN32
#define AM_API __declspec(dllexport)
#else
#define AM_API __attribute__((visibility("default")))
#endif

AM_API int ms_exit(void)
{
    return 0;
}
