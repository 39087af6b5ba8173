/*
 * Loads images embedded as assembly resources and recolours WPF bitmaps. A resource name is built
 * from the top-level namespace segment, then Resources, then the file name. RecolorBitmapImage
 * edits a writable copy pixel by pixel and returns a frozen BitmapImage decoded from PNG.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace ObjectSearch.Base
{
    class MsBitmap
    {
        public static Image LoadImage(string name)
        {
            Assembly currentAss = Assembly.GetExecutingAssembly();
            // Only the first namespace segment is used, so a namespace A.B with name x.png looks
            // up A.Resources.x.png; a missing resource returns null.
            string nsTopName = typeof(ObjectSearchPluginDef).Namespace.Split('.')[0];
            Stream srcStream = currentAss.GetManifestResourceStream(string.Format("{0}.Resources.{1}", nsTopName, name));
            if (srcStream == null)
            {
                return null;
            }
            // The stream is left open, because Image.FromStream needs its stream to stay open for
            // the image's lifetime.
            return Image.FromStream(srcStream);
        }

        public static BitmapImage LoadBitmapImage(string name)
        {
            Assembly currentAss = Assembly.GetExecutingAssembly();
            string nsTopName = typeof(Human.SearchAgent.HumanSearchAgent).Namespace.Split('.')[0];
            Stream srcStream = currentAss.GetManifestResourceStream(string.Format("{0}.Resources.{1}", nsTopName, name));
            try
            {
                var bitmapImage = new BitmapImage();

                bitmapImage.BeginInit();
                // OnLoad reads the whole stream during EndInit, which lets the finally block
                // dispose it; Freeze makes the image usable from other threads.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = srcStream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
            finally
            {
                srcStream?.Dispose();
            }
        }

        public static BitmapImage RecolorBitmapImage(BitmapImage source, Color fromColor, Color toColor, int tolerance = 50)
        {
            if (source == null)
            {
                return null;
            }

            var writeableBitmap = new WriteableBitmap(source);

            writeableBitmap.Lock();
            try
            {
                int width = writeableBitmap.PixelWidth;
                int height = writeableBitmap.PixelHeight;
                int stride = writeableBitmap.BackBufferStride;
                // Bits per pixel are rounded up to whole bytes: 32 gives 4 and 24 gives 3.
                int bytesPerPixel = (writeableBitmap.Format.BitsPerPixel + 7) / 8;

                unsafe
                {
                    byte* pBackBuffer = (byte*)writeableBitmap.BackBuffer;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int index = (y * stride) + (x * bytesPerPixel);

                            // Bytes are read in blue, green, red order. With 4 bytes per pixel the
                            // fourth byte is alpha; otherwise alpha is taken as 255.
                            byte blue = pBackBuffer[index];
                            byte green = pBackBuffer[index + 1];
                            byte red = pBackBuffer[index + 2];
                            byte alpha = bytesPerPixel == 4 ? pBackBuffer[index + 3] : (byte)255;

                            // Each channel must lie within tolerance of fromColor on its own. For
                            // fromColor R 0, G 0, B 255 and tolerance 50, a pixel R 30, G 20, B
                            // 210 differs by 30, 20 and 45, so it is replaced and its alpha byte
                            // is left unchanged.
                            if (Math.Abs(red - fromColor.R) <= tolerance &&
                                Math.Abs(green - fromColor.G) <= tolerance &&
                                Math.Abs(blue - fromColor.B) <= tolerance)
                            {
                                pBackBuffer[index] = toColor.B;
                                pBackBuffer[index + 1] = toColor.G;
                                pBackBuffer[index + 2] = toColor.R;
                            }
                        }
                    }

                    // The whole image is marked dirty before Unlock.
                    writeableBitmap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));
                }
            }
            finally
            {
                writeableBitmap.Unlock();
            }

            // The edited bitmap is round-tripped through PNG in memory and decoded with OnLoad, so
            // the MemoryStream can be disposed once the frozen result is built.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(writeableBitmap));

            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                ms.Position = 0;

                var result = new BitmapImage();
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = ms;
                result.EndInit();
                result.Freeze();

                return result;
            }
        }
    }
}
