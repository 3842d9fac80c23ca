/*
 * Embeds a DexMDIChildForm inside an ordinary control. When the control's window is created, it
 * moves the form's native window into itself. From then on it keeps the form filling its client
 * area on every resize, and passes any focus it receives on to the form. The Process methods
 * expose the base control's protected keyboard handling, so code holding this host can run
 * keystrokes through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET.Forms
{
    internal sealed class DexToNETFormHost : Control
    {
        #region Private Member Variables

        private DexMDIChildForm _childForm;

        #endregion

        #region Constructors

        internal DexToNETFormHost(DexMDIChildForm childForm)
        {
            if (childForm == null)
            {
                throw new ArgumentNullException("childForm");
            }

            _childForm = childForm;

            this.AllowDrop = false;
            this.Enabled = true;
            this.Dock = DockStyle.Fill;

            // Selectable lets the host take focus, which OnGotFocus then hands on to the child
            // form.
            this.SetStyle(ControlStyles.Selectable, true);
            this.UpdateStyles();
        }

        #endregion

        #region Control Overrides

        protected override void CreateHandle()
        {
            base.CreateHandle();

            // A disposed form is skipped here and in the handlers below, so the host can outlive
            // the form without touching its handle.
            if (!_childForm.IsDisposed)
            {
                Win32API.SetParent(_childForm.Handle, this.Handle);
            }

            // Sizes the newly reparented form at once instead of waiting for the next resize
            // event.
            this.OnResize(EventArgs.Empty);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            if (!_childForm.IsDisposed)
            {
                _childForm.Focus();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (!_childForm.IsDisposed)
            {
                Size clientSize = this.ClientSize;

                // Places the form at the origin over the whole client area. For example, an 800 by
                // 600 client area gives bounds 0, 0, 800, 600.
                _childForm.SetBoundsInternal(0, 0, clientSize.Width, clientSize.Height);
            }
        }

        internal bool ProcessKeyPreview(ref Message msg)
        {
            return base.ProcessKeyPreview(ref msg);
        }

        internal bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return base.ProcessCmdKey(ref msg, keyData);
        }

        internal bool ProcessMnemonic(Char charCode)
        {
            return base.ProcessMnemonic(charCode);
        }

        public bool ProcessDialogChar(char charCode)
        {
            return base.ProcessDialogChar(charCode);
        }

        public bool ProcessDialogKey(Keys keyData)
        {
            return base.ProcessDialogKey(keyData);
        }

        public bool ProcessKeyMessage(ref Message m)
        {
            return base.ProcessKeyMessage(ref m);
        }

        #endregion
    }
}
