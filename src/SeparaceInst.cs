/*
 * Instance class whose form has its menu disabled on opening and is passed to
 * Globals.FormProtectInstance after each retrieve; it also keeps nazev_barvy in step with the
 * "barva" relation.
 */
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Instance SeparaceInst
    /// </summary>
    public class SeparaceInst : NrsInstance
	{
		#region DEFINICE

		public static int CisloTridy = 22280;

		#endregion DEFINICE

		#region PARAMETRICKE FUNKCE
		/// <summary>
		/// Metoda je volána při otevření datové formy instance.
		/// </summary>
		/// <param name="e"></param>
		public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
		{
			Noris.Cyvelin.Srv.Globals.DisableMenu(e);
		}


		#endregion PARAMETRICKE FUNKCE

        protected override void RetrieveAfter(RetrieveEventArgs e)
        {
            Globals.FormProtectInstance(this);
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            if(e.RelationData.RelationColumnName == "barva")
            {
                // In insert mode the name of the newly related record is copied; any other change
                // to the relation clears nazev_barvy.
                if (e.InsertMode)
                    this.Master.SetItem<string>(0, "nazev_barvy", SqlSelect.GetName(e.NewValue));
                else
                    this.Master.SetNull(0, "nazev_barvy");
            }
        }


    }
}
