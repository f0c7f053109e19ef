/*
 * Runs a multi-page wizard inside one form. Pages are queued by AddPage, moved into the live
 * collection when the form loads, and shown one at a time in a panel while a side tab strip
 * mirrors them. Back, Next, Finish, Cancel, Help, the title, the subtitle and each tab item are
 * bound as string commands on a dispatch controller whose target is this form, so Execute performs
 * them and QueryStatus sets their text and enabled state. Moving to a page first exits and
 * validates the current page, then backs off to the nearest earlier active page whose predecessors
 * all validate. Finish validates every active page in order, and all pages share one NamedValues
 * store for passing data between steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Indispensable;
using Indispensable.Collections;
using Indispensable.Mvc;
using Melretro.SQLsafe.Application.ManagementConsole.Wizards.WizardPages;

namespace Melretro.SQLsafe.Application.ManagementConsole.Wizards
{
#region WizardDialog Class
/// -------------------------------------------------------------------------------------
/// <summary>
/// Summary description for WizardDialog.
/// </summary>
/// -------------------------------------------------------------------------------------
internal class WizardDialog : BaseForm, IDispatchCommandTarget<string>
{
    #region Type Definitions
    private delegate void AddPageDelegate(string name, WizardPageSQLsafe page);
    /// <summary>
    /// Used with Invoke so that SelectPage and CanFinish run on the form's UI thread and hand their
    /// bool result back to the calling thread.
    /// </summary>
    private delegate bool SelectPageDelegate(string name);
    private delegate bool CanFinishDelegate(bool selectOnFailure, bool showMessages);

    /// <summary>
    /// Keeps page entries in the order they were added while letting them be looked up by page
    /// name, so the same entry is reachable by position (the current index) and by name (command
    /// IDs).
    /// </summary>
    private class PageEntryCollection : System.Collections.ObjectModel.KeyedCollection<string, PageEntry>
    {
        protected override string GetKeyForItem( PageEntry entry )
        {
            return entry.Name;
        }

        /// <summary>
        /// Returns the position of the named entry in insertion order, or -1 for a null or unknown
        /// name. The checks come first so that a missing name yields -1 instead of the indexer
        /// throwing.
        /// </summary>
        public int IndexOf( string name )
        {
            if( name == null )
                return -1;

            if( Contains( name ) == false )
                return -1;

            return base.IndexOf( this[name] );
        }
    }

    /// <summary>
    /// Bundles a page's name, its tab-strip item and the page control, so that one lookup by name
    /// gives everything needed to show the page and update its tab.
    /// </summary>
    private class PageEntry
    {
        private readonly Trio<string, SelectionItem, WizardPageSQLsafe> _entry;

        public PageEntry( string name, SelectionItem item, WizardPageSQLsafe page )
        {
            this._entry = new Trio<string, SelectionItem, WizardPageSQLsafe>( name, item, page );
        }

        public string Name
        {
            get { return _entry.Value1; }
        }
        public SelectionItem SelectionItem
        {
            get { return _entry.Value2; }
        }
        public WizardPageSQLsafe Page
        {
            get { return _entry.Value3; }
        }

        /// <summary>
        /// Two entries are equal when their underlying Trio values are equal. The Pages property
        /// relies on this when it skips entries already added to the combined list.
        /// </summary>
        public override bool Equals( object obj )
        {
            if( !( obj is PageEntry ) ) 
                return false;

            return _entry.Equals(((PageEntry) obj)._entry);
        }
        public override int GetHashCode()
        {
            return _entry.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format( "Name: {0}, SelectionItem: {1}, Page: {2}", _entry.Value1, _entry.Value2, _entry.Value3 );
        }
    }
    #endregion
    #region Wizard Command IDs

    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The name of the dispatchcommand that requests help for the wizard.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    protected const string Dispid_Help = "WizardDialog_Help";
        /// -------------------------------------------------------------------------------------
        /// <summary>
        /// The name of the dispatchcommand that requests a wizard cancel.
        /// </summary>
        /// -------------------------------------------------------------------------------------
        protected const string Dispid_Cancel = "WizardDialog_Cancel";
        /// -------------------------------------------------------------------------------------
        /// <summary>
        /// The name of the dispatchcommand that requests a wizard finish.
        /// </summary>
        /// -------------------------------------------------------------------------------------
        protected const string Dispid_Finish = "WizardDialog_Finish";
        /// -------------------------------------------------------------------------------------
        /// <summary>
        /// The name of the dispatchcommand that requests navigation to the next wizard page.
        /// </summary>
        /// -------------------------------------------------------------------------------------
        protected const string Dispid_Next = "WizardDialog_Next";
        /// -------------------------------------------------------------------------------------
        /// <summary>
        /// The name of the dispatchcommand that requests navigation to the previous wizard
        /// page.
        /// </summary>
        /// -------------------------------------------------------------------------------------
        protected const string Dispid_Back = "WizardDialog_Back";

        /// -------------------------------------------------------------------------------------
        /// <summary>
        /// The name of the dispatchcommand that sets the title of the wizard.
        /// </summary>
        /// -------------------------------------------------------------------------------------
        protected const string Dispid_Title = "WizardDialog_Title";

        /// -------------------------------------------------------------------------------------
        /// <summary>
        /// The name of the dispatchcommand that sets the subtitle of the wizard.
        /// </summary>
        /// -------------------------------------------------------------------------------------
        protected const string Dispid_Subtitle = "WizardDialog_Subtitle";
    #endregion

    #region Fields
    private readonly PageEntryCollection _pageCollection;
    /// <summary>
    /// Index into _pageCollection of the page now shown. It is -1 while no page is selected, which
    /// is its state from construction until the form loads.
    /// </summary>
    private int _currentPageIndex;
    private bool _showHelp;
    private string _finishVerb;
    private Image _avatar;
    /// <summary>
    /// One store handed to every page as it is added, so values set on one step can be read by
    /// later steps and by the wizard's owner through Values.
    /// </summary>
    private readonly NamedValues<object> _values;
    private readonly DispatchController<string> _wizardDispatchController;

    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// A colleciton of help items keyed by page names
    /// </summary>
    /// -------------------------------------------------------------------------------------
    protected Dictionary<string, string> _helpTopics;

    /// <summary>
    /// Holds pages added through the public AddPage until WizardDialog_Load moves them, in order,
    /// into _pageCollection and onto the tab strip.
    /// </summary>
    private readonly PageEntryCollection _preCachePages;
    private IContainer components;

    private TableLayoutPanel tableLayoutPanel1;
    private Panel _pnlPageContainer;
    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The picturebox where avatar images are stored for display for wizard pages.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    protected PictureBox _picAvatar;
    private SelectionTabControl _tab;

    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The panel that contains the wizard buttons.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    protected Panel _pnlHeader;
    private ShadowLabel _lblSubtitle;
    private ShadowLabel shadowLabel1;
    private ShadowLabel _lblTitle;

    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The Wizard cancel ButtonX.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    private DevComponents.DotNetBar.ButtonX _btnCancel;
    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The Wizard help ButtonX.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    private DevComponents.DotNetBar.ButtonX _btnHelp;
    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The Wizard back ButtonX.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    private DevComponents.DotNetBar.ButtonX _btnBack;
    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The Wizard next ButtonX.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    private DevComponents.DotNetBar.ButtonX _btnNext;
    /// -------------------------------------------------------------------------------------
    /// <summary>
    /// The Wizard finish ButtonX.
    /// </summary>
    /// -------------------------------------------------------------------------------------
    private DevComponents.DotNetBar.ButtonX _btnFinish;
    #endregion

    #region WizardDialog Constructor
    /// <summary>
    /// Sets up empty page collections and binds each wizard command ID to its control with a
    /// default caption. The final CaptureTarget makes this form the target, so the controller
    /// routes those commands to Execute and QueryStatus.
    /// </summary>
    public WizardDialog()
    {
        InitializeComponent();

        // InitializeComponent does not create a container, so one is made here. The private
        // AddPage adds each page to it, and Dispose then disposes the pages along with the form.
        if( components == null )
        {
            components = new Container();
        }
            
        // -1 marks that no page is selected yet, which tells WizardDialog_Load to select the first
        // active page.
        _currentPageIndex = -1;
        _pageCollection = new PageEntryCollection();
        _preCachePages = new PageEntryCollection();
        _showHelp = false;
        _finishVerb = "Finish";

        _values = new NamedValues<object>();

        // _wizardDispatchController is used by the WizardPages to perform Forward, Back,
        // Cancel & Finish commands.             
        _wizardDispatchController = new DispatchController<string>();
        _wizardDispatchController.TextResourceManager = DispatchController.TextResourceManager;
        WizardDispatchController.CommandDefault.Visible = false;
        WizardDispatchController.CommandDefault.Enabled = true;
        WizardDispatchController.BindCommand( Dispid_Title, "", new object[] { _lblTitle } );
        WizardDispatchController.BindCommand( Dispid_Subtitle, "", new object[] { _lblSubtitle } );
        WizardDispatchController.BindCommand( Dispid_Back, "< &Back", new object[] { _btnBack } );
        WizardDispatchController.BindCommand( Dispid_Cancel, "&Cancel", new object[] { _btnCancel } );
        WizardDispatchController.BindCommand( Dispid_Finish, "&Finish", new object[] { _btnFinish } );
        WizardDispatchController.BindCommand( Dispid_Help, "&Help", new object[] { _btnHelp } );
        WizardDispatchController.BindCommand( Dispid_Next, "&Next >", new object[] { _btnNext } );
        WizardDispatchController.CaptureTarget( this );

        // Put the objects in the SelectionTabControl under the control of the dispatch controller,
        // which allows them to manage their own state: text & enabled.
        SelectionItem.AddBinderFactory<string>();

        _helpTopics = new Dictionary<string, string>();
    }
    #endregion
    #region Properties

    /// <summary>
    /// Returns a read-only snapshot of every page, whether loaded or still queued. When both
    /// collections hold entries, loaded pages come first and queued pages follow, and an entry
    /// equal to one already added is skipped. The list is rebuilt on every read, so changes to it
    /// do not touch the wizard.
    /// </summary>
    [Browsable( false )]
    protected IList<WizardPageSQLsafe> Pages
    {
        get 
        {
            List<WizardPageSQLsafe> pages = new List<WizardPageSQLsafe>();

            if ( _pageCollection.Count > 0 && _preCachePages.Count > 0 )
            {
                PageEntryCollection combined = new PageEntryCollection();
                foreach( PageEntry pageEntry in _pageCollection )
                    if( !combined.Contains( pageEntry ) )
                        combined.Add( pageEntry );
                foreach( PageEntry pageEntry in _preCachePages )
                    if( !combined.Contains( pageEntry ) )
                        combined.Add( pageEntry );
                foreach( PageEntry pageEntry in combined )
                    pages.Add( pageEntry.Page );
            }
            else if ( _pageCollection.Count > 0 )
            {
                foreach( PageEntry pageEntry in _pageCollection )
                    pages.Add( pageEntry.Page );
            }
            else if ( _preCachePages.Count > 0 )
            {
                foreach( PageEntry pageEntry in _preCachePages )
                    pages.Add( pageEntry.Page );
            }

            return pages.AsReadOnly();
        }
    }

    [Browsable( false )]
    public NamedValues<object> Values
    {
        get { return _values; }
    }

    /// <summary>
    /// When true, displays the Help button.
    /// </summary>
    public bool  ShowHelp
    {
        get { return _showHelp; }
        set { _showHelp = value; }
    }

    /// <summary>
    /// Gets or sets the avatar.
    /// </summary>
    /// <value>The avatar.</value>
    public Image Avatar
    {
        get { return _avatar; }
        set 
        {
            _avatar = value; 
            // The new image shows at once only when no page is selected. Otherwise it serves as
            // the fallback that SelectPage uses for pages without their own avatar.
            if ( !IsPageIndexValid( _currentPageIndex ) )
                _picAvatar.Image = value;
        }
    }

    public string FinishVerb
    {
        set
        {
            // Null or empty falls back to "Finish". The button text is updated here, and
            // QueryStatus copies the same verb onto the Finish command.
            if( string.IsNullOrEmpty( value ) )
                _finishVerb = "Finish";
            else
                _finishVerb = value;
            _btnFinish.Text = _finishVerb;
        }
        get{ return _finishVerb; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is complete.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is complete; otherwise, <c>false</c>.
    /// </value>
    protected bool IsComplete
    {
        // Validates every active page without showing messages or moving the selection, so reading
        // this property can be slow when pages run expensive checks.
        get { return CanFinish( false, false ); }
    }

    /// <summary>
    /// Gets the wizard's dispatch controller.
    /// </summary>
    /// <value>The wizard's dispatch controller.</value>
    protected DispatchController<string> WizardDispatchController
    {
        get { return _wizardDispatchController; }
    }
    
    #endregion
    #region Event Controllers

    /// <summary>
    /// Called when [wizard page show help].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e"><see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void WizardPage_ShowHelp( object sender, EventArgs e )
    {
        ShowCurrentPageHelp();
    }

    /// <summary>
    /// Shows the current page help.
    /// </summary>
    protected void ShowCurrentPageHelp()
    {
        // Shows nothing when the current page has no entry in _helpTopics. Topics are stored by
        // AddPage under the page's name.
        string pageName = GetCurrentPageName();
        if ( _helpTopics.ContainsKey( pageName ) )
            SelneNia.HelpTopics.ShowHelpTopic( _helpTopics[pageName] );
    }

    /// <summary>
    /// Adds the specified page to the navigator.
    /// </summary>
    /// <param name="name">The name of the page. This is used when navigating to the page.</param>
    /// <param name="page">The page to add.</param>
    /// <param name="help">The page's help link.</param>
    public void AddPage( string name, WizardPageSQLsafe page, string help )
    {
        // Names must be unique across the queued and loaded collections, because both are keyed by
        // name and the name also becomes the page's dispatch command ID.
        ArgumentAid.AssertNotNull( name, "name" );
        ArgumentAid.AssertNotNull( page, "page" );
        if ( _preCachePages.Contains( name ) || _pageCollection.Contains( name ) )
            throw new InvalidOperationException( string.Format( "The Wizard already contains a pageEntry with the name \"{0}.\"", name ) );

        // A page keeps the first wizard controller it was given. Re-adding it to the same wizard's
        // controller passes this check, but a controller from another wizard is refused.
        if ( page.WizardDispatchControllerInitialized && page.WizardDispatchController != WizardDispatchController )
            throw new InvalidOperationException( "A page that has once belonged to another WizardDialog cannot be added to a different WizardDialog." );

        if ( !page.WizardDispatchControllerInitialized )
            page.WizardDispatchController = WizardDispatchController;

        // The page is only queued here. The tab item takes the page's title at this moment, and
        // QueryStatus refreshes the text later.
        _preCachePages.Add( new PageEntry( name, new SelectionItem( page.Title ), page ) );

        // Overwrites any earlier topic for the same name. A null help value is stored as given.
        _helpTopics[name] = help;
    }

    /// <summary>
    /// Makes a queued page live. It is owned by the components container, bound as a command under
    /// its name so its tab item is driven by QueryStatus, hidden and docked in the page panel,
    /// handed the shared values, and hooked to PageChanged so any change re-queries button states.
    /// OnPageLoaded runs last, after the page is fully in place.
    /// </summary>
    private void AddPage( PageEntry pageEntry )
    {
        WizardPageSQLsafe page = pageEntry.Page;

        components.Add( page );

        _pageCollection.Add( pageEntry );

        WizardDispatchController.BindCommand( pageEntry.Name, new object[] { pageEntry.SelectionItem } );

        page.Size = _pnlPageContainer.Size;
        page.Dock = DockStyle.Fill;
        page.Visible = false;
        page.Values = _values;

        _pnlPageContainer.Controls.Add( page );
        _tab.Items.Add( pageEntry.SelectionItem );
        page.PageChanged += page_PageChanged;
        
        page.OnPageLoaded();
    }

    /// <summary>
    /// Selects the specified page if it is the next page, or if all preceeding pages 
    /// validate. 
    /// </summary>
    /// <param name="name">The name of the page to naivgate to.</param>
    /// <returns></returns>
    public bool SelectPage( string name )
    {
        // Marshals to the UI thread when needed, then selects the page with exit handling turned
        // on.
        if( InvokeRequired )
            return (bool) Invoke( new SelectPageDelegate( SelectPage ), new object[] { name } );

        return SelectPage( name, true );
    }

    /// <summary>
    /// Returns true when the named page, or an earlier active page it falls back to, ends up
    /// selected. It returns false for a null or unknown name, or when the current page refuses to
    /// be left.
    /// </summary>
    private bool SelectPage( string name, bool raiseExit )
    {
        if( name == null )
            return false;

        // Make sure the pageCollection contains the specified page.
        if ( _pageCollection.Contains( name ) )
        {

            // Allow the current page to be exited
            if ( IsPageIndexValid( _currentPageIndex ) )
            {
                // Don't select the specified page if it is the current page
                if ( _pageCollection.IndexOf( name ) == _currentPageIndex )
                    return true;

                // Leaving the page raises OnPageExit and then validates the page with messages
                // shown. On failure ValidatePage reselects the page and focuses the offending
                // field, and the move is abandoned.
                if ( raiseExit )
                {
                    // Raise the page exit event.
                    _pageCollection[_currentPageIndex].Page.OnPageExit();

                    // Verify current page if moving from follow-on page.
                    if( !ValidatePage( _pageCollection[_currentPageIndex], true, true ) )
                        return false;
                }
            }

            // Steps back from the requested page while any earlier active page fails validation or
            // the target itself is inactive. Example: with pages A, B and C, asking for C when B
            // fails moves the target to B, and the check then covers only A. If no earlier active
            // page exists, the name becomes null, the loop stops because the null test fails, and
            // the method returns false.
            while ( ( !ValidatePreviousPages( name ) || ( name != null && _pageCollection.Contains( name ) && !_pageCollection[ name ].Page.IsActive ) ) )
                name = GetPreviousPageName( name );

            if ( name != null && _pageCollection.Contains( name ) )
            {
                // Exit the old page
                if ( IsPageIndexValid( _currentPageIndex ) )
                {
                    // Raise the page exit event.
                    _pageCollection[_currentPageIndex].Page.OnPageExited();

                    // Dispatch controller transfers ownership of this wizardpage.
                    WizardDispatchController.ReleaseTarget( _pageCollection[_currentPageIndex].Page );
                }

                PageEntry newEntry = _pageCollection[name];
                // The index is taken from the entry, not the requested name, because the loop
                // above may have replaced the target.
                _currentPageIndex = _pageCollection.IndexOf( newEntry );

                // Dispatch controller transfers ownership of this wizardpage.
                WizardDispatchController.CaptureTarget( newEntry.Page );
                        
                // Raise the page entering event.            
                newEntry.Page.OnPageEnter();
                        
                // New WizardPage Initialization.
                newEntry.Page.Size = _pnlPageContainer.Size;
                newEntry.Page.Visible = true;
                // A page's own avatar wins, and the wizard-level Avatar is the fallback.
                _picAvatar.Image = ( newEntry.Page.Avatar != null ) ? newEntry.Page.Avatar : _avatar;
                 
                newEntry.Page.BringToFront();
                // Every other page in the container is hidden, so exactly one page is visible even
                // if an earlier exit left another one showing.
                foreach ( Control control in _pnlPageContainer.Controls )
                    control.Visible = control == newEntry.Page;

                // Give focus to the WizardPage and let it have first crack
                // at keyboard shortcuts.
                newEntry.Page.Focus();
                // Setting the tab index raises _tab_SelectedIndexChanged, which calls SelectPage
                // again. That call returns true straight away because the page is already current.
                _tab.SelectedIndex = _currentPageIndex;
                
                // Raise the page entered event.
                newEntry.Page.OnPageEntered();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the first active page after the current one, or null at the end. With the index at -1
    /// the scan starts at the first page, which is how WizardDialog_Load picks the opening page.
    /// </summary>
    private string GetNextPageName()
    {
        for (int i = _currentPageIndex + 1; i < _pageCollection.Count; i++)
        {
            if (_pageCollection[i].Page.IsActive)
                return _pageCollection[i].Name;
        }
        return null;
    }

    /// <summary>
    /// Gets the current NavigationPage's name, or null if no NavigationPage is selected.
    /// </summary>
    /// <returns></returns>
    protected string GetCurrentPageName()
    {
        if( IsPageIndexValid( _currentPageIndex ) == false )
            return null;

        return _pageCollection[_currentPageIndex].Name;
    }

    /// <summary>
    /// Finds the nearest active page before the current one. It returns null when there is none or
    /// no page is selected, and QueryStatus then disables Back.
    /// </summary>
    private string GetPreviousPageName()
    {
        for (int i = _currentPageIndex - 1; i > -1; i--)
        {
            if (_pageCollection[i].Page.IsActive)
                return _pageCollection[i].Name;
        }
        return null;
    }

    /// <summary>
    /// Like the parameterless overload, but it starts from the named page. An unknown name gives an
    /// index of -1, so the loop does not run and null is returned.
    /// </summary>
    private string GetPreviousPageName(string name)
    {
        int currIndex = _pageCollection.IndexOf(name);

        for (int i = currIndex - 1; i > -1; i--)
        {
            if (_pageCollection[i].Page.IsActive)
                return _pageCollection[i].Name;
        }
        return null;
    }

    /// <summary>
    /// Shows the wait cursor while the next page's enter events run. When there is no later active
    /// page, SelectPage receives null and nothing changes.
    /// </summary>
    protected void SelectNextPage()
    {
        // Marshall me onto the correct UI thread if i'm not.
        if( InvokeRequired )
        {
            Invoke( new MethodInvoker( SelectNextPage ) );
            return; 
        }
        
        try
        {
            // Set the cursor to an hour-glass while the next
            // wizard page loads.
            Cursor = Cursors.WaitCursor;
            SelectPage( GetNextPageName() );
        }
        finally
        {
            // Return the cursor back to the appropriate Cursor
            // artifact.
            Cursor = Cursors.Default;
        }
    }

    protected void SelectPreviousPage()
    {
        SelectPage( GetPreviousPageName() );
    }

    private bool IsPageIndexValid( int index )
    {
        return index > -1 && _currentPageIndex < _pageCollection.Count;
    }

    /// <summary>
    /// Joins the message texts into one string, each on its own line with a leading dash and two
    /// HTML line breaks.
    /// </summary>
    private string ConcatValidationMessages( Collection<ValidationMessage> messages )
    {
        StringBuilder result = new StringBuilder();

        foreach (ValidationMessage message in messages)
        {
            result.AppendLine( string.Format( "- {0}<br><br>", message.Text ) );
        }

        return result.ToString();
    }

    /// <summary>
    /// Gives focus to the first message target that accepts it, and stops there. It returns false
    /// when none does.
    /// </summary>
    private bool FocusValidationMessage( Collection<ValidationMessage> messages )
    {
        foreach( ValidationMessage message in messages )
            if( message.TargetSetFocus() )
                return true;
            
        return false;
    }
    #endregion
    #region Previous Page Validation Methods

    /// <summary>
    /// Runs the page's own validation and then reports by severity. Errors always fail the page;
    /// with messages on, warnings ask whether to go back and correct them, and a Yes answer fails
    /// the page; info messages are only shown. With selectOnFailure set, a failing page is selected
    /// and a field is focused.
    /// </summary>
    private bool ValidatePage( PageEntry pageEntry, bool selectOnFailure, bool showMessages )
    {
        try
        {
            // Set the cursor to an hour-glass while the wizard 
            // validates all previous wizard pages.
            Cursor = Cursors.WaitCursor;

            // Lets pending window messages, such as the cursor change just made, be processed
            // before validation starts; not while a mouse button is down: a click whose press moved the
            // focus out of an edited box (validation, PageChanged, QueryStatus) would lose its release.
            if (MouseButtons == MouseButtons.None)
                System.Windows.Forms.Application.DoEvents();

            Collection<ValidationMessage> errorMessages;
            Collection<ValidationMessage> warningMessages;
            Collection<ValidationMessage> infoMessages;

            // TryValidatePage receives the inverse of showMessages. The collections it fills are
            // read below whether or not it returned true.
            bool isValid = pageEntry.Page.TryValidatePage(!showMessages, out errorMessages, out warningMessages, out infoMessages);

            try
            {
                if (errorMessages.Count > 0)
                {
                    if (showMessages)
                        MessageDialog.Show(this, new ValidationMessageHtmlMessageFormatter("The following must be corrected to continue:", errorMessages), Text, MessageBoxType.Error);

                    // isValid is cleared before returning so that the finally block below sees the
                    // failure and can select the page.
                    isValid = false;
                    return false;
                }
                else if (warningMessages.Count > 0)
                {
                    if (isValid && showMessages)
                    {
                        if (MessageDialog.Show(this, new ValidationMessageHtmlMessageFormatter("Do you want to correct the following?", warningMessages), Text, MessageBoxType.Warning, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            isValid = false;
                            return false;
                        }
                    }
                    else if (showMessages)
                        MessageDialog.Show(this, new ValidationMessageHtmlMessageFormatter("Please note the following:", warningMessages), Text, MessageBoxType.Warning);
                }

                if (infoMessages.Count > 0)
                {
                    if (showMessages)
                        MessageDialog.Show(this, new ValidationMessageHtmlMessageFormatter("Please note the following:", infoMessages), Text, MessageBoxType.Information);
                }

                return isValid;
            }
            finally
            {
                if (!isValid)
                {
                    if (selectOnFailure)
                    {
                        // Records the index to tell whether SelectPage actually moved. Example:
                        // the current page is 3 and page 1 fails. If SelectPage(page 1) is refused
                        // because page 3 will not validate, the index stays at 3 and the failed
                        // fields get focus. If it moves to 1, page 1 is revalidated silently.
                        int oldIndex = _currentPageIndex;
                        SelectPage(pageEntry.Name);

                        // SelectPage didn't change, because there were errors on that page
                        if (_currentPageIndex == oldIndex)
                        {
                            if (!FocusValidationMessage(errorMessages))
                            {
                                FocusValidationMessage(warningMessages);
                            }
                        }
                        else
                        {
                            // if you've selected the page and errors have now gone away, change back to empty error provider list of page that was just left
                            ValidatePage(_pageCollection[_currentPageIndex], true, false);
                        }
                    }
                }

            }
        }
        finally
        {
            // Return the cursor back to the appropriate Cursor
            // artifact.
            Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Walks backward from the named page and validates each earlier active page, skipping inactive
    /// ones. It stops at the first failure because of the short-circuit &amp;&amp;. The recursion
    /// ends when the index drops below zero, which also covers an unknown name (IndexOf gives -1,
    /// so pagei is -2).
    /// </summary>
    private bool ValidatePreviousPages(string name)
    {
        int pagei = _pageCollection.IndexOf(name) - 1;
        if (IsPageIndexValid(pagei))
        {
            if (_pageCollection[pagei].Page.IsActive)
            {
                return _pageCollection[pagei].Page.TryValidatePage(true) &&
                    ValidatePreviousPages(_pageCollection[pagei].Name);
            }
            else
            {
                return ValidatePreviousPages(_pageCollection[pagei].Name);
            }
        }
        return true;
    }

    /// <summary>
    /// Validates from the last page backward: first the last page if it is active, then every
    /// earlier active page through ValidatePreviousPages. An empty wizard counts as valid.
    /// </summary>
    private bool ValidateAllPages()
    {
        if(_pageCollection.Count > 0)
        {
            if (_pageCollection[_pageCollection.Count - 1].Page.IsActive)
            {
                return _pageCollection[_pageCollection.Count - 1].Page.TryValidatePage(true) &&
                    ValidatePreviousPages(_pageCollection[_pageCollection.Count - 1].Name);
            }
            else
            {
                return ValidatePreviousPages(_pageCollection[_pageCollection.Count - 1].Name);
            }
        }
        return true;
    }
    /// <summary>
    /// Invokes the page help request.
    /// </summary>
    protected void InvokePageHelp()
    {
        // Asks the current page to raise its help request. Nothing happens when no page is
        // selected.
        if ( IsPageIndexValid( _currentPageIndex ) )
            _pageCollection[_currentPageIndex].Page.OnShowHelp();
    }

    /// <summary>
    /// Determines whether this instance can finish the specified selectOnFailure.
    /// </summary>
    /// <param name="selectOnFailure">if set to <c>true</c> [select on failure].</param>
    protected bool CanFinish( bool selectOnFailure, bool showMessages )
    {
        // Marshals to the UI thread. OnBeforeValidatingPage lets the current page prepare before
        // the pass starts. Active pages are then validated in tab order, and the first failure
        // ends the pass, so later pages are not checked and do not show messages.
        if ( InvokeRequired )
            return ( bool ) Invoke( new CanFinishDelegate( CanFinish ), new object[] { selectOnFailure, showMessages } );

        if ( IsPageIndexValid( _currentPageIndex ) )
            _pageCollection[_currentPageIndex].Page.OnBeforeValidatingPage();

        foreach ( PageEntry pageEntry in _pageCollection )
            if ( pageEntry.Page.IsActive && !ValidatePage( pageEntry, selectOnFailure, showMessages ) )
                return false;

        return true;
    }
    #endregion
    #region Form Event Handlers

    private void WizardDialog_Load( object sender, EventArgs e )
    {
        // Moves queued pages in the order they were added. Taking element 0 and then removing it
        // keeps the tab order the same as the call order.
        while( _preCachePages.Count > 0 )
        {
            AddPage( _preCachePages[ 0 ] );
            _preCachePages.RemoveAt( 0 );
        }

        // A modeless wizard gets a taskbar button, since the designer turns ShowInTaskbar off.
        if ( !Modal )
            ShowInTaskbar = true;
        // With no page selected, the index is reset to -1 so that SelectNextPage begins from the
        // first page and shows the first active one. QueryStatus then sets the initial button
        // states.
        if ( !IsPageIndexValid( _currentPageIndex ) )
        {
            _currentPageIndex = -1;
            SelectNextPage();
        }
        WizardDispatchController.QueryStatus();
    }

    /// <summary>
    /// If user hits escape, treat as if cancel button pushed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WizardDialog_KeyDown( object sender, KeyEventArgs e )
    {
        // KeyPreview is on, so Escape reaches the form from any child control and acts exactly
        // like clicking Cancel.
        if( e.KeyCode == Keys.Escape )
            _btnCancel.PerformClick();
    }

    /// <summary>
    /// Marks the request handled so F1 is not processed further by other controls. Page help runs
    /// only when the wizard's ShowHelp is on.
    /// </summary>
    private void WizardDialog_HelpRequested( object sender, HelpEventArgs hlpevent )
    {
        // ensure that the help is not shown for all child controls
        hlpevent.Handled = true;

        // show help for the wizard
        if ( ShowHelp ) InvokePageHelp();
    }

    /// <summary>
    /// Refuses the tab change when SelectPage does not select the clicked page, which includes the
    /// case where the current page fails validation.
    /// </summary>
    private void _tab_SelectedIndexChanged( object sender, SelectedIndexChangedEventArgs e )
    {
        // enusure tab can change
        e.Cancel = !SelectPage( _pageCollection[e.Index].Name, true );
        WizardDispatchController.QueryStatus();
    }

    /// <summary>
    /// Any page change re-queries every command, so Next, Finish and the tab items reflect the
    /// page's new state.
    /// </summary>
    private void page_PageChanged(object sender, EventArgs e)
    {
        WizardDispatchController.QueryStatus();
    }

    private void DispatchController_AfterQueryStatus( object sender, DispatchCommandEventArgs<string> e )
    {
        WizardDispatchController.QueryStatus();
    }

    /// <summary>
    /// Disposing the container also disposes every page added to it by the private AddPage.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
        if( disposing )
        {
            if( components != null )
            {
                components.Dispose();
                if (DispatchController != null)
                {
                    DispatchController.AfterQueryStatus -= new EventHandler<DispatchCommandEventArgs<string>>(DispatchController_AfterQueryStatus);
                }
            }
        }
        base.Dispose( disposing );
    }

    /// <summary>
    /// Runs the wizard's own command IDs. Any other ID is treated as a page name, which is how a
    /// tab-item command navigates, and SelectPage returns false for names that are not pages.
    /// </summary>
    public virtual bool Execute( DispatchCommand<string> command )
    {
        // The dispatch controller's owner is responsible for
        // executing steps for the following commands.
        switch( command.ID )
        {
            case Dispid_Back:
                SelectPreviousPage();
                return true;
            case Dispid_Next:
                SelectNextPage();
                return true;
            case Dispid_Cancel:
                // For a modal dialog, setting DialogResult closes it. A modeless form has to be
                // closed explicitly.
                DialogResult = DialogResult.Cancel;
                if( !Modal )
                    Close();
                return true;
            case Dispid_Finish:
                // Validates with messages shown and with failing pages selected. DialogResult
                // becomes OK, and a modeless form closes, only when every active page passes.
                if( CanFinish( true, true ) )
                {
                    DialogResult = DialogResult.OK;

                    if( !Modal )
                        Close();
                }
                return true;
            case Dispid_Help:
                InvokePageHelp();
                return true;
            default:
                break;
        }

        return SelectPage( command.ID );
    }

    /// <summary>
    /// Sets the text, visibility and enabled state for each bound command. It returns false only
    /// for IDs that are neither wizard commands nor page names.
    /// </summary>
    public virtual bool QueryStatus( DispatchCommand<string> command )
    {
        switch( command.ID )
        {
            case Dispid_Title:
                if( IsPageIndexValid( _currentPageIndex ) )
                    command.Text = _pageCollection[_currentPageIndex].Page.Title;
                return true;
            case Dispid_Subtitle:
                if( IsPageIndexValid( _currentPageIndex ) )
                    command.Text = _pageCollection[_currentPageIndex].Page.Subtitle;
                return true;
            case Dispid_Back:
                command.Enabled = ( GetPreviousPageName() != null );
                return true;
            case Dispid_Cancel:
                // always enabled
                return true;
            case Dispid_Finish:
                command.Text = _finishVerb;
                // IsComplete silently validates every active page each time status is queried, so
                // Finish turns on only once the whole wizard passes.
                command.Enabled = IsComplete;
                return true;
            case Dispid_Next:
                // Next needs a selected page and a later active page. When Next is disabled, Enter
                // triggers Finish instead, so on the last page Enter finishes the wizard.
                command.Enabled = ( IsPageIndexValid( _currentPageIndex ) && ( GetNextPageName() != null ) );
                AcceptButton = command.Enabled ? _btnNext : ( IButtonControl ) _btnFinish;
                return true;
            case Dispid_Help:
                // whether it can be shown is a function of the Wizard running, whereas whether it will be shown is a
                // function of the page running.
                command.Visible = _showHelp;
                command.Enabled = ( IsPageIndexValid( _currentPageIndex ) && _pageCollection[_currentPageIndex].Page.CanShowHelp);
                return true;
            default:
                // Page-name commands drive the tab items. The text follows the page title, the
                // enabled state follows IsActive, and the strip is repainted to show both.
                if( _pageCollection.Contains( command.ID ) )
                {
                    command.Text = _pageCollection[command.ID].Page.Title;
                    command.Enabled = _pageCollection[command.ID].Page.IsActive;
                    _tab.Invalidate();
                    return true;
                }
                break;
        }

        return false;
    }
    #endregion
    #region WinForm Designer Generated Code Region
    /// <summary>
    /// Lays out the title, subtitle and avatar across the top, a table holding the tab strip in a
    /// fixed 122-pixel column beside the page panel, and the button panel docked at the bottom. It
    /// also hooks the Load, KeyDown, HelpRequested and tab-change handlers.
    /// </summary>
    private void InitializeComponent()
    {
            System.Windows.Forms.Label _lbl3D_1;
            System.Windows.Forms.Label _lbl3D_2;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardDialog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._tab = new Melretro.SQLsafe.Application.ManagementConsole.SelectionTabControl();
            this._pnlPageContainer = new System.Windows.Forms.Panel();
            this._pnlHeader = new System.Windows.Forms.Panel();
            this._btnCancel = new DevComponents.DotNetBar.ButtonX();
            this._picAvatar = new System.Windows.Forms.PictureBox();
            this._lblSubtitle = new Melretro.SQLsafe.Application.ManagementConsole.ShadowLabel();
            this.shadowLabel1 = new Melretro.SQLsafe.Application.ManagementConsole.ShadowLabel();
            this._lblTitle = new Melretro.SQLsafe.Application.ManagementConsole.ShadowLabel();
            this._btnFinish = new DevComponents.DotNetBar.ButtonX();
            this._btnNext = new DevComponents.DotNetBar.ButtonX();
            this._btnBack = new DevComponents.DotNetBar.ButtonX();
            this._btnHelp = new DevComponents.DotNetBar.ButtonX();
            _lbl3D_1 = new System.Windows.Forms.Label();
            _lbl3D_2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this._pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picAvatar)).BeginInit();
            this.SuspendLayout();
            // 
            // _lbl3D_1
            // 
            _lbl3D_1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            _lbl3D_1.BackColor = System.Drawing.SystemColors.ControlDark;
            _lbl3D_1.Location = new System.Drawing.Point(121, 71);
            _lbl3D_1.Name = "_lbl3d_1";
            _lbl3D_1.Size = new System.Drawing.Size(749, 1);
            _lbl3D_1.TabIndex = 2;
            // 
            // _lbl3D_2
            // 
            _lbl3D_2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            _lbl3D_2.Dock = System.Windows.Forms.DockStyle.Top;
            _lbl3D_2.Location = new System.Drawing.Point(0, 0);
            _lbl3D_2.Name = "_lbl3d_2";
            _lbl3D_2.Size = new System.Drawing.Size(818, 2);
            _lbl3D_2.TabIndex = 5;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 122F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this._tab, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._pnlPageContainer, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 72);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(870, 418);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // _tab
            // 
            this._tab.BackColor = System.Drawing.Color.Transparent;
            this._tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tab.ForeColor = System.Drawing.Color.Black;
            this._tab.ItemHeight = 25;
            this._tab.ItemSpacing = 10;
            this._tab.Location = new System.Drawing.Point(0, 0);
            this._tab.Margin = new System.Windows.Forms.Padding(0);
            this._tab.Name = "_tab";
            this._tab.Padding = new System.Windows.Forms.Padding(10, 15, 10, 0);
            this._tab.SelectedIndex = -1;
            this._tab.Size = new System.Drawing.Size(122, 418);
            this._tab.TabIndex = 0;
            this._tab.TabStop = false;
            this._tab.SelectedIndexChanged += new System.EventHandler<Melretro.SQLsafe.Application.ManagementConsole.SelectedIndexChangedEventArgs>(this._tab_SelectedIndexChanged);
            // 
            // _pnlPageContainer
            // 
            this._pnlPageContainer.BackColor = System.Drawing.Color.White;
            this._pnlPageContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlPageContainer.Location = new System.Drawing.Point(122, 0);
            this._pnlPageContainer.Margin = new System.Windows.Forms.Padding(0);
            this._pnlPageContainer.Name = "_pnlPageContainer";
            this._pnlPageContainer.Size = new System.Drawing.Size(787, 418);
            this._pnlPageContainer.TabIndex = 1;
            // 
            // _pnlHeader
            // 
            this._pnlHeader.BackColor = System.Drawing.SystemColors.Control;
            this._pnlHeader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this._pnlHeader.Controls.Add(this._btnHelp);
            this._pnlHeader.Controls.Add(this._btnBack);
            this._pnlHeader.Controls.Add(this._btnNext);
            this._pnlHeader.Controls.Add(this._btnFinish);
            this._pnlHeader.Controls.Add(this._btnCancel);
            this._pnlHeader.Controls.Add(_lbl3D_2);
            this._pnlHeader.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._pnlHeader.Location = new System.Drawing.Point(0, 468);
            this._pnlHeader.Name = "_pnlHeader";
            this._pnlHeader.Size = new System.Drawing.Size(818, 48);
            this._pnlHeader.TabIndex = 0;
            // 
            // _btnCancel
            // 
            this._btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnCancel.Location = new System.Drawing.Point(735, 21);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(79, 24);
            this._btnCancel.TabIndex = 6;
            this._btnCancel.Text = "&Cancel";
            // 
            // _picAvatar
            // 
            this._picAvatar.BackColor = System.Drawing.Color.Transparent;
            this._picAvatar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._picAvatar.Location = new System.Drawing.Point(34, 12);
            this._picAvatar.Name = "_picAvatar";
            this._picAvatar.Size = new System.Drawing.Size(48, 48);
            this._picAvatar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._picAvatar.TabIndex = 0;
            this._picAvatar.TabStop = false;
            // 
            // _lblSubtitle
            // 
            this._lblSubtitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lblSubtitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this._lblSubtitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblSubtitle.Location = new System.Drawing.Point(122, 35);
            this._lblSubtitle.Name = "_lblSubtitle";
            this._lblSubtitle.Size = new System.Drawing.Size(696, 34);
            this._lblSubtitle.TabIndex = 1;
            this._lblSubtitle.Text = resources.GetString("_lblSubtitle.Text");
            this._lblSubtitle.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // shadowLabel1
            // 
            this.shadowLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.shadowLabel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.shadowLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.shadowLabel1.Location = new System.Drawing.Point(122, 33);
            this.shadowLabel1.Name = "shadowLabel1";
            this.shadowLabel1.Size = new System.Drawing.Size(506, 31);
            this.shadowLabel1.TabIndex = 5;
            this.shadowLabel1.Text = resources.GetString("shadowLabel1.Text");
            this.shadowLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _lblTitle
            // 
            this._lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lblTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this._lblTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblTitle.Location = new System.Drawing.Point(122, 2);
            this._lblTitle.Name = "_lblTitle";
            this._lblTitle.Size = new System.Drawing.Size(597, 27);
            this._lblTitle.TabIndex = 0;
            this._lblTitle.Text = "This is a title";
            this._lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _btnFinish
            // 
            this._btnFinish.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnFinish.Location = new System.Drawing.Point(650, 21);
            this._btnFinish.Name = "_btnFinish";
            this._btnFinish.Size = new System.Drawing.Size(79, 24);
            this._btnFinish.TabIndex = 7;
            this._btnFinish.Text = "&Finish";
            // 
            // _btnNext
            // 
            this._btnNext.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnNext.Location = new System.Drawing.Point(565, 21);
            this._btnNext.Name = "_btnNext";
            this._btnNext.Size = new System.Drawing.Size(79, 24);
            this._btnNext.TabIndex = 8;
            this._btnNext.Text = "&Next >";
            // 
            // _btnBack
            // 
            this._btnBack.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnBack.Location = new System.Drawing.Point(480, 21);
            this._btnBack.Name = "_btnBack";
            this._btnBack.Size = new System.Drawing.Size(79, 24);
            this._btnBack.TabIndex = 9;
            this._btnBack.Text = "< &Back";
            // 
            // _btnHelp
            // 
            this._btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnHelp.Location = new System.Drawing.Point(395, 21);
            this._btnHelp.Name = "_btnHelp";
            this._btnHelp.Size = new System.Drawing.Size(79, 24);
            this._btnHelp.TabIndex = 10;
            this._btnHelp.Text = "&Help";
            // 
            // WizardDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(818, 516);
            this.Controls.Add(this._lblTitle);
            this.Controls.Add(this._picAvatar);
            this.Controls.Add(_lbl3D_1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this._pnlHeader);
            this.Controls.Add(this._lblSubtitle);
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(640, 450);
            this.Name = "WizardDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.WizardDialog_HelpRequested);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.WizardDialog_KeyDown);
            this.Load += new System.EventHandler(this.WizardDialog_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this._pnlHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._picAvatar)).EndInit();
            this.ResumeLayout(false);
    }
    #endregion
}
#endregion
}
