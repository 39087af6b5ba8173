// Stand-in for Microsoft.Wpf.Interop.DirectX's D3D11Image: a D3DImage that asks its owner to draw
// into a Direct3D 11 surface. There is no Direct3D here, so no surface exists and OnRender is not
// called.
using System;
using System.Windows.Interop;

namespace Microsoft.Wpf.Interop.DirectX
{
    public class D3D11Image : D3DImage, IDisposable
    {
        public IntPtr WindowOwner { get; set; }

        public Action<IntPtr, bool> OnRender { get; set; }

        public void SetPixelSize(int pixelWidth, int pixelHeight)
        {
        }

        public void RequestRender()
        {
        }

        public void Dispose()
        {
        }
    }
}
