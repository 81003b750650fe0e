using System;
using Noris.LCS;
using static Noris.UI.DataForm;
using Noris.Srv;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Klasa instance: TelnevexInst.
    /// </summary>
    public partial class TelnevexInst : ProduktPolozkaInst
	{
        //nová relace
        internal override int GetVztahNaslednika()
        {
            // Successor relation used by ProduktPolozkaInst.
            return 22371;
        }



        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            base.FormDataChanged(e);
            // Applied again after every data change, so relations 22371 and 22372 stay protected
            // in the form.
            MasterRelations.Form.ColumnDynamicRelationProtect(22371, RelationSide.CommonExtended, true);
            MasterRelations.Form.ColumnDynamicRelationProtect(22372, RelationSide.CommonExtended, true);
            MasterRelations.Form.ColumnDynamicRelationProtect(22372, RelationSide.CommonReverse, true);
        }
        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            base.RegisterItemChange(e);
            // The subscription is needed for ItemChangedAfter to receive stav.
            e.AddItemName(this.ItemName.stav);
        }
        protected override void ResetAfter(ResetEventArgs e)
        {
            base.ResetAfter(e);
            // Every new record starts in state P.
            this.Master.SetItem<string>(0, this.ItemName.stav, "P");
        }
        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            base.DuplicateAfter(e);
            this.DataContainer.SetItem(this.Master, 0, ItemName.stav, "P");
            // A copy starts over in state P and drops its 22372 relations.
            this.MasterRelations.DeleteRelations(22372, RelationSide.CommonExtended);
        }
        /// <summary>
        /// Method is called after string item value has changed and all other item change subscribers are informed.
        /// String item value is passed in e.NewValue. This procedure is suggested to be used for value post-processing or reading.
        /// Call e.AddItemName() for each item change subscription.  It is generally better to use string items and retrieve other typed values from DataStore.
        /// Do not put some time lasting operations into this procedure. Generally, use procedures with less frequent calling sequence to avoid unacceptable slow-downs.
        /// </summary>
        /// <param name="e">Argument that carries the current value of requested item.</param>
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            base.ItemChangedAfter(e);
            switch (e.ActualItem)
            {
                case "stav":
                    // A cleared stav changes nothing else.
                    if(e.NewDbValue != DBNull.Value)
                    {
                        switch (Convert.ToString(e.NewDbValue))
                        {
                            // P marks the item as received by the current user today, and clears
                            // any approval and removal.
                            case "P":
                                DataContainer.SetRelation(this.Master, 0, ItemName.prijal, Noris.Srv.gCache.UserNumber);
                                DataContainer.SetItem(this.Master, 0, ItemName.datum, Globals.GetDate());
                                if (!Master.IsNull(0, ItemName.schvalil))
                                    DataContainer.SetRelation(this.Master, 0, ItemName.schvalil, 0);
                                if (!Master.IsNull(0, ItemName.datum_schvaleni))
                                    Master.SetNull(0, ItemName.datum_schvaleni);
                                if (!Master.IsNull(0, ItemName.vyradil))
                                    DataContainer.SetRelation(this.Master, 0, ItemName.vyradil, 0);
                                if (!Master.IsNull(0, ItemName.datum_vyrazeni))
                                    Master.SetNull(0, ItemName.datum_vyrazeni);
                                break;
                            // S clears only removal. Approval fields are left as they stand.
                            case "S":
                                if (!Master.IsNull(0, ItemName.vyradil))
                                    DataContainer.SetRelation(this.Master, 0, ItemName.vyradil, 0);
                                if (!Master.IsNull(0, ItemName.datum_vyrazeni))
                                    Master.SetNull(0, ItemName.datum_vyrazeni);
                                break;
                            // V stamps the current user and today as the removal.
                            case "V":
                                DataContainer.SetRelation(this.Master, 0, ItemName.vyradil, Noris.Srv.gCache.UserNumber);
                                DataContainer.SetItem(this.Master, 0, ItemName.datum_vyrazeni, Globals.GetDate());
                                break;
                        }
                    }
                    
                    break;
            }
        }

    }
}
