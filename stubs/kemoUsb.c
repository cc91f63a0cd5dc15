/*
 * Stand-in for the USB device's native library kemoUsb.dll, with no device behind it.
 * It exports only the three functions that class KemoUsb (src/MainWindow.xaml.cs) calls:
 * Connect marks the device connected, Disconnect marks it not connected, and SetState
 * takes the byte as the eight outputs only while connected.
 */
#ifdef _WIN32
#define KEMOUSB_API __declspec(dllexport)
#define KEMOUSB_CALL __stdcall
#else
#define KEMOUSB_API
#define KEMOUSB_CALL
#endif

static int connected = 0;
static unsigned char outputs = 0;

KEMOUSB_API int KEMOUSB_CALL kemousb_Connect(void)
{
    connected = 1;
    return 1;
}

KEMOUSB_API void KEMOUSB_CALL kemousb_Disconnect(void)
{
    connected = 0;
}

KEMOUSB_API int KEMOUSB_CALL kemousb_SetState(unsigned char state)
{
    if (!connected) return 0;
    outputs = state;
    return 1;
}
