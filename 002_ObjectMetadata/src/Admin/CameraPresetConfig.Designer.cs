using ObjectMetadata.Admin;

namespace ObjectMetadata.Admin
{
    partial class CameraPresetConfig
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labelTitle;
        private ObjectMetadata.Common.MsBorderedTextBox textName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelName8;

        private System.Windows.Forms.Button buttonDevice;
        private ObjectMetadata.Common.MsBorderedTextBox textDevice;
        private System.Windows.Forms.Label labelDevice;
        private System.Windows.Forms.Label labelDevice8;

        private System.Windows.Forms.ComboBox comboAction;
        private System.Windows.Forms.Label labelAction;
        private System.Windows.Forms.Label labelAction8;

        private ObjectMetadata.Common.MsButtonSecond buttonTest;
        private ObjectMetadata.Common.MsButtonMain buttonSave;
        private System.Windows.Forms.Label warnName;
        private System.Windows.Forms.Label warnDevice;
        private System.Windows.Forms.Label warnAction;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.textName = new ObjectMetadata.Common.MsBorderedTextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.labelName8 = new System.Windows.Forms.Label();
            this.buttonDevice = new System.Windows.Forms.Button();
            this.textDevice = new ObjectMetadata.Common.MsBorderedTextBox();
            this.labelDevice = new System.Windows.Forms.Label();
            this.labelDevice8 = new System.Windows.Forms.Label();
            this.comboAction = new System.Windows.Forms.ComboBox();
            this.labelAction = new System.Windows.Forms.Label();
            this.labelAction8 = new System.Windows.Forms.Label();
            this.buttonTest = new ObjectMetadata.Common.MsButtonSecond();
            this.buttonSave = new ObjectMetadata.Common.MsButtonMain();
            this.warnName = new System.Windows.Forms.Label();
            this.warnDevice = new System.Windows.Forms.Label();
            this.warnAction = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelTitle.Location = new System.Drawing.Point(34, 29);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(196, 15);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.Text = "Action Preset Configuration";
            // 
            // textName
            // 
            this.textName.BackColor = System.Drawing.SystemColors.Window;
            this.textName.BorderColor = System.Drawing.Color.Black;
            this.textName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textName.BorderWidth = 1;
            this.textName.Location = new System.Drawing.Point(216, 65);
            this.textName.MaxLength = 128;
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(432, 23);
            this.textName.TabIndex = 6;
            this.textName.TextChanged += new System.EventHandler(this.textName_TextChanged);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(137, 68);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(47, 15);
            this.labelName.TabIndex = 5;
            this.labelName.Text = "Name";
            // 
            // labelName8
            // 
            this.labelName8.AutoSize = true;
            this.labelName8.ForeColor = System.Drawing.Color.Red;
            this.labelName8.Location = new System.Drawing.Point(127, 68);
            this.labelName8.Name = "labelName8";
            this.labelName8.Size = new System.Drawing.Size(13, 15);
            this.labelName8.TabIndex = 4;
            this.labelName8.Text = "*";
            // 
            // buttonDevice
            // 
            this.buttonDevice.Location = new System.Drawing.Point(654, 115);
            this.buttonDevice.Name = "buttonDevice";
            this.buttonDevice.Size = new System.Drawing.Size(117, 23);
            this.buttonDevice.TabIndex = 22;
            this.buttonDevice.Text = "Select ...";
            this.buttonDevice.UseVisualStyleBackColor = true;
            this.buttonDevice.Click += new System.EventHandler(this.buttonDevice_Click);
            // 
            // textDevice
            // 
            this.textDevice.BackColor = System.Drawing.SystemColors.Window;
            this.textDevice.BorderColor = System.Drawing.Color.Black;
            this.textDevice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textDevice.BorderWidth = 1;
            this.textDevice.Location = new System.Drawing.Point(216, 115);
            this.textDevice.Name = "textDevice";
            this.textDevice.ReadOnly = true;
            this.textDevice.Size = new System.Drawing.Size(432, 23);
            this.textDevice.TabIndex = 21;
            // 
            // labelDevice
            // 
            this.labelDevice.AutoSize = true;
            this.labelDevice.Location = new System.Drawing.Point(132, 118);
            this.labelDevice.Name = "labelDevice";
            this.labelDevice.Size = new System.Drawing.Size(52, 15);
            this.labelDevice.TabIndex = 20;
            this.labelDevice.Text = "Source";
            // 
            // labelDevice8
            // 
            this.labelDevice8.AutoSize = true;
            this.labelDevice8.ForeColor = System.Drawing.Color.Red;
            this.labelDevice8.Location = new System.Drawing.Point(121, 118);
            this.labelDevice8.Name = "labelDevice8";
            this.labelDevice8.Size = new System.Drawing.Size(13, 15);
            this.labelDevice8.TabIndex = 23;
            this.labelDevice8.Text = "*";
            // 
            // comboAction
            // 
            this.comboAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboAction.FormattingEnabled = true;
            this.comboAction.Location = new System.Drawing.Point(216, 165);
            this.comboAction.Name = "comboAction";
            this.comboAction.Size = new System.Drawing.Size(432, 23);
            this.comboAction.TabIndex = 25;
            this.comboAction.SelectedIndexChanged += new System.EventHandler(this.comboAction_SelectedIndexChanged);
            // 
            // labelAction
            // 
            this.labelAction.AutoSize = true;
            this.labelAction.Location = new System.Drawing.Point(137, 168);
            this.labelAction.Name = "labelAction";
            this.labelAction.Size = new System.Drawing.Size(49, 15);
            this.labelAction.TabIndex = 24;
            this.labelAction.Text = "Action";
            // 
            // labelAction8
            // 
            this.labelAction8.AutoSize = true;
            this.labelAction8.ForeColor = System.Drawing.Color.Red;
            this.labelAction8.Location = new System.Drawing.Point(125, 168);
            this.labelAction8.Name = "labelAction8";
            this.labelAction8.Size = new System.Drawing.Size(13, 15);
            this.labelAction8.TabIndex = 26;
            this.labelAction8.Text = "*";
            // 
            // buttonTest
            // 
            this.buttonTest.BackColor = System.Drawing.Color.White;
            this.buttonTest.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(207)))), ((int)(((byte)(213)))));
            this.buttonTest.BorderWidth = 1;
            this.buttonTest.Enable = true;
            this.buttonTest.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonTest.ForeColor = System.Drawing.Color.Black;
            this.buttonTest.Location = new System.Drawing.Point(349, 217);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(112, 32);
            this.buttonTest.TabIndex = 28;
            this.buttonTest.Text = "Test";
            this.buttonTest.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(159)))), ((int)(((byte)(230)))));
            this.buttonSave.BorderColor = System.Drawing.Color.Black;
            this.buttonSave.BorderWidth = 0;
            this.buttonSave.Enable = true;
            this.buttonSave.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonSave.ForeColor = System.Drawing.Color.White;
            this.buttonSave.Location = new System.Drawing.Point(213, 217);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(112, 32);
            this.buttonSave.TabIndex = 27;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // warnName
            // 
            this.warnName.AutoSize = true;
            this.warnName.ForeColor = System.Drawing.Color.Red;
            this.warnName.Location = new System.Drawing.Point(213, 91);
            this.warnName.Name = "warnName";
            this.warnName.Size = new System.Drawing.Size(204, 15);
            this.warnName.TabIndex = 29;
            this.warnName.Text = "Please input the correct Name";
            // 
            // warnDevice
            // 
            this.warnDevice.AutoSize = true;
            this.warnDevice.ForeColor = System.Drawing.Color.Red;
            this.warnDevice.Location = new System.Drawing.Point(213, 141);
            this.warnDevice.Name = "warnDevice";
            this.warnDevice.Size = new System.Drawing.Size(209, 15);
            this.warnDevice.TabIndex = 30;
            this.warnDevice.Text = "Please select source device first";
            // 
            // warnAction
            // 
            this.warnAction.AutoSize = true;
            this.warnAction.ForeColor = System.Drawing.Color.Red;
            this.warnAction.Location = new System.Drawing.Point(213, 191);
            this.warnAction.Name = "warnAction";
            this.warnAction.Size = new System.Drawing.Size(161, 15);
            this.warnAction.TabIndex = 31;
            this.warnAction.Text = "Please select action rule";
            // 
            // CameraPresetConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.warnAction);
            this.Controls.Add(this.warnDevice);
            this.Controls.Add(this.warnName);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.labelAction8);
            this.Controls.Add(this.comboAction);
            this.Controls.Add(this.labelAction);
            this.Controls.Add(this.buttonDevice);
            this.Controls.Add(this.textDevice);
            this.Controls.Add(this.labelDevice);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.labelName8);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelDevice8);
            this.Font = new System.Drawing.Font("等线", 9F);
            this.Name = "CameraPresetConfig";
            this.Size = new System.Drawing.Size(800, 700);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
