namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    partial class XYPlotControl
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.XYPlotContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetScalingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plotScrollBar = new System.Windows.Forms.HScrollBar();
            this.XYPlotContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // XYPlotContextMenuStrip
            // 
            this.XYPlotContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetScalingToolStripMenuItem,
            this.copyToClipboardToolStripMenuItem,
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem});
            this.XYPlotContextMenuStrip.Name = "ChromatogramContextMenuStrip";
            this.XYPlotContextMenuStrip.Size = new System.Drawing.Size(175, 114);
            this.XYPlotContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.XYPlotContextMenuStrip_Opening);
            // 
            // resetScalingToolStripMenuItem
            // 
            this.resetScalingToolStripMenuItem.Image = Resource1.resetScale16;
            this.resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
            this.resetScalingToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.resetScalingToolStripMenuItem.Text = BrimerelFisher.CommonCore.MassSpecPlot.Controls.ControlsResource.ResetScaling;
            this.resetScalingToolStripMenuItem.Click += new System.EventHandler(this.resetScalingToolStripMenuItem_Click);
            // 
            // copyToClipboardToolStripMenuItem
            // 
            this.copyToClipboardToolStripMenuItem.Image = Resource1.clipboardAdd16;
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.copyToClipboardToolStripMenuItem.Text = BrimerelFisher.CommonCore.MassSpecPlot.Controls.ControlsResource.CopyToClipboard;
            this.copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Image = Resource1.undo16;
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.undoToolStripMenuItem.Text = BrimerelFisher.CommonCore.MassSpecPlot.Controls.ControlsResource.UndoZoom;
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // redoToolStripMenuItem
            // 
            this.redoToolStripMenuItem.Image = Resource1.redo16;
            this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            this.redoToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.redoToolStripMenuItem.Text = BrimerelFisher.CommonCore.MassSpecPlot.Controls.ControlsResource.RedoZoom;
            this.redoToolStripMenuItem.Click += new System.EventHandler(this.redoToolStripMenuItem_Click);
            // 
            // plotScrollBar
            // 
            this.plotScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.plotScrollBar.Enabled = false;
            this.plotScrollBar.Location = new System.Drawing.Point(0, 139);
            this.plotScrollBar.MaximumSize = new System.Drawing.Size(0, 15);
            this.plotScrollBar.Name = "plotScrollBar";
            this.plotScrollBar.Size = new System.Drawing.Size(150, 11);
            this.plotScrollBar.TabIndex = 3;
            this.plotScrollBar.Visible = false;
            // 
            // XYPlotControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.plotScrollBar);
            this.Name = "XYPlotControl";
            this.XYPlotContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The plot scroll bar.
        /// </summary>
        private System.Windows.Forms.HScrollBar plotScrollBar;
    }
}
