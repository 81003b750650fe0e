/*
 * Lets the user confirm quality checks for one routing operation. Init verifies that the operation
 * has checks confirmed by an operator or an inspector, then opens the KontrolaDP modal page.
 * GetKontrolyOperace keeps only the checks whose condition filter matches the operation, plus
 * those that have no condition. KontrolaDP lists them with their current state, read from
 * lcs.kontrolni_list_22. Ticking a confirmation or cancellation box writes a new checklist record
 * through a reused KontrolniListInst and shows the saved date in the row.
 */
using System;
using System.Linq;

using Noris.Cyvelin.VD;
using Noris.Kernel;
using Noris.LCS.Base;

using Noris.Clients;
using Noris.Clients.Win;
using Noris.Clients.Win.Components.AppForms;

using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(ClassNumbers.OPERACE_POSTUPU_22, Description = "Kontrola kvality")]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveAssignmentToDatastore, true)]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveDataDefinition, true)]
    [NrsCowleyContext(NrsCowleyContextOptions.SingleRecord, false)]

    class KontrolniListCwl : NrsCowley
    {
        /// <summary>
        /// Shared FROM/WHERE tail, so that the existence test in Init and the list in
        /// GetKontrolyOperace use the same rows. Callers prepend their own SELECT column list.
        /// Checks reach the operation through relation 22938 and op.operace, and only those
        /// confirmed by the inspector or the operator qualify.
        /// </summary>
        static string _SelectForKontrola(int operacePostupu)
        {
            string select = "FROM lcs.kontrola_operace_22 ko " +
                "JOIN lcs.vztahysubjektu vs on vs.cislo_vztahu=22938 and vs.cislo_subjektu= ko.cislo_subjektu " +
                "JOIN lcs.operace_postupu op on op.operace=vs.cislo_vztaz_subjektu " +
                "WHERE (potvrzuje_kontrolor = 'A' OR potvrzuje_operator='A') and  op.cislo_nonsubjektu=" + Format.ToSql(operacePostupu);

            return select;
        }

        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count != 1)
                Message.Error("Funkci lze spustit pouze nad jedním záznamem!");

            // Returns 0 when no check qualifies. Conditions are not evaluated here, so the dialog
            // can still open with an empty list after filtering.
            int kontrola = SqlSelect.GetInt32("SELECT top 1 ko.cislo_subjektu " + _SelectForKontrola(RecordNumbers[0]));
            if (kontrola == 0)
                Message.Error("K operaci postupu %0 nebyly nalezeny žádné kontroly k potvrzení.", SqlSelect.GetAttributeString(base.ClassNumber, RecordNumbers[0], "nazev", false));

            KontrolaDP kontrolaDp = new KontrolaDP(RecordNumbers[0]);
            kontrolaDp.OpenDialog();
        }

        public void kontrolni_list()
        {
        }

        /// <summary>
        /// Evaluates each check's condition against the given operation and returns the numbers of
        /// the checks that apply.
        /// </summary>
        public static Noris.Srv.Int32Array GetKontrolyOperace(int operacePostupu)
        {
            Datastore dsKontroly = VD.VD.SqlSelect_CreateDatastore("SELECT ko.cislo_subjektu,ko.podminka_kontroly " + KontrolniListCwl._SelectForKontrola(operacePostupu));

            dsKontroly.Retrieve();
            int podminka, cisloSubjektu;
            BigFilter filter;
            Int32Array availableKontroly = new Int32Array();

            foreach (System.Data.DataRow item in dsKontroly.Rows)
            {
                cisloSubjektu = Datastore.GetItemInt32(item, "cislo_subjektu");
                podminka = Datastore.GetItemInt32(item, "podminka_kontroly");
                // A positive value is the number of a stored filter. The check is kept only if the
                // filtered select still returns the operation. For example, a condition that
                // excludes this operation leaves the select empty, GetInt32 yields 0, and the
                // check is dropped. A check without a condition is always kept.
                if (podminka > 0)
                {
                    filter = new BigFilter(podminka);
                      
                    // Selects just this operation's own key, so the result is non-zero exactly
                    // when the applied filter lets the operation through.
                    string selectOperacePostupu = "SELECT lcs.operace_postupu.cislo_nonsubjektu " +
                          "FROM lcs.operace_postupu WHERE lcs.operace_postupu.cislo_nonsubjektu =" + Format.ToSql(operacePostupu);

                    SqlParser.ApplyFiltersToSelect(ref selectOperacePostupu, ClassNumbers.OPERACE_POSTUPU_22, KontrolaOperaceInst.CisloTridy, filter);

                        if (SqlSelect.GetInt32(selectOperacePostupu) != 0)
                            availableKontroly.Add(cisloSubjektu);
                }
                else
                   availableKontroly.Add(cisloSubjektu);
            }

            return availableKontroly;
        }
    }

    /// <summary>
    /// Modal page on the checklist template. It shows one row per applicable check in the
    /// "myDataForm" datastore.
    /// </summary>
    [ForDataType(ClassNumbers.KONTROLA_OPERACE_22, Description = "Kontrolní list pro operaci postupu")]
    [ForRecordTable(ClassNumbers.KONTROLNI_LIST_22)]
    [NrsDynamicPageForm(OpenMode.ModalFixed)]
    class KontrolaDP : NrsDynamicPage
    {
        /// <summary>
        /// Reused for every checklist record written from this page; it is reset before each write.
        /// </summary>
        KontrolniListInst _Kontrolni_List;
        Noris.Srv.Datastore _Browse;
        /// <summary>
        /// Set by the constructor. Used for the title, the browse query and every written record.
        /// </summary>
        int _Operace_postupu = 0;

        public KontrolaDP (int operace_postupu)
        {
            _Operace_postupu = operace_postupu;

            base.Template = "/app/cyvelin/synebex/forms/w_kontrolni_list";

        }

        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            e.OnCloseQuery = false;

            // The instance is bound to the fixed folder 22229, so every record the page writes
            // lands there.
            _Kontrolni_List = (KontrolniListInst)NrsInstance.GetInstance(ClassNumbers.KONTROLNI_LIST_22, 22229);
            
            _Browse = DataContainer.Datastores["myDataForm"];
            // Loads the rows once when the page opens. Later changes update the rows in place
            // instead of reloading them.
            _LoadBrowse(KontrolniListCwl.GetKontrolyOperace(_Operace_postupu));

            

        }

        public override string GetTitle()
        {   
            // Takes the order from the operation's "zakazka" attribute and builds the title from
            // the order's reference and name plus the operation's name.
            int zakazka = Noris.Srv.SqlSelect.GetAttributeInt32(ClassNumbers.OPERACE_POSTUPU_22, _Operace_postupu, "zakazka", false);
            String cisloZakazky,nazevZakazky;
            Noris.Srv.SqlSelect.GetRefName(zakazka, out cisloZakazky, out nazevZakazky);
            
            return "Kontrolní list pro zakázku " + cisloZakazky + " " +  nazevZakazky + " a operaci " + Noris.Srv.SqlSelect.GetName(_Operace_postupu, ClassNumbers.OPERACE_POSTUPU_22);
        }

        protected override void RelationData(RelationDataEventArgs e)
        {
            switch (e.RelationColumnName)
            {
                case "operator":
                case "kontrolor":
                    // Both person columns resolve relations against class 39.
                    e.ClassNumber = 39;
                    break;
            }
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            string checked1;
            switch (e.ActualItem)
            {
                case "potvrdit_operatorem":
                case "potvrdit_kontrolorem":
                case "zruseno":

                    // An unticked box reads as "N". Only a change to "A" writes a record, so
                    // unticking does nothing.
                    checked1 = e.ActualDs.GetItemString(e.ActualRow, e.ActualItem, "N");
                    if (checked1.Equals("A"))
                    {
                        string column;
                        string checkedColumn = string.Empty;

                        string okTypeCode;
                        // Cancellation stores only a typed record. It fills no person column and
                        // no date column in the row.
                        if (e.ActualItem == "zruseno")
                        {
                            okTypeCode = "Zrušeno";                           
                        }
                        else
                        {
                            if (e.ActualItem == "potvrdit_operatorem")
                            {
                                okTypeCode = "Operátor";
                                column = "operator";
                                checkedColumn = "datum_potvrzeni_operator";
                            }
                            else
                            {
                                okTypeCode = "Kontrolor";
                                column = "kontrolor";
                                checkedColumn = "datum_potvrzeni_kontrolor";
                            }

                            // Shows the current user in the operator or inspector column of the
                            // ticked row.
                            DataContainer.SetRelation(e.ActualDs, e.ActualRow, column, gCache.UserNumber);
                        }

                        // Reset also stamps datum_potvrzeni with the current date through
                        // KontrolniListInst.ResetAfter. Each confirmation therefore saves a new
                        // dated record for this user, check and operation.
                        _Kontrolni_List.Reset();
                        _Kontrolni_List.DataContainer.SetRelation(_Kontrolni_List.Master, 0, "zamestnanec", gCache.UserNumber);
                        _Kontrolni_List.DataContainer.SetRelation(_Kontrolni_List.Master, 0, "kontrola", e.ActualDs.GetItem<int?>(e.ActualRow, "cislo_subjektu"));
                        _Kontrolni_List.DataContainer.SetRelation(_Kontrolni_List.Master, 0, "operace_postupu", _Operace_postupu);
                        // The "kontrolor" column stores the code of the typ_kontroly_22 edit style
                        // for the given text. _LoadBrowse tells the three kinds of row apart only
                        // by kontrolor values 'A', 'N' and 'Z'.
                        _Kontrolni_List.DataContainer.SetItem(_Kontrolni_List.Master, 0, "kontrolor", EditStyles.GetCode("typ_kontroly_22", okTypeCode));
                        _Kontrolni_List.Update();

                        // Copies the date of the record just saved into the matching date column
                        // of the row.
                        if(e.ActualItem != "zruseno")
                            e.ActualDs.SetItem(e.ActualRow, checkedColumn, _Kontrolni_List.Master.GetItem<DateTime?>(0, "datum_potvrzeni"));
                    }
                    break;
            }

            
        }

        private void _ZalozZaznamKontrolnihoListu ()
        {

        }

        /// <summary>
        /// Rebuilds the browse query for the given check numbers, then retrieves the rows and
        /// clears the selection.
        /// </summary>
        private void _LoadBrowse(Int32Array kontroly)
        {
            string operacePostupu = Format.ToSql(_Operace_postupu);
            // A 0 is added so that the IN list in the query is never empty when no check applies.
            if (kontroly.Length == 0)
                kontroly.Add(0);

            // Joins the checklist rows of this operation three times, once per kind: inspector
            // 'A', operator 'N' and cancelled 'Z'. The potvrdit_* columns are null when that role
            // does not confirm the check, 'A' when such a row exists and 'N' otherwise.
            string select = "select ko.cislo_subjektu, ko.reference_subjektu,ko.nazev_subjektu " +
                ",klo.zamestnanec as operator,operator.nazev_subjektu as operator_nazev,klo.datum_potvrzeni as datum_potvrzeni_operator" +
                ", klk.zamestnanec as kontrolor,kontrolor.nazev_subjektu as kontrolor_nazev ,klk.datum_potvrzeni as datum_potvrzeni_kontrolor" +
                ",ko.potvrzuje_kontrolor,ko.potvrzuje_operator" +
                ", case when ko.potvrzuje_operator='N' then null when isnull(klo.zamestnanec,0)>0 then 'A' else 'N' end as potvrdit_operatorem" +
                ", case when ko.potvrzuje_kontrolor='N' then null when isnull(klk.zamestnanec,0)>0 then 'A' else 'N' end as potvrdit_kontrolorem" +
                ", case when isnull(klz.kontrolor,'')='Z' then 'A' else 'N' end as zruseno " +
                "from lcs.kontrola_operace_22 ko " +
                "left outer join lcs.kontrolni_list_22 klk on klk.operace_postupu  = " + operacePostupu + " and  klk.kontrolor ='A' and klk.kontrola = ko.cislo_subjektu " +
                "left outer join lcs.kontrolni_list_22 klo on klo.operace_postupu = " + operacePostupu + " and  klo.kontrolor = 'N' and klo.kontrola = ko.cislo_subjektu " +
                "left outer join lcs.kontrolni_list_22 klz on klz.operace_postupu = " + operacePostupu + " and  klz.kontrolor = 'Z' and klz.kontrola = ko.cislo_subjektu " +
                "left outer join lcs.subjekty kontrolor on kontrolor.cislo_subjektu  = klk.zamestnanec " +
                "left outer join lcs.subjekty operator on operator.cislo_subjektu  = klo.zamestnanec " +
                "where ko.cislo_subjektu in (" + Format.ToSql(kontroly) + ") order by ko.reference_subjektu";

            _Browse.SetSqlSelect(select);
            _Browse.Retrieve();
            _Browse.Form.UnselectAllRows();
        }
    }
}
