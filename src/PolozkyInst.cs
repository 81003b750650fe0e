/*
 * Record instances for stock items, delivery types and workers. Items and delivery types preset
 * their flags on reset, and items copy the chosen unit reference into "jednotka". Workers refuse
 * an employee that another worker record already uses, take their name from the linked employee,
 * and can check the "kontrolor" flag for an employee or for gCache.UserNumber.
 */
using System;
using System.Text;
using System.Data;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Instance třídy "Položka skladu"
    /// </summary>
    internal class PolozkyInst : Noris.Srv.NrsInstance
    {
        public const int CisloTridy = 22016;
   

        protected override void ResetAfter(Noris.Srv.ResetEventArgs e)
        {
            base.ResetAfter(e);
            // New items get a preset "plati_do", "druh" set to "M" and the remaining flags set to
            // "N".
            Master.SetItem(0, "plati_do", new DateTime(2020, 1, 1));
            Master.SetItem(0, "druh", "M");
            Master.SetItem(0, "fakturovat", "N");
            Master.SetItem(0, "plocha", "N");
            Master.SetItem(0, "souctovat", "N");
            Master.SetItem(0, "je_soucet", "N");
            Master.SetItem(0, "k_expedici", "N");
        }

        protected override void RelationChangedAfter(Noris.Srv.RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "merna_jednotka":
                    // Picking a "merna_jednotka" relation copies its reference into "jednotka" in
                    // the same row.
                    e.ActualDs.SetItem(e.ActualRow, "jednotka", e.Reference);
                    break;
            }
        }


    }
    /// <summary>
    /// Instance třídy "Druh dodání"
    /// </summary>
    internal class DodaniInst : Noris.Srv.NrsInstance
    {
        #region Event handlers

        protected override void ResetAfter(Noris.Srv.ResetEventArgs e)
        {
            Master.SetItem(0, "obj_dopravu", "N");

        }
        #endregion Event handlers

        #region Helper methods
        #endregion Helper methods
    }

    /// <summary>
    /// Instance třídy "Pracovník" 
    /// </summary>
    public class PracovnikInst : Noris.Srv.NrsInstance
    {
        #region Event handlers
        protected override void RelationChangedBefore(Noris.Srv.RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "zamestnanec":
                    // Only in insert mode: counts other worker records with the same employee,
                    // excluding this record, and raises an error if any is found.
                    if (e.InsertMode)
                    {
                        int pocet = SqlSelect.GetInt32("select count(*) from lcs.pracovnik where zamestnanec=" + Format.ToSql(e.NewValue) +" and cislo_subjektu<>"+Format.ToSql(RecordNumber));
                        if (pocet > 0) Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Tento zaměstnanec již má vytvořen záznam pracovníka!");
                    }
                    break;
            }
            base.RelationChangedBefore(e);
        }

            protected override void RelationChangedAfter(Noris.Srv.RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "zamestnanec":
                    // The worker's name follows the linked employee.
                    Name = e.Name;
                    break;
            }
        }

        #endregion Event handlers

        #region Helper methods
        public static bool JeKontrolor(int zamestnanec)
        {
            // True only when the stored value is "A"; when no worker row matches, the default "N"
            // is used, which gives false.
            return "A" == SqlSelect.GetString("select kontrolor from lcs.pracovnik where zamestnanec = "+Noris.Srv.Format.ToSql(zamestnanec), "N");
        }
        public static bool JsemKontrolor()
        {
            return JeKontrolor(gCache.UserNumber);
        }
        #endregion Helper methods
    }
}
