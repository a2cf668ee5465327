using System;
using System.Drawing;
using System.Windows.Forms;

namespace BluePower
{
    public partial class frmTemp
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        internal System.Windows.Forms.Timer tmrCheckAC;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.tmrCheckAC = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // tmrCheckAC
            // 
            this.tmrCheckAC.Enabled = true;
            this.tmrCheckAC.Interval = 5000;
            this.tmrCheckAC.Tick += new System.EventHandler(this.tmrCheckAC_Tick);
            // 
            // frmTemp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenu1;
            this.Name = "frmTemp";
            this.Text = "BluePower";
            this.ResumeLayout(false);
        }
    }
}
