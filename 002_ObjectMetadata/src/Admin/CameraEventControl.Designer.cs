using ObjectMetadata.Common;

namespace ObjectMetadata.Admin
{
  partial class CameraEventControl
  {
    /// <summary> 
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// 组件使用的数据列表
    /// </summary>
    private System.Windows.Forms.DataGridView dataEvent;
    private System.Windows.Forms.DataGridViewTextBoxColumn colEvent;
    private DataGridViewLinkTextColumn colCamera;
    private DataGridViewDoubleImageButtonColumn colOperation;

    /// <summary> 
    /// 清理所有正在使用的资源。
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing && (toolTip != null))
      {
        toolTip.Dispose();
        toolTip = null;
      }

      base.Dispose(disposing);
    }

    #region Windows 窗体设计器生成的代码

    /// <summary> 
    /// 设计器支持所需的方法 - 不要修改
    /// 使用代码编辑器修改此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      this.dataEvent = new System.Windows.Forms.DataGridView();
      this.colEvent = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colCamera = new ObjectMetadata.Common.DataGridViewLinkTextColumn();
      this.colOperation = new ObjectMetadata.Common.DataGridViewDoubleImageButtonColumn();
      ((System.ComponentModel.ISupportInitialize)(this.dataEvent)).BeginInit();
      this.SuspendLayout();
      // 
      // dataEvent
      // 
      this.dataEvent.AllowUserToAddRows = false;
      this.dataEvent.AllowUserToDeleteRows = false;
      this.dataEvent.AllowUserToResizeColumns = false;
      this.dataEvent.AllowUserToResizeRows = false;
      this.dataEvent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
      this.dataEvent.BackgroundColor = System.Drawing.Color.White;
      this.dataEvent.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.dataEvent.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(207)))), ((int)(((byte)(213)))));
      dataGridViewCellStyle1.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(207)))), ((int)(((byte)(213)))));
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.dataEvent.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.dataEvent.ColumnHeadersHeight = 36;
      this.dataEvent.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colEvent,
            this.colCamera,
            this.colOperation});
      this.dataEvent.EnableHeadersVisualStyles = false;
      this.dataEvent.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(233)))), ((int)(((byte)(236)))));
      this.dataEvent.Location = new System.Drawing.Point(27, 35);
      this.dataEvent.Name = "dataEvent";
      this.dataEvent.ReadOnly = true;
      this.dataEvent.RowHeadersVisible = false;
      this.dataEvent.RowHeadersWidth = 51;
      this.dataEvent.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      this.dataEvent.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.White;
      this.dataEvent.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
      this.dataEvent.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
      this.dataEvent.RowTemplate.DefaultCellStyle.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
      this.dataEvent.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.White;
      this.dataEvent.RowTemplate.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
      this.dataEvent.RowTemplate.Height = 36;
      this.dataEvent.Size = new System.Drawing.Size(745, 530);
      this.dataEvent.TabIndex = 0;
      this.dataEvent.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.dataEvent_SortCompare);
      // 
      // colEvent
      // 
      this.colEvent.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.colEvent.FillWeight = 30F;
      this.colEvent.HeaderText = "Event";
      this.colEvent.MinimumWidth = 6;
      this.colEvent.Name = "colEvent";
      this.colEvent.ReadOnly = true;
      // 
      // colCamera
      // 
      this.colCamera.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.colCamera.FillWeight = 70F;
      this.colCamera.HeaderText = "Device";
      this.colCamera.MinimumWidth = 6;
      this.colCamera.Name = "colCamera";
      this.colCamera.ReadOnly = true;
      // 
      // colOperation
      // 
      this.colOperation.HeaderText = "Operation";
      this.colOperation.LeftButtonHoverImage = null;
      this.colOperation.LeftButtonImage = null;
      this.colOperation.MinimumWidth = 6;
      this.colOperation.Name = "colOperation";
      this.colOperation.ReadOnly = true;
      this.colOperation.RightButtonHoverImage = null;
      this.colOperation.RightButtonImage = null;
      this.colOperation.SingleButtonHoverImage = null;
      this.colOperation.SingleButtonImage = null;
      this.colOperation.Width = 125;
      // 
      // CameraEventControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.dataEvent);
      this.Name = "CameraEventControl";
      this.Size = new System.Drawing.Size(800, 600);
      ((System.ComponentModel.ISupportInitialize)(this.dataEvent)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion

    private System.Windows.Forms.ToolTip toolTip;
  }
}
