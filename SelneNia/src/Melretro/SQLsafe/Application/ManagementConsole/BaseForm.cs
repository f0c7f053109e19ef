/*
 * Serves as the base window for wizard-style forms and keeps a static stack of loaded BaseForm
 * instances, so ActiveForm can return the newest one still open. OnLoad pushes the form after the
 * base load handling, and OnClosed removes the closing form before the base close handling. Every access
 * to the stack locks the same object. Subclasses get a dispatch controller preset to the shared
 * default instance and a resource manager they must set themselves. They also get helpers that
 * show an information or error message through MessageDialog, with the type name as the title.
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
    internal class BaseForm : SelneNiaOffice2007WizardForm
    {
        /// <summary>
        /// Static, and therefore one stack for all BaseForm subclasses together; BaseMessageForm
        /// keeps its own. A closing form is removed wherever it sits, so the top stays the newest
        /// open form whatever order forms close in.
        /// </summary>
        private static readonly Stack<BaseForm> windowStack = new Stack<BaseForm>();

        /// <summary>
        /// Null until a subclass assigns it; the ResourceManager setter refuses null, but the field
        /// can also be written directly.
        /// </summary>
        protected ResourceManager resourceManager;
        protected DispatchController<string> dispatchController;
        private IContainer components;

        #region Constructor / Destructor

        internal BaseForm()
            : base()
        {
            resourceManager = null;
            dispatchController = DispatchController<String>.DefaultInstance;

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
        public static BaseForm ActiveForm
        {
            get
            {
                BaseForm activeForm;

                // Uses the same lock object as OnLoad and OnClosed, so a read never overlaps a
                // push or pop.
                lock (((ICollection)windowStack).SyncRoot)
                {
                    // Null when no BaseForm is loaded, as before the first load or after the last
                    // close.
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
            // base.OnLoad raises the Load event first, so this form's Load handlers still see the
            // previous form as ActiveForm.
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
                // The check keeps Pop from throwing InvalidOperationException on an empty stack.
                if (windowStack.Count > 0 && windowStack.Peek() == this)
                {
                    windowStack.Pop();
                }
                else if (windowStack.Contains(this))
                {
                    // ToArray lists the top first, so push back from the bottom to keep the order.
                    BaseForm[] forms = windowStack.ToArray();
                    windowStack.Clear();
                    for (int i = forms.Length - 1; i >= 0; i--)
                    {
                        if (forms[i] != this)
                        {
                            windowStack.Push(forms[i]);
                        }
                    }
                }
            }

            // Closed handlers run after the pop and see the previously loaded form as ActiveForm.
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
            // Shows the Information icon with the title Information, which comes from
            // MessageBoxType.ToString.
            this.ShowMessageBox(message, MessageBoxType.Information);
        }

        /// <summary>
        /// Display an error message box which contains text.
        /// </summary>
        /// <param name="message"></param>
        protected void ShowErrorMessage(string message)
        {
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
