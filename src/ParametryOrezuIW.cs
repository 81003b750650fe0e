/*
 * Dialog for the four crop values orez_vlevo, orez_vpravo, orez_nahore and orez_dole, passed in
 * and out through Value as one semicolon-separated string in that order. InitDynamicPage inserts
 * the single row of the ParametryOrezu datastore and fills it from Value. On Continue, all four
 * fields are checked, written back to Value in the same order, and the window closes as not
 * canceled.
 */
using System;
using Noris.Srv;
using Noris.UI.Window;


namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Šablona pro vkládání parametrů pro ořez
    /// </summary>
    public class ParametryOrezuIW : NrsInputWindow
    {
        public ParametryOrezuIW()
        {
            Template = Repo.Classes.GetPathForms(22280) + "/w_parametry_orezu_iw";
            base.OnClosingEvent += new OnClosingEventHandler(ParametryOrezuIW_OnClosingEvent);
        }
        public override void PreInitDynamicPage(PreInitDynamicPageEventArgs e)
        {
            e.WindowStyle = WindowStyles.Dialog;
            e.TitleText = "Parametry ořezu";
        }

        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            e.OnCloseQuery = false;

            // Row 0 must exist before the SetItem calls below and before ItemButtonClicked reads
            // it back.
            DataContainer.Datastores["ParametryOrezu"].InsertRow();
            string[] splitted = Value.ToString().Split(';');
            // Only exactly four parts are parsed; any other count, for example an empty Value,
            // leaves the row's fields null, which the Continue check then reports. Commas are
            // turned into dots before Convert.ToDecimal.
            if (splitted.Length == 4)
            {
                DataContainer.Datastores["ParametryOrezu"].SetItem(0, "orez_vlevo", Convert.ToDecimal(splitted[0].Replace(",", "."))); ;
                DataContainer.Datastores["ParametryOrezu"].SetItem(0, "orez_vpravo", Convert.ToDecimal(splitted[1].Replace(",", "."))); ;
                DataContainer.Datastores["ParametryOrezu"].SetItem(0, "orez_nahore", Convert.ToDecimal(splitted[2].Replace(",", "."))); ;
                DataContainer.Datastores["ParametryOrezu"].SetItem(0, "orez_dole", Convert.ToDecimal(splitted[3].Replace(",", "."))); ;
            }


        }


        public override bool CheckValue()
        {
            return false;
        }

        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {

            switch (e.ActualItem)
            {
                case "Continue":
                    if (DataContainer.Datastores["ParametryOrezu"].IsNull(0, "orez_vlevo") || DataContainer.Datastores["ParametryOrezu"].IsNull(0, "orez_vpravo")
                        || DataContainer.Datastores["ParametryOrezu"].IsNull(0, "orez_nahore") || DataContainer.Datastores["ParametryOrezu"].IsNull(0, "orez_dole"))
                        Message.Error("Musí být zadány všechnu hodnoty.");
                    // Each value uses format "0.##" in the user's culture, so 2.50 is written as
                    // "2.5" and 3.00 as "3"; the order matches the parsing in InitDynamicPage.
                    Value = DataContainer.Datastores["ParametryOrezu"].GetItemDecimal(0, "orez_vlevo").ToString("0.##", Current.UserCulture()) + ";"
                        + DataContainer.Datastores["ParametryOrezu"].GetItemDecimal(0, "orez_vpravo").ToString("0.##", Current.UserCulture()) + ";"
                        + DataContainer.Datastores["ParametryOrezu"].GetItemDecimal(0, "orez_nahore").ToString("0.##", Current.UserCulture()) + ";"
                        + DataContainer.Datastores["ParametryOrezu"].GetItemDecimal(0, "orez_dole").ToString("0.##", Current.UserCulture());
                    // Cleared before Close so the window ends as confirmed rather than canceled.
                    Canceled = false;
                    Close();
                    break;
                default:
                    break;
            }

        }

        private void ParametryOrezuIW_OnClosingEvent(object sender, OnClosingEventArgs e)
        {

        }
    }
}
