using System.Drawing;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// The plugin's palette.
    /// </summary>
    public static class MsColor
    {
        public static readonly Color MsBlue = Color.FromArgb(60, 159, 230);
        public static readonly Color MsLightBlue = Color.FromArgb(226, 240, 251);
        public static readonly Color MsGray = Color.FromArgb(230, 233, 236);
        public static readonly Color MsBorderGray = Color.FromArgb(200, 207, 213);
        public static readonly Color MsRed = Color.FromArgb(230, 60, 60);
        public static readonly Color MsGreen = Color.FromArgb(60, 180, 90);
        public static readonly Color MsYellow = Color.FromArgb(240, 170, 30);
    }

    /// <summary>
    /// The plugin's fonts: bold for the selected tab title, regular for the others.
    /// </summary>
    public static class MsFont
    {
        public static readonly Font BlackFont = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
        public static readonly Font RegularFont = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
    }
}
