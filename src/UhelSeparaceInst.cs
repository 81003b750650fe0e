using Noris.LCS;
using static Noris.UI.DataForm;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Klasa instance: UhelSeparaceInst.
    /// </summary>
    public class UhelSeparaceInst : NrsInstance
	{
		#region VNITRNI FUNKCE
        /// <summary>
        /// Datový zdroj je znovu nastaven (reset) na výchozí hodnoty (nové záznamy).
        ///  Vhodná procedura pro doplnění dat, která by neměla být v otevřených datových strukturách
        /// </summary>
        /// <param name="e">Argumenty události.</param>
        protected override void ResetAfter(ResetEventArgs e)
        {
            // New records start with vychozi_uhel set to "N", so a fresh record is never the
            // default angle until the user switches it.
            this.DataContainer.SetItem(this.Master, 0, "vychozi_uhel", "N");
        }

        /// <summary>
        /// Metoda je volána před metodou __ItemChanged__. Očekává se registrace změn položek, pro které nám metoda ___ItemChangedBefore___ sdělí novou hodnotu.
        /// </summary>
        /// <param name="e">Argument události.</param>
        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // Registering the item is what makes ItemChangedBefore run for vychozi_uhel; without
            // it the uniqueness check would not run while editing.
            e.AddItemName("vychozi_uhel");
        }
        /// <summary>
        /// Metoda je volána při změně registrované položky datového zdroje.
        /// </summary>
        /// <param name="e">Argumenty události.</param>
        protected override void ItemChangedBefore(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "vychozi_uhel":
                    // Only switching to "A" is checked, because switching to "N" cannot create a
                    // second default.
                    if(e.NewValue == "A")
                        _CheckVychoziUhelUnique();
                    break;
            }
        }

        /// <summary>
        /// Data jsou kontrolována při ukládání změn v odpovídající datové struktuře. 
        /// </summary>
        /// <param name="ea"></param>
        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            // The check is repeated on save, because another record may have been made the default
            // after the check that ran during editing.
            if (this.Master.GetItemString(0, "vychozi_uhel") == "A")
                _CheckVychoziUhelUnique();
        }

        /// <summary>
        /// Raises an error when any other row in lcs.uhel_separace_22 already has vychozi_uhel "A".
        /// The current record is excluded by its number, so re-saving the existing default does not
        /// conflict with itself.
        /// </summary>
        private void _CheckVychoziUhelUnique()
        {
            var qu = "select top 1 cislo_nonsubjektu from lcs.uhel_separace_22 where cislo_nonsubjektu <> " + Format.ToSql(this.RecordNumber) 
                + " and vychozi_uhel = 'A'";
            int vybranyUhelJeVychozi = SqlSelect.GetInt32(qu);

            // Any other default row gives a number above zero, which is treated as a conflict.
            if (vybranyUhelJeVychozi > 0)
                Message.Error("GatSynebex000003");
        }

        #endregion VNITRNI FUNKCE

    }
}
