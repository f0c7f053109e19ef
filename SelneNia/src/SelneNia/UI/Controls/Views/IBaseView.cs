/*
 * What PagedTableLayout asks of each tile or detail view it pages through.
 */
using SelneNia.Core;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.Views
{
    public interface IBaseView
    {
        string Name { get; set; }
        void Spin();
        LinkedSDTIRecord SourceRecord { get; }
        RollupData SourceData { get; }
        void Initialize(LinkedSDTIRecord item, RollupData itemData, RollupData combinedPeerData);
        bool EnableChildLink { get; set; }
        bool EnableParentLink { get; set; }
        void UpdateProgress(int percent, ActionType action);
    }
}
