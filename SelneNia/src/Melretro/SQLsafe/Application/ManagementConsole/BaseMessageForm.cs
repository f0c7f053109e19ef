/*
 * Provides the same window tracking and message helpers as the wizard base form, but for
 * message-style windows built on SelneNiaOffice2007MessageForm; BaseMessageDialog derives from
 * it. Its static stack holds only BaseMessageForm instances, so its ActiveForm knows nothing of
 * open BaseForm windows, and the reverse. Loading pushes, closing pops the top, and all stack
 * access locks the stack's SyncRoot. The constructor presets the shared dispatch controller and
 * leaves the resource manager null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Indispensable.Mvc;
using SelneNia.UI.Screens.BaseForms;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    /// <summary>
    /// The base form for all forms. Defines general properties to access classes and variables that interact
    /// across forms.
    /// </summary>
    internal class BaseMessageForm : SelneNiaOffice2007MessageForm
    {
        /// <summary>
        /// One stack serves every BaseMessageForm subclass, including message dialogs. Because
        /// OnClosed pops whatever is on top, the top matches the newest open window only when
        /// windows close in the reverse order of loading.
        /// </summary>
        private static readonly Stack<BaseMessageForm> windowStack = new Stack<BaseMessageForm>();

        protected ResourceManager resourceManager;
        protected DispatchController<string> dispatchController;
        private IContainer components;

        #region Constructor / Destructor

        internal BaseMessageForm()
            : base()
        {
            resourceManager = null;
            // Every instance starts with the shared default controller; the property setter can
            // replace it and rejects null.
            dispatchController = DispatchController<String>.DefaultInstance;

            // Runs after the fields are set and only sets scaling, size and font.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties and access methods

        /// <summary>
        /// Get the currently open form
        /// </summary>
        public static BaseMessageForm ActiveForm
        {
            get
            {
                BaseMessageForm activeForm;

                lock (((ICollection)windowStack).SyncRoot)
                {
                    // Returns null when no message form is loaded; the lock is the one used by
                    // OnLoad and OnClosed.
                    activeForm = windowStack.Count > 0 ? windowStack.Peek() : null;
                }

                return activeForm;
            }
        }

        /// <summary>
        /// Get or set the ResourceManager for resources required by the form
        /// </summary>
        protected ResourceManager ResourceManager
        {
            get { return resourceManager; }
            set
            {
                if (value == null)
                {
                    // Null is refused here, though resourceManager itself stays null from the
                    // constructor until a value is set.
                    throw new ArgumentNullException("ResourceManager");
                }

                resourceManager = value;
            }
        }

        /// <summary>
        /// Get or set the <see cref="DispatchController{TOperation}"/> that will handle activation
        /// of the <see cref="DispatchTarget{TOperation}"/> that is connected to this instance.
        /// </summary>
        protected DispatchController<string> DispatchController
        {
            get { return dispatchController; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("DispatchController");
                }
                dispatchController = value;
            }
        }
        #endregion

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            // The push follows base.OnLoad, so while Load handlers run this window is not yet
            // ActiveForm.
            base.OnLoad(e);
            lock (((ICollection)windowStack).SyncRoot)
            {
                windowStack.Push(this);
            }
        }

        /// <summary>
        /// Resume the active window once this window is closed
        /// </summary>
        /// <param name="e">The data for this event</param>
        protected override void OnClosed(EventArgs e)
        {
            lock (((ICollection)windowStack).SyncRoot)
            {
                // An empty stack is left alone, since Pop on an empty Stack throws
                // InvalidOperationException.
                if (windowStack.Count > 0)
                {
                    windowStack.Pop();
                }
            }

            // Runs after the pop, so Closed handlers see the earlier window as ActiveForm.
            base.OnClosed(e);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Displays an informational message box which contains text.
        /// </summary>
        /// <param name="message"></param>
        protected void ShowInfoMessage(string message)
        {
            this.ShowMessageBox(message, MessageBoxType.Information);
        }

        /// <summary>
        /// Display an error message box which contains text.
        /// </summary>
        /// <param name="message"></param>
        protected void ShowErrorMessage(string message)
        {
            // Shows the Error icon with the title Error, the MessageBoxType name.
            this.ShowMessageBox(message, MessageBoxType.Error);
        }


        #endregion

        #region Private logic

        /// <summary>
        /// Displays a custom message box built with the message box parameters.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="type">The type.</param>
        private void ShowMessageBox(string message, MessageBoxType type)
        {
            // Build the message
            MessageDialog.Show(this, message, type.ToString(), type);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Sets 8.25-point Tahoma on a 292 by 266 client area; ResumeLayout(false) skips an
        /// immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 266);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "BaseForm";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
