/*
 * InitializeComponent builds a fixed layout: an ElsalorTabs control docked to fill the form holds
 * two ElsalorGroupBox panels, each with one button.
 */
using System;
using System.Windows.Forms;
using ZaldeZo;
using System.Drawing;

namespace ZaldeZo.Dialogs {
    /// <summary>
    /// This form exercises ElsalorTabs and ElsalorGroupBox with placeholder tabs, group boxes
    /// and buttons, and its TabChanged handler does nothing.
    /// </summary>
    public class TestForm : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        private ZaldeZo.Controls.ElsalorGroupBox elsalorGroupBox1;
        private System.Windows.Forms.Button button1;
        private ZaldeZo.Controls.ElsalorGroupBox elsalorGroupBox2;
        private System.Windows.Forms.Button button2;
        private ZaldeZo.Controls.ElsalorTabs elsalorTabs1;

        protected override void Dispose(bool disposing) {
            if(disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended on the tabs, both group boxes and the form before any property is
        /// set, and resumed at the end, so layout is not recalculated after each Add or size
        /// change.
        /// </summary>
        private void InitializeComponent() {
            this.elsalorTabs1 = new ZaldeZo.Controls.ElsalorTabs();
            this.elsalorGroupBox1 = new ZaldeZo.Controls.ElsalorGroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.elsalorGroupBox2 = new ZaldeZo.Controls.ElsalorGroupBox();
            this.button2 = new System.Windows.Forms.Button();
            this.elsalorTabs1.SuspendLayout();
            this.elsalorGroupBox1.SuspendLayout();
            this.elsalorGroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // elsalorTabs1
            // 
            this.elsalorTabs1.Controls.Add(this.elsalorGroupBox1);
            this.elsalorTabs1.Controls.Add(this.elsalorGroupBox2);
            this.elsalorTabs1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elsalorTabs1.Location = new System.Drawing.Point(0, 0);
            this.elsalorTabs1.Name = "elsalorTabs1";
            this.elsalorTabs1.Padding = new System.Windows.Forms.Padding(10, 5, 10, 0);
            this.elsalorTabs1.Size = new System.Drawing.Size(418, 329);
            this.elsalorTabs1.TabIndex = 2;
            this.elsalorTabs1.TabsFont = new System.Drawing.Font("Segoe UI", 12F);
            this.elsalorTabs1.Tabs = new ZaldeZo.Controls.ElsalorTabs.TabDefinition[] {
        new ZaldeZo.Controls.ElsalorTabs.TabDefinition { Icon = ImageResources.GetTabIcon(), Text = "Test 1" },
        new ZaldeZo.Controls.ElsalorTabs.TabDefinition { Icon = ImageResources.GetTabIcon(), Text = "Test 2" },
        new ZaldeZo.Controls.ElsalorTabs.TabDefinition { Icon = ImageResources.GetTabIcon(), Text = "Test 3" }};
            this.elsalorTabs1.TabChanged += new System.EventHandler(delegate(object sender, EventArgs e)
            {
            });
            // 
            // elsalorGroupBox1
            // 
            this.elsalorGroupBox1.Controls.Add(this.button1);
            this.elsalorGroupBox1.Location = new System.Drawing.Point(33, 89);
            this.elsalorGroupBox1.Name = "elsalorGroupBox1";
            this.elsalorGroupBox1.Size = new System.Drawing.Size(143, 176);
            this.elsalorGroupBox1.TabIndex = 0;
            this.elsalorGroupBox1.Text = "Test 1";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(36, 64);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // elsalorGroupBox2
            // 
            this.elsalorGroupBox2.Controls.Add(this.button2);
            this.elsalorGroupBox2.Location = new System.Drawing.Point(218, 89);
            this.elsalorGroupBox2.Name = "elsalorGroupBox2";
            this.elsalorGroupBox2.Size = new System.Drawing.Size(184, 176);
            this.elsalorGroupBox2.TabIndex = 1;
            this.elsalorGroupBox2.Text = "group box 2";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(30, 74);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // TestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(418, 329);
            this.Controls.Add(this.elsalorTabs1);
            this.Name = "TestForm";
            this.Text = "TestForm";
            this.elsalorTabs1.ResumeLayout(false);
            this.elsalorGroupBox1.ResumeLayout(false);
            this.elsalorGroupBox1.PerformLayout();
            this.elsalorGroupBox2.ResumeLayout(false);
            this.elsalorGroupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
