/*
 * Declares the enumerations shared by the console's forms: button sets and icon kinds for
 * messages, error categories, initial window state, restore and file-relocation choices, an
 * editor's edit state and the outcome of an OK/Cancel editor. MessageBoxType is the one these
 * files read: the message dialog picks its icon from it, and the base forms use its name as the
 * dialog title.
 */
using System;
using System.ComponentModel;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    #region Enums

    /// <summary>
    /// Specifies what button(s) will be shown on a message
    /// </summary>
    public enum MessageBoxButton { None, ClickOK, ClickYesNo, Custom }

    /// <summary>
    /// Specifies the type of message this is
    /// </summary>
    public enum MessageBoxType { Information, Warning, Error, Question }
    
    /// <summary>
    /// Specifies a type of error to occur. When an error occurs, the message will be parsed to determine
    /// which error it is. If it doesn't load any corresponding error, a default error shall be shown.
    /// </summary>
    public enum ErrorType { Validation, RestorePoint, Repository, Service, DataCollection, ServiceInstall, CommunicationService,  UnsupportedSql, UserAccess, CommunicationServiceUpgrade, ManagementServiceUpgrade }
    
    /// <summary>
    /// Specifies how the form should be shown when loaded
    /// </summary>
    public enum LoadWindowState { Normal, Maximized }

    /// <summary>
    /// Specifies how a restore should occur
    /// </summary>
    public enum RestoreMethod { WithRecovery, WithNoRecovery, WithStandBy }

    /// <summary>
    /// Specifies how the file structure should occur when restoring to a new file path
    /// </summary>
    public enum FileRelocateFolderStructure { None, All, File }

    #endregion

    #region Object substates

    /// <summary>
    /// Enapsulates editability states that are applicable to this class
    /// </summary>
    public enum EditState
    {
        /// <summary>
        /// Default is the zero value, so an EditState field that was never assigned reads as
        /// Default.
        /// </summary>
        Default,
        New,
        Editable
    }

    #endregion

    #region Modal logic

    /// <summary>
    /// Description of the modal state of an editor which offers options for OK and Cancel processing
    /// </summary>
    public enum DialogOPState
    {
        /// <summary>
        /// Unknown is the zero value, so a DialogOPState that no OK or Cancel step has set reads as
        /// Unknown.
        /// </summary>
        Unknown,
        Ok,
        Cancel
    }

    #endregion
}
