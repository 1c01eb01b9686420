namespace midonet
{
    partial class Form1
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.tab = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnListen = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.updownPort = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboMidiOut = new System.Windows.Forms.ComboBox();
            this.comboMidiIn = new System.Windows.Forms.ComboBox();
            this.comboWaveIn = new System.Windows.Forms.ComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.btnCoonect = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.comboWaveOut = new System.Windows.Forms.ComboBox();
            this.updownPortC = new System.Windows.Forms.NumericUpDown();
            this.textServer = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.listMidiOut = new System.Windows.Forms.CheckedListBox();
            this.listMidiIn = new System.Windows.Forms.CheckedListBox();
            this.btnReflesh = new System.Windows.Forms.Button();
            this.trackWaveOutBooster = new System.Windows.Forms.TrackBar();
            this.label8 = new System.Windows.Forms.Label();
            this.tab.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownPort)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownPortC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackWaveOutBooster)).BeginInit();
            this.SuspendLayout();
            // 
            // tab
            // 
            this.tab.Controls.Add(this.tabPage1);
            this.tab.Controls.Add(this.tabPage2);
            this.tab.Location = new System.Drawing.Point(12, 12);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(594, 236);
            this.tab.TabIndex = 8;
            this.tab.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tab_Selecting);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.textBox1);
            this.tabPage1.Controls.Add(this.btnListen);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.updownPort);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.comboMidiOut);
            this.tabPage1.Controls.Add(this.comboMidiIn);
            this.tabPage1.Controls.Add(this.comboWaveIn);
            this.tabPage1.Location = new System.Drawing.Point(4, 21);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(586, 211);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "サーバーモード";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(6, 112);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(574, 93);
            this.textBox1.TabIndex = 17;
            // 
            // btnListen
            // 
            this.btnListen.Location = new System.Drawing.Point(392, 84);
            this.btnListen.Name = "btnListen";
            this.btnListen.Size = new System.Drawing.Size(188, 23);
            this.btnListen.TabIndex = 16;
            this.btnListen.Text = "りっすん(接続待機)";
            this.btnListen.UseVisualStyleBackColor = true;
            this.btnListen.Click += new System.EventHandler(this.btnListen_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(40, 89);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 12);
            this.label4.TabIndex = 15;
            this.label4.Text = "PORT";
            // 
            // updownPort
            // 
            this.updownPort.Location = new System.Drawing.Point(81, 87);
            this.updownPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.updownPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownPort.Name = "updownPort";
            this.updownPort.Size = new System.Drawing.Size(120, 19);
            this.updownPort.TabIndex = 14;
            this.updownPort.Value = new decimal(new int[] {
            17526,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 61);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 12);
            this.label3.TabIndex = 13;
            this.label3.Text = "MIDI OUT";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(32, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 12);
            this.label2.TabIndex = 12;
            this.label2.Text = "MIDI IN";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 12);
            this.label1.TabIndex = 11;
            this.label1.Text = "WAVE IN";
            // 
            // comboMidiOut
            // 
            this.comboMidiOut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMidiOut.FormattingEnabled = true;
            this.comboMidiOut.Location = new System.Drawing.Point(81, 58);
            this.comboMidiOut.Name = "comboMidiOut";
            this.comboMidiOut.Size = new System.Drawing.Size(499, 20);
            this.comboMidiOut.TabIndex = 10;
            // 
            // comboMidiIn
            // 
            this.comboMidiIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMidiIn.FormattingEnabled = true;
            this.comboMidiIn.Location = new System.Drawing.Point(81, 32);
            this.comboMidiIn.Name = "comboMidiIn";
            this.comboMidiIn.Size = new System.Drawing.Size(499, 20);
            this.comboMidiIn.TabIndex = 9;
            // 
            // comboWaveIn
            // 
            this.comboWaveIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboWaveIn.FormattingEnabled = true;
            this.comboWaveIn.Location = new System.Drawing.Point(81, 6);
            this.comboWaveIn.Name = "comboWaveIn";
            this.comboWaveIn.Size = new System.Drawing.Size(499, 20);
            this.comboWaveIn.TabIndex = 8;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.btnCoonect);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Controls.Add(this.comboWaveOut);
            this.tabPage2.Controls.Add(this.updownPortC);
            this.tabPage2.Controls.Add(this.textServer);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.listMidiOut);
            this.tabPage2.Controls.Add(this.listMidiIn);
            this.tabPage2.Location = new System.Drawing.Point(4, 21);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(586, 211);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "クライアントモード";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // btnCoonect
            // 
            this.btnCoonect.Location = new System.Drawing.Point(477, 178);
            this.btnCoonect.Name = "btnCoonect";
            this.btnCoonect.Size = new System.Drawing.Size(103, 23);
            this.btnCoonect.TabIndex = 24;
            this.btnCoonect.Text = "こねくと(接続)";
            this.btnCoonect.UseVisualStyleBackColor = true;
            this.btnCoonect.Click += new System.EventHandler(this.btnCoonect_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(11, 157);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(64, 12);
            this.label9.TabIndex = 23;
            this.label9.Text = "WAVE OUT";
            // 
            // comboWaveOut
            // 
            this.comboWaveOut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboWaveOut.FormattingEnabled = true;
            this.comboWaveOut.Location = new System.Drawing.Point(81, 154);
            this.comboWaveOut.Name = "comboWaveOut";
            this.comboWaveOut.Size = new System.Drawing.Size(499, 20);
            this.comboWaveOut.TabIndex = 22;
            // 
            // updownPortC
            // 
            this.updownPortC.Location = new System.Drawing.Point(391, 180);
            this.updownPortC.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.updownPortC.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownPortC.Name = "updownPortC";
            this.updownPortC.Size = new System.Drawing.Size(80, 19);
            this.updownPortC.TabIndex = 21;
            this.updownPortC.Value = new decimal(new int[] {
            17526,
            0,
            0,
            0});
            // 
            // textServer
            // 
            this.textServer.Location = new System.Drawing.Point(81, 180);
            this.textServer.Name = "textServer";
            this.textServer.Size = new System.Drawing.Size(304, 19);
            this.textServer.TabIndex = 20;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(25, 183);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 12);
            this.label5.TabIndex = 19;
            this.label5.Text = "SERVER";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(294, 3);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(55, 12);
            this.label6.TabIndex = 18;
            this.label6.Text = "MIDI OUT";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 3);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(43, 12);
            this.label7.TabIndex = 17;
            this.label7.Text = "MIDI IN";
            // 
            // listMidiOut
            // 
            this.listMidiOut.FormattingEnabled = true;
            this.listMidiOut.Location = new System.Drawing.Point(296, 18);
            this.listMidiOut.Name = "listMidiOut";
            this.listMidiOut.Size = new System.Drawing.Size(284, 130);
            this.listMidiOut.TabIndex = 1;
            // 
            // listMidiIn
            // 
            this.listMidiIn.FormattingEnabled = true;
            this.listMidiIn.Location = new System.Drawing.Point(3, 18);
            this.listMidiIn.Name = "listMidiIn";
            this.listMidiIn.Size = new System.Drawing.Size(284, 130);
            this.listMidiIn.TabIndex = 1;
            // 
            // btnReflesh
            // 
            this.btnReflesh.Location = new System.Drawing.Point(463, 4);
            this.btnReflesh.Name = "btnReflesh";
            this.btnReflesh.Size = new System.Drawing.Size(143, 23);
            this.btnReflesh.TabIndex = 10;
            this.btnReflesh.Text = "発音遅延の再調整";
            this.btnReflesh.UseVisualStyleBackColor = true;
            this.btnReflesh.Click += new System.EventHandler(this.btnReflesh_Click);
            // 
            // trackWaveOutBooster
            // 
            this.trackWaveOutBooster.AutoSize = false;
            this.trackWaveOutBooster.LargeChange = 6;
            this.trackWaveOutBooster.Location = new System.Drawing.Point(350, 4);
            this.trackWaveOutBooster.Maximum = 24;
            this.trackWaveOutBooster.Name = "trackWaveOutBooster";
            this.trackWaveOutBooster.Size = new System.Drawing.Size(107, 17);
            this.trackWaveOutBooster.TabIndex = 11;
            this.trackWaveOutBooster.Scroll += new System.EventHandler(this.trackWaveOutBooster_Scroll);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(238, 4);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(106, 12);
            this.label8.TabIndex = 12;
            this.label8.Text = "WAVE OUT BOOST";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(618, 260);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.trackWaveOutBooster);
            this.Controls.Add(this.btnReflesh);
            this.Controls.Add(this.tab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "みどねっと - MIDI on NETWORK v1.01";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.tab.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownPort)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownPortC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackWaveOutBooster)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tab;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button btnListen;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown updownPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboMidiOut;
        private System.Windows.Forms.ComboBox comboMidiIn;
        private System.Windows.Forms.ComboBox comboWaveIn;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox comboWaveOut;
        private System.Windows.Forms.NumericUpDown updownPortC;
        private System.Windows.Forms.TextBox textServer;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckedListBox listMidiOut;
        private System.Windows.Forms.CheckedListBox listMidiIn;
        private System.Windows.Forms.Button btnCoonect;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnReflesh;
        private System.Windows.Forms.TrackBar trackWaveOutBooster;
        private System.Windows.Forms.Label label8;
    }
}
