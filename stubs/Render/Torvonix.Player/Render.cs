// Stand-in for the native fisheye renderer's managed wrapper (Torvonix.Player.Render). It keeps what
// it is told and draws nothing: there is no Direct3D device here, so no frame is ever rendered.
using System;
using System.Drawing;

namespace Torvonix.Player
{
    public class Render : IDisposable
    {
        public enum StretchType { TEXTURE_STRETCH }

        /// <summary>
        /// The nine dewarping layouts of the settings panel. TypeBall is the renderer's name for
        /// the single PTZ view, which is drawn as a ball the user turns.
        /// </summary>
        public enum DisplayType
        {
            OriginFrame,
            OnePTZ,
            TwoPTZ,
            FourR,
            OneRectify3R,
            OnePtzRectify1R,
            OnePtzRectifys4R,
            OnePtzRectifys6R,
            OnePlusRectify8R,
            TypeBall = OnePTZ,
        }

        public enum InstallType { _Ceiling, _Panoram }

        private bool mStarted;
        private bool mFisheye;
        private bool mDigital;
        private string mPtz = "";
        private DisplayType mDisplayType;
        private InstallType mInstallType;
        private StretchType mStretchType;
        private int mLensAngle;
        private float mZoom = 1;
        private uint mOriginX;
        private uint mOriginY;

        public bool start()
        {
            mStarted = true;
            return mStarted;
        }

        public void stop()
        {
            mStarted = false;
        }

        public void Dispose()
        {
            stop();
        }

        public void clear()
        {
        }

        /// <summary>No frame is ever drawn here, so there is no current image.</summary>
        public Bitmap getCurrentImage()
        {
            return null;
        }

        public void displayRGB(IntPtr data, int stride, int width, int height)
        {
        }

        public void refersh(IntPtr surface, bool isNewSurface)
        {
        }

        public void setDigitalPTZZoom(float zoom, uint x, uint y)
        {
            mZoom = zoom;
            mOriginX = x;
            mOriginY = y;
        }

        public void setDigitalPTZOrigin(uint x, uint y)
        {
            mOriginX = x;
            mOriginY = y;
        }

        public void startDigital()
        {
            mDigital = true;
        }

        public void stopDigital()
        {
            mDigital = false;
        }

        public void fisheye_setPtz(string ptz)
        {
            mPtz = ptz;
        }

        public string fisheye_getPtz()
        {
            return mPtz;
        }

        public void fisheye_setDisplayMode(DisplayType displayType)
        {
            mDisplayType = displayType;
        }

        public void fisheye_setStretchType(StretchType stretchType)
        {
            mStretchType = stretchType;
        }

        public void fisheye_create()
        {
            mFisheye = true;
        }

        public void fisheye_destroy()
        {
            mFisheye = false;
        }

        public void fisheye_setInstallMode(InstallType installType)
        {
            mInstallType = installType;
        }

        public void fisheye_setLensAngle(int angle)
        {
            mLensAngle = angle;
        }

        public void fisheye_onLButtonDownload(int x, int y)
        {
        }

        public void fisheye_onLButtonUp(int x, int y)
        {
        }

        public void fisheye_onMouseMove(int x, int y)
        {
        }

        public void fisheye_onMouseWheel(float delta, int x, int y)
        {
        }

        public void fisheye_beginAnimation()
        {
        }

        public void fisheye_endAnimation()
        {
        }
    }
}
