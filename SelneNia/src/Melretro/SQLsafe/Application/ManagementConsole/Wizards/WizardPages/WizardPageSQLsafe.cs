/*
 * Base user control for wizard pages: it holds display data (title, subtitle, avatar), a lazily
 * created bag of shared values and an optional activation predicate. The hosting wizard drives the
 * page through the internal On* methods, which raise the matching public events for the page's own
 * handlers. Validation raises PageBeforeValidating and then PageValidating, and returns the three
 * message collections that handlers fill. The dispatch controller is assigned exactly once by the
 * host. Command dispatch is refused by default until a derived page overrides Execute and
 * QueryStatus.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Indispensable;
using Indispensable.Collections;
using Indispensable.Mvc;

namespace Melretro.SQLsafe.Application.ManagementConsole.Wizards.WizardPages
{
    /// <summary>
    /// Implements IDispatchCommandTarget&lt;string&gt; so the wizard can route string-keyed
    /// commands to the page.
    /// </summary>
    internal class WizardPageSQLsafe : UserControl, IDispatchCommandTarget<string>
    {
        private string _title;
        private string _subTitle;
        private Image _avatar;
        /// <summary>
        /// Created on first read of Values, so it stays null until something asks for it.
        /// </summary>
        private NamedValues<object> _values;
        /// <summary>
        /// A null predicate makes IsActive return true.
        /// </summary>
        private ActivationPredicate _predicate;
        private DispatchController<string> _wizardDispatchController;

        /// <summary>
        /// Re-entrancy guard for OnPageChanged; true only while PageChanged handlers are running.
        /// </summary>
        private bool _pageChanging;

        private IContainer components;

        /// <summary>
        /// Leaves the predicate null, so IsActive is true until Predicate is assigned.
        /// </summary>
        protected WizardPageSQLsafe()
        {
            InitializeComponent();
        }

        public WizardPageSQLsafe(ActivationPredicate predicate)
            : this()
        {
            // Assigned after the chained constructor has run InitializeComponent.
            _predicate = predicate;
        }

        /// <summary>
        /// Gets or sets the avatar to use for this page.
        /// </summary>
        /// <value>The avatar.</value>
        public Image Avatar
        {
            get { return _avatar; }
            set { _avatar = value; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Null is stored as an empty string, but a page whose title was never set still
                // returns null.
                if (value == null)
                {
                    _title = string.Empty;
                    return;
                }
                _title = value;
            }
        }

        /// <summary>
        /// Gets or sets the subtitle.
        /// </summary>
        /// <value>The subtitle.</value>
        public string Subtitle
        {
            get
            {
                return _subTitle;
            }
            set
            {
                // Same rule as Title: null becomes empty, and an unset subtitle reads as null.
                if (value == null)
                {
                    _subTitle = string.Empty;
                    return;
                }
                _subTitle = value;
            }
        }

        /// <summary>
        /// Gets or sets the activation predicate.
        /// </summary>
        /// <value>The predicate.</value>
        public ActivationPredicate Predicate
        {
            get { return _predicate; }
            set { _predicate = value; }
        }

        /// <summary>
        /// Calls the predicate again on every read, so the answer can change as the wizard's state
        /// changes.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (_predicate == null)
                    return true;

                return _predicate();
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public NamedValues<object> Values
        {
            get
            {
                // Lazy creation means assigning null through the internal setter just makes the
                // next read return a fresh, empty collection.
                if (_values == null)
                {
                    _values = new NamedValues<object>();
                }
                return _values;
            }
            
            internal set { _values = value; }
        }

        /// <summary>
        /// Gets a flag indicating if this page can trigger linkage to
        /// show help.
        /// </summary>
        internal bool CanShowHelp
        {
            get
            {
                // True only while at least one handler is subscribed to ShowHelp.
                return ShowHelp != null;
            }
        }

        #region Hosting Routines

        /// <summary>
        /// Occurs when the help button is pressed on a page.
        /// </summary>
        public event EventHandler ShowHelp;
        protected internal void OnShowHelp()
        {
            if (ShowHelp != null)
                ShowHelp(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when wizard is about to validate page.
        /// </summary>
        /// <remarks>
        /// This event is fired before PageValidating event.
        /// </remarks>
        public event EventHandler PageBeforeValidating;
        internal void OnBeforeValidatingPage()
        {
            if (PageBeforeValidating != null)
                PageBeforeValidating(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when wizard is validating the page.
        /// </summary>
        public event EventHandler<PageValidatingEventArgs> PageValidating;
        private void OnValidatingPage(PageValidatingEventArgs e)
        {
            if (PageValidating != null)
                PageValidating(this, e);
        }

        /// <summary>
        /// Fires when a wizard page has changed, and the controls need to be reset.
        /// </summary>
        public event EventHandler PageChanged;

        protected void OnPageChanged()
        {
            // PageChanged handler can end up calling this function again; if we're
            // already in the process of handling a page change, skip this round.
            if (_pageChanging) return;

            try
            {
                _pageChanging = true;

                if (PageChanged != null)
                {
                    PageChanged(this, new EventArgs());
                }
            }
            finally
            {
                // Runs even when a handler throws; without it the flag would stay set and every
                // later page change would be skipped.
                _pageChanging = false;
            }
        }

        /// <summary>
        /// Occurs when the page has been loaded. Use this for initialization of the page content.
        /// </summary>
        public event EventHandler PageLoaded;
        internal void OnPageLoaded()
        {
            if (PageLoaded != null)
                PageLoaded(this, new EventArgs());
        }

        public event EventHandler PageEnter;
        internal void OnPageEnter()
        {
            if ( PageEnter != null ) PageEnter( this, new EventArgs() );
        }

        public event EventHandler PageEntered;
        internal void OnPageEntered()
        {
            if( PageEntered != null ) PageEntered( this, new EventArgs() );
        }

        public event EventHandler PageExit;
        internal void OnPageExit()
        {
            if( PageExit != null ) PageExit( this, new EventArgs() );
        }

        public event EventHandler PageExited;
        internal void OnPageExited()
        {
            if( PageExited != null ) PageExited( this, new EventArgs() );
        }

        /// <summary>
        /// Gets or sets the dispatch controller for this wizard.
        /// </summary>
        /// <value>The wizard dispatch controller.</value>
        /// <remarks>This property can be set only once.</remarks>
        internal DispatchController<string> WizardDispatchController
        {
            get
            {
                // Throws instead of returning null, so callers that are unsure should check
                // WizardDispatchControllerInitialized first.
                if (_wizardDispatchController == null)
                    throw new InvalidOperationException("WizardDispatchController has not been initialized.");

                return _wizardDispatchController;
            }
            set
            {
                // The set-once check comes before the null check, so a second assignment fails
                // even when its value is null.
                if (WizardDispatchControllerInitialized)
                    throw new InvalidOperationException("WizardDispatchController cannot be changed once it is set.");

                // The value goes through ArgumentAid.AssertNotNull before it is stored, which
                // keeps WizardDispatchControllerInitialized consistent with the getter.
                ArgumentAid.AssertNotNull(value, "WizardDispatchController");
                _wizardDispatchController = value;
            }
        }

        internal bool WizardDispatchControllerInitialized
        {
            get { return _wizardDispatchController != null; }
        }


        /// <summary>
        /// Validates the page
        /// </summary>
        ///<param name="silent">if set to true no errors will be shown.</param>
        /// <returns><b>true</b> if there are no critical msg; <b>false</b> otherwise.</returns>
        protected internal virtual bool TryValidatePage(bool silent)
        {
            Collection<ValidationMessage> t;
            // One variable takes all three out parameters, so each assignment overwrites the last;
            // only the boolean result is kept.
            return TryValidatePage(silent, out t, out t, out t);
        }

        /// <summary>
        /// Validates the page
        /// </summary>
        ///<param name="silent">if set to true no errors will be shown.</param>
        /// <returns><b>true</b> if there are no critical msg; <b>false</b> otherwise.</returns>
        protected internal virtual bool TryValidatePage(bool silent, out Collection<ValidationMessage> criticalMessages, out Collection<ValidationMessage> warningMessages, out Collection<ValidationMessage> infoMessages)
        {
            // PageBeforeValidating is raised first so handlers can prepare state that
            // PageValidating handlers then check.
            OnBeforeValidatingPage();

            // The silent flag travels in the event args, so each handler decides for itself
            // whether to show its messages.
            var pageValidatingEventArgs = new PageValidatingEventArgs(silent);
            OnValidatingPage(pageValidatingEventArgs);

            // The collections are taken from the args after every handler has run, so they contain
            // what all handlers added.
            criticalMessages = pageValidatingEventArgs.CriticalMessages;
            warningMessages = pageValidatingEventArgs.WarningMessages;
            infoMessages = pageValidatingEventArgs.InfoMessages;

            // The result depends only on Cancel, not on whether any collection holds messages; a
            // handler signals failure by setting Cancel.
            return !pageValidatingEventArgs.Cancel;
        }

        /// <summary>
        /// Returning false means the page does not handle the command; derived pages override this
        /// to act on commands they support.
        /// </summary>
        public virtual bool Execute(DispatchCommand<string> command)
        {
            return false;
        }

        /// <summary>
        /// False reports the command as unavailable for this page unless a derived page overrides
        /// it.
        /// </summary>
        public virtual bool QueryStatus(DispatchCommand<string> command)
        {
            return false;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, not when disposing is
            // false.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets font-based autoscaling from a 6 by 13 base and a default 700 by 400 size, with
        /// layout suspended until all values are in place.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "WizardPageSQLsafe";
            this.Size = new Size(700, 400);
            this.ResumeLayout(false);
        }
    }
}
