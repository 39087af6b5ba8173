using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// A rich text box that appends coloured runs of text and opens clickable links by tracking
    /// their character ranges.
    /// </summary>
    public class MsRtfTextBox : RichTextBox
    {
        /// <summary>
        /// Each link's range is recorded when it is appended. If the text is edited by any other
        /// means, these ranges can stop matching the text.
        /// </summary>
        private readonly List<LinkInfo> links = new List<LinkInfo>();

        public MsRtfTextBox()
        {
            // 启用多行
            Multiline = true;

            // 订阅事件
            MouseMove += RichTextBox_MouseMove;
            MouseDown += RichTextBox_MouseDown;
            MouseLeave += RichTextBox_MouseLeave;
        }

        /// <summary>
        /// 追加文本（附带颜色）
        /// </summary>
        public void AppendText(string text, Color color, bool isLink)
        {
            // The start and end positions are read before and after appending, so that only the
            // new run gets the style.
            int start = TextLength;
            base.AppendText(text); // 直接调用基类方法
            int end = TextLength;

            Select(start, end - start);
            SelectionColor = color;
            // Each appended run gets a new Font that is based on the control's current font.
            SelectionFont = new Font(Font, isLink ? FontStyle.Underline : FontStyle.Regular);
            // The caret is moved to the end and the selection is cleared, so the next append does
            // not pick up this run's style.
            SelectionStart = TextLength;
            DeselectAll();
        }

        /// <summary>
        /// 追加可点击的链接文本
        /// </summary>
        public void AppendLink(string text, string url)
        {
            // StartIndex is the TextLength before appending and Length what the append added to it,
            // which is less than the text's length where the control stores a line break as one
            // character.
            int start = TextLength;
            base.AppendText(text); // 直接调用基类方法
            int end = TextLength;

            // 设置样式
            Select(start, end - start);
            SelectionColor = Color.Blue;
            SelectionFont = new Font(Font, FontStyle.Underline);
            SelectionStart = TextLength;
            DeselectAll();

            // 记录链接位置
            links.Add(new LinkInfo
            {
                Text = text,
                Url = url,
                StartIndex = start,
                Length = end - start
            });
        }

        private void RichTextBox_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = new Point(e.X, e.Y);
            // The nearest character to the pointer is used, so a point past the end of a line maps
            // to the closest character; a point past the end of the text is on none.
            int charIndex = IsPastText(pos) ? -1 : GetCharIndexFromPosition(pos);

            bool foundLink = false;
            foreach (LinkInfo link in links)
            {
                // The range is half-open: a link at 5 with length 4 covers indexes 5 to 8.
                if (charIndex >= link.StartIndex && charIndex < link.StartIndex + link.Length)
                {
                    foundLink = true;
                    break;
                }
            }

            // The cursor is set on every move. Outside a link it goes back to the text beam.
            Cursor = foundLink ? Cursors.Hand : Cursors.IBeam;
        }

        private void RichTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            // 只触发左键点击
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            Point pos = new Point(e.X, e.Y);
            int charIndex = IsPastText(pos) ? -1 : GetCharIndexFromPosition(pos);

            foreach (LinkInfo link in links)
            {
                if (charIndex >= link.StartIndex && charIndex < link.StartIndex + link.Length)
                {
                    try
                    {
                        // 打开URL
                        if (link.Url.StartsWith("http"))
                        {
                            Process.Start(new ProcessStartInfo(link.Url) { UseShellExecute = true });
                        }
                        else if (link.Url.StartsWith("mailto"))
                        {
                            Process.Start(link.Url);
                        }
                        else // 自定义协议或内部事件
                        {
                            // Any other scheme is only shown in a message box and is never run.
                            MessageBox.Show($"打开链接: {link.Url}", "链接点击");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show($"无法打开链接: {ex.Message}", "错误");
                    }
                    // Only the first matching link is handled.
                    break;
                }
            }
        }

        /// <summary>
        /// True for a point below the text or right of its end, which GetCharIndexFromPosition can
        /// still map to a character of the last line.
        /// </summary>
        private bool IsPastText(Point pos)
        {
            Point end = GetPositionFromCharIndex(TextLength);
            return pos.Y >= end.Y + Font.Height || (pos.Y >= end.Y && pos.X >= end.X);
        }

        private void RichTextBox_MouseLeave(object sender, System.EventArgs e)
        {
            Cursor = Cursors.Default;
        }

        private class LinkInfo
        {
            public string Text { get; set; }
            public string Url { get; set; }
            public int StartIndex { get; set; }
            public int Length { get; set; }
        }
    }
}
