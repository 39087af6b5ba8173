/*
 * Keeps node tooltips off by default. WndProc drops the tooltip notifications it matches before
 * the base TreeView sees them, and OnMouseMove clears ToolTipText on the node under the pointer.
 * Both read one flag, which the ShowNodeToolTips property sets together with the base property.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsTreeView : TreeView
    {
        // 内部状态：true 表示禁用节点 ToolTip
        private bool _disableNodeToolTips = true;

        public MsTreeView()
        {
            base.ShowNodeToolTips = false;
        }

        /// <summary>
        /// 控制是否显示节点 ToolTip
        /// value = true -> 允许显示；value = false -> 禁用显示
        /// </summary>
        public bool ShowNodeToolTips
        {
            get => !_disableNodeToolTips;
            // This property hides the base one rather than overriding it, so setting it through a
            // TreeView reference changes only the base value and leaves the flag unchanged.
            set
            {
                _disableNodeToolTips = !value;
                base.ShowNodeToolTips = value; // 让基类行为一致
            }
        }

        protected override void WndProc(ref Message m)
        {
            // WM_NOTIFY = 0x4E
            if (_disableNodeToolTips && m.Msg == 0x4E)
            {
                try
                {
                    var nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));

                    // 通知码 -10，以及 ToolTip 通知范围 -530..-520
                    if (nmhdr.code == -10 || (nmhdr.code >= -530 && nmhdr.code <= -520))
                    {
                        // 吞掉通知，防止系统创建 ToolTip
                        m.Result = IntPtr.Zero;
                        // Matched codes skip base.WndProc; other codes, messages and read failures
                        // fall through to it.
                        return;
                    }
                }
                catch
                {
                    // 忽略边界情况（消息体不完整等）
                }
            }

            base.WndProc(ref m);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // 再加一层“清空”保险
            if (_disableNodeToolTips)
            {
                var node = this.GetNodeAt(e.Location);
                if (node != null && !string.IsNullOrEmpty(node.ToolTipText))
                {
                    // The text is erased from the node itself, so it does not come back if
                    // tooltips are enabled later.
                    node.ToolTipText = string.Empty;
                }
            }
        }

        // WinForms 事件结构 NMHDR（用于读取 code）
        [StructLayout(LayoutKind.Sequential)]
        private struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }
    }
}
