/*
 * Holds the shared icon set as static images that stay null until LoadImages runs. LoadImages
 * reads each PNG embedded in this assembly through GetResourceImage. It then builds hover and
 * colored variants by passing loaded images to RecolorImage, which swaps pixels close to one color
 * for another, using IsColorSimilar as the test. The variants are made from fields set earlier in
 * the same method, so those loads must stay ahead of the recolor calls. A missing resource leaves
 * its field null, and any variant made from it is null as well.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// The fields are plain statics with no lazy loading, so reading one before LoadImages has run
    /// yields null.
    /// </summary>
    internal class MsImage
    {
        #region 公共变量

        /// <summary>
        /// 32x32摄像机
        /// </summary>
        public static Image Png32Camera;

        /// <summary>
        /// 32x32厂商
        /// </summary>
        public static Image Png32Manufacturer;

        /// <summary>
        /// 24x24事件订阅
        /// </summary>
        public static Image Png24EventSubscription;

        /// <summary>
        /// 24x24车牌识别
        /// </summary>
        public static Image Png24LprWatch;

        /// <summary>
        /// 24x24动作
        /// </summary>
        public static Image Png24Action;

        /// <summary>
        /// 24x24动作-鼠标悬停
        /// </summary>
        public static Image Png24ActionHover;

        /// <summary>
        /// 24x24新增
        /// </summary>
        public static Image Png24Add;

        /// <summary>
        /// 24x24新增-鼠标悬停
        /// </summary>
        public static Image Png24AddHover;

        /// <summary>
        /// 24x24关闭
        /// </summary>
        public static Image Png24Close;

        /// <summary>
        /// 24x24关闭-鼠标悬停
        /// </summary>
        public static Image Png24CloseHover;

        /// <summary>
        /// 24x24删除
        /// </summary>
        public static Image Png24Delete;

        /// <summary>
        /// 24x24删除-鼠标悬停
        /// </summary>
        public static Image Png24DeleteHover;

        /// <summary>
        /// 24x24编辑
        /// </summary>
        public static Image Png24Edit;

        /// <summary>
        /// 24x24编辑-鼠标悬停
        /// </summary>
        public static Image Png24EditHover;

        /// <summary>
        /// 24x24导出
        /// </summary>
        public static Image Png24Export;

        /// <summary>
        /// 24x24导出-鼠标悬停
        /// </summary>
        public static Image Png24ExportHover;

        /// <summary>
        /// 24x24导入
        /// </summary>
        public static Image Png24Import;

        /// <summary>
        /// 24x24导入-鼠标悬停
        /// </summary>
        public static Image Png24ImportHover;

        /// <summary>
        /// 24x24信息
        /// </summary>
        public static Image Png24Info;

        /// <summary>
        /// 24x24锁定
        /// </summary>
        public static Image Png24Lock;

        /// <summary>
        /// 24x24锁定-鼠标悬停
        /// </summary>
        public static Image Png24LockHover;

        /// <summary>
        /// 24x24插件属性
        /// </summary>
        public static Image Png24PluginProp;

        /// <summary>
        /// 24x24预设
        /// </summary>
        public static Image Png24Preset;

        /// <summary>
        /// 24x24刷新
        /// </summary>
        public static Image Png24Refresh;

        /// <summary>
        /// 24x24刷新-鼠标悬停
        /// </summary>
        public static Image Png24RefreshHover;

        /// <summary>
        /// 24x24预设-鼠标悬停
        /// </summary>
        public static Image Png24PresetHover;

        /// <summary>
        /// 24x24提示信息
        /// </summary>
        public static Image Png24PromptInfo;

        /// <summary>
        /// 24x24提示信息-成功
        /// </summary>
        public static Image Png24PromptSuc;

        /// <summary>
        /// 24x24提示信息-警告
        /// </summary>
        public static Image Png24PromptWarn;

        /// <summary>
        /// 24x24提示信息-错误
        /// </summary>
        public static Image Png24PromptFail;

        /// <summary>
        /// 40x40加载中
        /// </summary>
        public static Image Png40Loading;

        /// <summary>
        /// 40x40已完成
        /// </summary>
        public static Image Png40Complete;

        /// <summary>
        /// 40x40失败
        /// </summary>
        public static Image Png40Fail;

        /// <summary>
        /// 48x48关闭眼睛
        /// </summary>
        public static Image Png48EyeClose;

        /// <summary>
        /// 48x48打开眼睛
        /// </summary>
        public static Image Png48EyeOpen;

        #endregion

        /// <summary>
        /// 加载图片
        /// </summary>
        public static void LoadImages()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The first segment of this class's namespace is the resource prefix:
            // ObjectMetadata.Common gives ObjectMetadata, so png24-add.png is looked up as
            // ObjectMetadata.Resources.png24-add.png, and renaming the namespace changes every
            // lookup.
            string assemblyName = typeof(MsImage).Namespace.Split('.')[0];
            Png32Camera = GetResourceImage(assembly, assemblyName, "png32-camera.png");
            // The file name is RalvaRio.Common.ManufacturerNameLower followed by -server.png, so
            // this icon follows that value rather than a fixed file.
            Png32Manufacturer = GetResourceImage(assembly, assemblyName, $"{RalvaRio.Common.ManufacturerNameLower}-server.png");
            Png24EventSubscription = GetResourceImage(assembly, assemblyName, "png24-event-subscription.png");
            Png24LprWatch = GetResourceImage(assembly, assemblyName, "png24-lpr-watch.png");
            Png24Action = GetResourceImage(assembly, assemblyName, "png24-action.png");
            Png24Add = GetResourceImage(assembly, assemblyName, "png24-add.png");
            Png24Close = GetResourceImage(assembly, assemblyName, "png24-close.png");
            Png24Delete = GetResourceImage(assembly, assemblyName, "png24-delete.png");
            Png24Edit = GetResourceImage(assembly, assemblyName, "png24-edit.png");
            Png24Export = GetResourceImage(assembly, assemblyName, "png24-export.png");
            Png24Import = GetResourceImage(assembly, assemblyName, "png24-import.png");
            Png24Info = GetResourceImage(assembly, assemblyName, "png24-info.png");
            Png24Lock = GetResourceImage(assembly, assemblyName, "png24-lock.png");
            Png24PluginProp = GetResourceImage(assembly, assemblyName, "png24-plugin-prop.png");
            Png24Preset = GetResourceImage(assembly, assemblyName, "png24-preset.png");
            Png24Refresh = GetResourceImage(assembly, assemblyName, "png24-refresh.png");
            Png24PromptInfo = GetResourceImage(assembly, assemblyName, "png24-prompt-info.png");
            Png24PromptSuc = GetResourceImage(assembly, assemblyName, "png24-prompt-suc.png");
            Png24PromptWarn = GetResourceImage(assembly, assemblyName, "png24-prompt-warn.png");
            Png24PromptFail = GetResourceImage(assembly, assemblyName, "png24-prompt-fail.png");
            Png40Loading = GetResourceImage(assembly, assemblyName, "png40-loading.png");
            Png40Complete = GetResourceImage(assembly, assemblyName, "png40-complete.png");
            Png40Fail = GetResourceImage(assembly, assemblyName, "png40-fail.png");
            // Both eye icons keep only their recolored copies, with white turned to black; the
            // loaded originals are not stored in any field.
            Png48EyeClose = RecolorImage(GetResourceImage(assembly, assemblyName, "png48-eye-close.png"), Color.White, Color.Black);
            Png48EyeOpen = RecolorImage(GetResourceImage(assembly, assemblyName, "png48-eye-open.png"), Color.White, Color.Black);
            // Each hover variant is a new bitmap made from a plain icon above with near-black
            // pixels turned MsColor.MsBlue, while the plain field keeps its original image.
            Png24ActionHover = RecolorImage(Png24Action, Color.Black, MsColor.MsBlue);
            Png24AddHover = RecolorImage(Png24Add, Color.Black, MsColor.MsBlue);
            Png24CloseHover = RecolorImage(Png24Close, Color.Black, MsColor.MsBlue);
            Png24DeleteHover = RecolorImage(Png24Delete, Color.Black, MsColor.MsBlue);
            Png24EditHover = RecolorImage(Png24Edit, Color.Black, MsColor.MsBlue);
            Png24ExportHover = RecolorImage(Png24Export, Color.Black, MsColor.MsBlue);
            Png24ImportHover = RecolorImage(Png24Import, Color.Black, MsColor.MsBlue);
            Png24LockHover = RecolorImage(Png24Lock, Color.Black, MsColor.MsBlue);
            Png24PresetHover = RecolorImage(Png24Preset, Color.Black, MsColor.MsBlue);
            Png24RefreshHover = RecolorImage(Png24Refresh, Color.Black, MsColor.MsBlue);
            // The four prompt fields are reassigned to their recolored copies, so after loading
            // they hold the MsBlue, MsGreen, MsYellow and MsRed versions, not the black originals.
            Png24PromptInfo = RecolorImage(Png24PromptInfo, Color.Black, MsColor.MsBlue);
            Png24PromptSuc = RecolorImage(Png24PromptSuc, Color.Black, MsColor.MsGreen);
            Png24PromptWarn = RecolorImage(Png24PromptWarn, Color.Black, MsColor.MsYellow);
            Png24PromptFail = RecolorImage(Png24PromptFail, Color.Black, MsColor.MsRed);
        }

        /// <summary>
        /// 获取资源图片
        /// </summary>
        private static Image GetResourceImage(Assembly assembly, string name, string path)
        {
            // The lookup name is the prefix, Resources and the file name joined by dots, and it
            // must match exactly; a name that matches nothing gives a null stream.
            var imageStream = assembly.GetManifestResourceStream($"{name}.Resources.{path}");
            if (imageStream != null)
            {
                // The stream is left open because GDI+ needs the stream behind a FromStream image
                // for as long as the image is used; data that is not a valid image makes
                // FromStream throw out of LoadImages.
                return Image.FromStream(imageStream);
            }
            // A missing resource gives null instead of an exception, so users of these fields must
            // allow for null.
            return null;
        }

        /// <summary>
        /// 重新生成图片颜色
        /// </summary>
        /// <param name="source">源图</param>
        /// <param name="fromColor">源颜色</param>
        /// <param name="toColor">目标颜色</param>
        /// <param name="tolerance">容差</param>
        private static Image RecolorImage(Image source, Color fromColor, Color toColor, int tolerance = 50)
        {
            // Null passes through, so the variant of an icon that failed to load is null instead
            // of throwing.
            if (source == null)
            {
                return null;
            }
            // Drawing onto a new same-size Bitmap, 32-bit ARGB by default, lets the pixel calls
            // below work whatever format the PNG decoded to, and leaves the source untouched.
            var result = new Bitmap(source.Width, source.Height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(source, 0, 0, source.Width, source.Height);
            }
            // Each pixel is read and possibly written once, so the cost grows with width times
            // height: 576 pixels for a 24x24 icon, 2304 for 48x48.
            for (int y = 0; y < result.Height; y++)
            {
                for (int x = 0; x < result.Width; x++)
                {
                    var pixel = result.GetPixel(x, y);
                    if (IsColorSimilar(pixel, fromColor, tolerance))
                    {
                        // Only RGB is replaced and the pixel's alpha is kept, so (0, 0, 0, 128)
                        // becomes toColor at alpha 128 and anti-aliased edges stay soft; fully
                        // transparent near-match pixels are rewritten but stay invisible.
                        var newColor = Color.FromArgb(pixel.A, toColor.R, toColor.G, toColor.B);
                        result.SetPixel(x, y, newColor);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 判断颜色是否相近
        /// </summary>
        private static bool IsColorSimilar(Color c1, Color c2, int tolerance)
        {
            // Each of R, G and B must be within tolerance on its own, and alpha is ignored: with
            // the default 50 and black, (40, 30, 50) matches, while (51, 0, 0) does not.
            return Math.Abs(c1.R - c2.R) <= tolerance &&
                   Math.Abs(c1.G - c2.G) <= tolerance &&
                   Math.Abs(c1.B - c2.B) <= tolerance;
        }
    }
}
