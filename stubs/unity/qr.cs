// Stand-in for the QR camera asset: its decoder (QRDecodeTest) and camera controller (DeviceCameraController).
// No camera: the decoder only keeps whether it is decoding, the controller the torch state.
using UnityEngine;

public class QRDecodeTest : MonoBehaviour
{
    public bool decoding;
    public void Play() { decoding = true; }
    public void Stop() { decoding = false; }
}

public class DeviceCameraController : MonoBehaviour
{
    public bool torch;
    public void setTorch(bool on) { torch = on; }
}
