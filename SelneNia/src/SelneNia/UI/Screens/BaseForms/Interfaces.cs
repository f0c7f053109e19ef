/*
 * What the Shell's ribbon asks of the active MDI child: export, mail and print its grid, clear all or the selected
 * rows. The child implements the ones it supports; the Shell does nothing for the others.
 */
namespace SelneNia.UI.Screens.BaseForms
{
    public enum ExportFormat { Html, Txt, Xls, Xml }

    public interface IExport { void Export(ExportFormat format); }
    public interface IMail { void Send(ExportFormat format); }
    public interface IPrint { void Print(); }
    public interface IClearAll { void ClearAll(); }
    public interface IClearSome { void ClearSome(); }

    /// <summary>Marks a screen from which a scheduled item can be reached; it asks for no member.</summary>
    public interface IJumpToScheduled { }
}
