/*
 * Drives a document made of one master row and a grid of entry rows, reacting to its load, reset,
 * duplicate, reference-generation, relation and item-change events. Setting an entry's "polozka"
 * looks up a matching row in the ZakazkovyCenikInst price list for the master's zakaznik, either
 * automatically or through a browse dialog, and copies its prices into that entry. Item edits then
 * cascade: sirka and delka give mnozstvi, while mnozstvi, pocet and the unit prices recompute the
 * row "cena" and then the master "cena_celk". The master zakaznik also supplies kod_meny, predano,
 * tiskarna and sleva, and scopes the price-list filters. OdvedeniOperaceInst.LogicProtect is
 * reapplied to entry rows after load, entry reset and polozka changes.
 */
using Noris.Cyvelin.Srv;
using Noris 				.Kernel;
using Noris.Modules.AppGlobals;
using Noris.Modules.Dictionary;
using Noris.Modules.WorkFlow;
using Noris.Server.UI;
using Noris.Srv;
using Noris.UI;
using System;
using System.Data;
using System.Linq;
using System.Text;
using static Noris.LCS.Base.Globals;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// New-Instance {2, Cyvelin}<br />
	/// Třída 22005 {00000004} : Předkalkulace {PRED;2.12;10002}
	/// </summary>
	public class PredkalkulaceInst : NrsInstance
	{


		#region Constants

		/// <summary>
		/// Číslo třídy {00000004}
		/// </summary>
		public const int CisloTridy = 22005;

		#endregion


		#region OnRetrieveAfter

		/// <summary>
		/// Přenastavení instance po its načtení
		/// </summary>
		protected override void RetrieveAfter(RetrieveEventArgs e)
		{
			// kod_meny is always re-derived from the current zakaznik on load.
			// Master.AcceptChanges is then called so the recomputed value is accepted straight
			// away rather than left as a user edit; with no zakaznik (zero) the stored value is
			// kept.
			int zakaznik = Master.GetItemInt32(0, "zakaznik");
			if (zakaznik > 0)
			{
				Master.SetItem<string>(0, "kod_meny", Globals.GetKodMenyZakaznika(zakaznik));
				Master.AcceptChanges();
			}
			// LogicProtect runs once per loaded entry row; an empty grid makes no calls.
			for (int i = 0; i < this.Entries.RowCount(); i++)
			{
				OdvedeniOperaceInst.LogicProtect(Entries, i);
			}
		}

		#endregion


		#region OnRelationFill

		/// <summary>
		/// Adds browse filters to relation lookups. Entry rows use relation 22106 and the podminka
		/// column, while the master uses the tiskarna and predano columns.
		/// </summary>
		protected override void RelationFill(RelationFillEventArgs e)
		{
			DataContainerEventArgs args = e;

			if (args.ActualDs == this.Entries)
			{
				switch (e.RelationData.RelationNumber)
				{

					//can't apply DataContainer.RelationRestrictOnClient because keyvalue is not known until runtime:
					case 22106:
						// pracoviste comes from the edited entry row, while the customer always
						// comes from master row 0.
						int pracoviste = args.ActualDs.GetItemInt32(args.ActualRow, "pracoviste");
						int odberatel = this.Master.GetItemInt32(0, "zakaznik");

						// NewRelation returns an id that becomes the first argument of the
						// zakaznik condition, attaching that condition to the new relation. The
						// pracoviste and stav conditions use 0 and stay at the root.
						int br = args.Omd.BrowseData.BigFilter.NewRelation(ZakazkovyCenikInst.CisloTridy, 22949, "lcs.zakazkovy_cenik_hlavicka_22.polozka", RelationSide.Right);
						args.Omd.BrowseData.BigFilter.AddFilterRelation(br, 22948, "lcs.zakazkovy_cenik_hlavicka_22.zakaznik", "=", odberatel);
						args.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22041, "lcs.vztahysubjektu.cislo_vztaz_subjektu", "=", pracoviste);
						//filtrovat jenom polozky, ktere jsou stavu A
						args.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.stav", "=", "A");
						break;

				}


				// Runs outside the switch, so it applies to any entry relation whose column is
				// podminka. The browse switches to template 22283 of the ZakazkovyCenikInst class,
				// limited to the master's zakaznik and this row's polozka (0 when the row has
				// none).
				if (args.RelationData.RelationColumnName == "podminka")
				{
					args.Omd.BrowseData.TemplateNumber = 22283;
					args.Omd.BrowseData.ClassNumber = ZakazkovyCenikInst.CisloTridy;
					args.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22948, "lcs.zakazkovy_cenik_hlavicka_22.zakaznik", "=", this.Master.GetItemInt32(0, "zakaznik"));
					args.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22949, "lcs.zakazkovy_cenik_hlavicka_22.polozka", "=", Entries.GetItemInt32(args.ActualRow, "polozka"));
				}
			}

			else
			{
				switch (e.RelationData.RelationColumnName)
				{
					case "tiskarna":
						// The master's zakaznik is passed to ZakazkyInst, which builds the
						// tiskarna filter.
						ZakazkyInst.TiskarnaRelationFillParams(e, Master.GetItemInt32(0, "zakaznik"));  // ZakazkyInst.cs
						break;
					case "predano":
						//pouze lidi z zakaznik nebo tiskarna
						int org = args.ActualDs.GetItemInt32(args.ActualRow, "zakaznik");
						// The first condition returns id br, and its operator is set to OR. The
						// second condition is added under br, so contacts of either the row's
						// zakaznik or its tiskarna are offered.
						int pracoviste = args.ActualDs.GetItemInt32(args.ActualRow, "tiskarna");
						int br = args.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1443, "lcs.kontaktni_osoby.cislo_organizace", "=", org);
						args.Omd.BrowseData.BigFilter.SetLogicalOperator(br, "OR");
						args.Omd.BrowseData.BigFilter.AddFilterRelation(br, 1443, "lcs.kontaktni_osoby.cislo_organizace", "=", pracoviste);
						break;
				}
			}
		}
		#endregion

		#region OnRelationChangedAfter

		/// <summary>
		/// Runs the filter against the header/item join through ApplyFiltersToSelect with template
		/// 22230. Exactly one hit is taken directly. Zero or several hits open a single-select
		/// browse dialog in forms, and do nothing elsewhere. A chosen cislo_objektu goes to
		/// _GetZakCenikPolozka.
		/// </summary>
		private void _LookForCenikPolozka(RelationChangedEventArgs e, BigFilter bf)
		{
			int cp = 0;
			Int32Array cenikLst;
			string sql = "SELECT p.cislo_objektu FROM lcs.zakazkovy_cenik_hlavicka_22 h JOIN lcs.zakazkovy_cenik_polozka_22 p on h.cislo_subjektu = p.cislo_subjektu";
			SqlParser.ApplyFiltersToSelect(ref sql, ZakazkovyCenikInst.CisloTridy, 22230, bf);
			SqlSelect.GetInt32Array(sql, out cenikLst);
			// Only a single match is automatic; with two matching price-list rows the user must
			// pick one.
			if (cenikLst.Count == 1) cp = cenikLst[0];
			else if (IsForm)
			{// prohlížení seznamu cenikPolozka
				OpenBrowseData obd = new OpenBrowseData();
				obd.ClassNumber = ZakazkovyCenikInst.CisloTridy;
				obd.MultiSelect = false;
				obd.TemplateNumber = 22283;
				obd.BigFilter = bf;
				using (NrsDynamicPage dp = BrowsePageDP.Create(obd, true))
				{
					IBrowsePageDP bdp = dp as IBrowsePageDP;
					dp.OpenDialog();
					if (bdp.Params.DialogResult.Click == NrsDialogResultType.OK)
					{
						Int32Array selectedNumbers = new Int32Array();
						// Only the first selected number is used, whether it comes from the
						// checkbox browse or from the first selected row's cislo_objektu.
						if (bdp.Browse.TemplateNumber > 0)
						{   // zaškrkávací browse
							selectedNumbers = bdp.Browse.GetSelectedObjectNumbers();
						}
						else
						{   // obvykle pouze jeden řádek
							DataRow[] selectedRows = bdp.Browse.GetSelectedRows();
							if (selectedRows.Length > 0) selectedNumbers.Add(Datastore.GetItem<int>(selectedRows[0], "cislo_objektu"));
						}
						if (selectedNumbers.Count > 0)
						{
							cp = selectedNumbers[0];
						}
					}
				}
			}
			// cp stays 0 on cancel, on an empty selection, or outside forms when the match is not
			// unique, leaving the entry's prices and podminka untouched.
			if (cp > 0) _GetZakCenikPolozka(e, cp);
		}

		// nacte zaznam z ZakCeniku podle objektu a podle zaznamu pred. polozky a nastavi radky predkalkulace
		private void _GetZakCenikPolozka(RelationChangedEventArgs e, int cisloObjektu)
		{
			// The left join returns the price-list row even without a podminka; the filter name
			// comes back as podminka_nazev (null in that case).
			DataRow zakaznickyCenikPolozka = VD.VD.SqlSelect_RetrieveDataRow("select top 1 s.nazev as podminka_nazev,p.* from lcs.zakazkovy_cenik_polozka_22 p " +
																								"left outer join lcs.filters s on s.cislo_filtru = p.podminka where p.cislo_objektu  =" + Format.ToSql(cisloObjektu));
			if (zakaznickyCenikPolozka != null)
			{
				NastavCenuPolozkyPodleCeniku(zakaznickyCenikPolozka, e.ActualRow);
				int podminkaId = Datastore.GetItemInt32(zakaznickyCenikPolozka, "podminka");
				// A positive podminka becomes the row's relation. Otherwise podminka is cleared,
				// and in forms the displayed podminka_nazev is cleared as well.
				if (podminkaId > 0)
					e.ActualDs.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "podminka", podminkaId);
				else
				{
					e.ActualDs.SetNull(e.ActualRow, "podminka");
					if (IsForm) e.ActualDs.SetNull(e.ActualRow, "podminka_nazev");
				}

			}
		}

		/// <summary>
		/// Chooses between new and current prices. When datum_nove_ceny falls on or before the
		/// master datum_ceny (today if null), nova_cena_merna and nova_cena_kusova are used. For
		/// example, when both dates fall on the same day the comparison gives 0 and the new prices
		/// apply. A missing or null datum_nove_ceny means MaxValue, so the current prices are used.
		/// A null row does nothing.
		/// </summary>
		private void NastavCenuPolozkyPodleCeniku(DataRow zakaznickyCenikPolozka, int row)
		{
			if (zakaznickyCenikPolozka != null)
			{
				DateTime datumPredkalkulace = this.Master.GetItemDateTime(0, "datum_ceny", GetDate().Date);
				DateTime datumNoveCeny = zakaznickyCenikPolozka.Table.Columns.Contains("datum_nove_ceny") ? Datastore.GetItemDateTime(zakaznickyCenikPolozka, "datum_nove_ceny", DateTime.MaxValue) : DateTime.MaxValue;
				if (DateTime.Compare(datumNoveCeny.Date, datumPredkalkulace.Date) <= 0)
				{//datumNoveCeny <= datumPredkalkulace
					// Each price is copied only if the source row has that column; absent columns
					// leave the entry's existing value.
					if (zakaznickyCenikPolozka.Table.Columns.Contains("nova_cena_merna"))
						this.Entries.DataContainer.SetItem(this.Entries, row, "cena_merna", zakaznickyCenikPolozka["nova_cena_merna"]);
					if (zakaznickyCenikPolozka.Table.Columns.Contains("nova_cena_kusova"))
						this.Entries.DataContainer.SetItem(this.Entries, row, "cena_kusova", zakaznickyCenikPolozka["nova_cena_kusova"]);
				}
				else
				{
					if (zakaznickyCenikPolozka.Table.Columns.Contains("cena_merna"))
						this.Entries.DataContainer.SetItem(this.Entries, row, "cena_merna", zakaznickyCenikPolozka["cena_merna"]);
					if (zakaznickyCenikPolozka.Table.Columns.Contains("cena_kusova"))
						this.Entries.DataContainer.SetItem(this.Entries, row, "cena_kusova", zakaznickyCenikPolozka["cena_kusova"]);
				}
			}
		}


		/// <summary>
		/// Handles relation assignments and removals. Entry rows react to polozka, podminka and
		/// pracoviste; the master reacts to zakaznik. A non-insert change is handled as a removal.
		/// </summary>
		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
			DataContainerEventArgs args = e;
			if (args.ActualDs == this.Entries)
			{
				switch (e.RelationData.RelationColumnName)
				{
					case "polozka":

						if (e.InsertMode)
						{
							// Price-list headers are filtered by the master's zakaznik and the
							// newly chosen polozka before looking up the price row.
							BigFilter bf = new BigFilter();
							bf.Reset(ZakazkovyCenikInst.CisloTridy); //21101
							//Filter for zakaznik
							bf.AddFilterRelation(0, 22948, "lcs.zakazkovy_cenik_hlavicka_22.zakaznik", "=", this.Master.GetItemInt32(0, "zakaznik"));
							//Filter for polozka
							bf.AddFilterRelation(0, 22949, "lcs.zakazkovy_cenik_hlavicka_22.polozka", "=", e.NewValue);
							_LookForCenikPolozka(e, bf);

							// Item attributes and its calculated prices are read by
							// cislo_subjektu. Each value is copied only into columns the grid
							// actually has.
							DataRow pracoviste = VD.VD.SqlSelect_RetrieveDataRow("select top 1 jednotka,  plocha,  souctovat,  je_soucet, cena_merna cena_merna_kalk, cena_kusova cena_kusova_kalk from lcs.polozky_hlavicka where cislo_subjektu=" + Format.ToSql(e.NewValue));

							if (args.ActualDs.Columns.Contains("jednotka")) args.ActualDs.SetItem(args.ActualRow, "jednotka", pracoviste["jednotka"]);
							if (args.ActualDs.Columns.Contains("plocha")) args.ActualDs.SetItem(args.ActualRow, "plocha", pracoviste["plocha"]);
							if (args.ActualDs.Columns.Contains("je_soucet")) args.ActualDs.SetItem(args.ActualRow, "je_soucet", pracoviste["je_soucet"]);
							if (args.ActualDs.Columns.Contains("souctovat")) args.ActualDs.SetItem(args.ActualRow, "souctovat", pracoviste["souctovat"]);
							// predkalkulovane ceny
							if (args.ActualDs.Columns.Contains("cena_merna_kalk")) args.ActualDs.SetItem(args.ActualRow, "cena_merna_kalk", pracoviste["cena_merna_kalk"]);
							if (args.ActualDs.Columns.Contains("cena_kusova_kalk")) args.ActualDs.SetItem(args.ActualRow, "cena_kusova_kalk", pracoviste["cena_kusova_kalk"]);

							//implicitni nastaveni kusy nebo  0m2
							if (args.ActualDs.Columns.Contains("cena_merna_kalk") && args.ActualDs.IsNull(args.ActualRow, "cena_merna_kalk")) args.ActualDs.DataContainer.SetItem(args.ActualDs, args.ActualRow, "mnozstvi", 0);
							// Together with the line above, this gives a default quantity: a null
							// calculated measure price sets mnozstvi to 0, and a null calculated
							// piece price sets pocet to 1.
							if (args.ActualDs.Columns.Contains("cena_kusova_kalk") && args.ActualDs.IsNull(args.ActualRow, "cena_kusova_kalk")) args.ActualDs.DataContainer.SetItem(args.ActualDs, args.ActualRow, "pocet", 1);

							// When plocha is "A", sirka is written back to its current value
							// through the DataContainer. Otherwise both sirka and delka are
							// cleared.
							if (pracoviste["plocha"].Equals("A"))
							{//Ano
								if (args.ActualDs.Columns.Contains("sirka")) this.DataContainer.SetItem(args.ActualDs, args.ActualRow, "sirka", args.ActualDs.GetItem<int?>(args.ActualRow, "sirka"));
							}
							else
							{//Ne
								if (args.ActualDs.Columns.Contains("sirka")) args.ActualDs.SetNull(args.ActualRow, "sirka");
								if (args.ActualDs.Columns.Contains("delka")) args.ActualDs.SetNull(args.ActualRow, "delka");
							}

							//If je_soucet == "Ano" calculate "mnozstvi" = sum of "souctovat"=="Ano"
							if (pracoviste["je_soucet"].Equals("A"))
							{
								// A summing item gets mnozstvi as the sum of pocet × mnozstvi over
								// every row marked souctovat "A", with pocet defaulting to 1.
								// Example: rows (2.5, 4) and (3, null) give 10 + 3 = 13. Without a
								// souctovat column the sum is 0.
								decimal mnozstvi = decimal.Zero, pocet, cena_merna;
								for (int j = 0; j < args.ActualDs.Rows.Count; j++)
								{
									if (args.ActualDs.Columns.Contains("souctovat") && Datastore.GetItemString(args.ActualDs.Rows[j], "souctovat", "N").Equals("A"))
									{
										cena_merna = args.ActualDs.GetItemDecimal(j, "mnozstvi");
										pocet = args.ActualDs.GetItemDecimal(j, "pocet", decimal.One);
										mnozstvi += pocet * cena_merna;
									}
								}
								args.ActualDs.DataContainer.SetItem(args.ActualDs, args.ActualRow, "mnozstvi", mnozstvi);
							}
						}

						else
						{   //delete actual cenik entries
							// On removal, podminka and the copied attributes are cleared.
							// cena_merna, cena_kusova, cena and cenik are cleared without a column
							// check.
							args.ActualDs.DataContainer.SetRelation(args.ActualDs, args.ActualRow, "podminka", null);
							if (args.ActualDs.Columns.Contains("jednotka")) args.ActualDs.SetNull(args.ActualRow, "jednotka");
							if (args.ActualDs.Columns.Contains("plocha")) args.ActualDs.SetNull(args.ActualRow, "plocha");
							if (args.ActualDs.Columns.Contains("souctovat")) args.ActualDs.SetNull(args.ActualRow, "souctovat");
							if (args.ActualDs.Columns.Contains("je_soucet")) args.ActualDs.SetNull(args.ActualRow, "je_soucet");
							// destructive must update values
							args.ActualDs.SetNull(args.ActualRow, "cena_merna");
							args.ActualDs.SetNull(args.ActualRow, "cena_kusova");
							args.ActualDs.SetNull(args.ActualRow, "cena");
							args.ActualDs.SetNull(args.ActualRow, "cenik");
						}
						// Protection is refreshed in both the assign and remove branches.
						OdvedeniOperaceInst.LogicProtect(args.ActualDs, args.ActualRow);
						break;

					case "podminka":
						// Clearing podminka wipes the prices. A client assignment looks the price
						// row up by header cislo_subjektu. A server-side assignment only stores
						// e.Name in cenik.
						if (!e.InsertMode)
						{
							args.ActualDs.SetNull(args.ActualRow, "cena_merna");
							args.ActualDs.SetNull(args.ActualRow, "cena_kusova");
							args.ActualDs.SetNull(args.ActualRow, "cena");
							args.ActualDs.SetNull(args.ActualRow, "cenik");
						}
						else if (args.IsCalledFromClient)
						{
							BigFilter bf = new BigFilter();
							bf.Reset(ZakazkovyCenikInst.CisloTridy); //21101
							// The new value goes through Format.ToSql before entering the filter
							// expression.
							string expression = "lcs.zakazkovy_cenik_hlavicka_22.cislo_subjektu =" + Format.ToSql(e.NewValue);
							bf.AddFilterExpression(0, "lcs.zakazkovy_cenik_hlavicka_22.cislo_subjektu", expression);
							_LookForCenikPolozka(e, bf);
						}
						else
						{
							args.ActualDs.SetItem<string>(args.ActualRow, "cenik", e.Name);
						}
						break;

					case "pracoviste":
						// Removing pracoviste also removes the row's polozka relation.
						if (!e.InsertMode)
							args.ActualDs.DataContainer.SetRelation(args.ActualDs, args.ActualRow, "polozka", null);
						break;
				}

			}
			else
			{
				switch (e.RelationData.RelationColumnName)
				{
					case "zakaznik":
						// Assigning a zakaznik fills kod_meny and sets predano to the first
						// contact, or null when there is none. tiskarna is set only when a
						// positive id comes back; otherwise the old value stays. sleva comes from
						// the zakaznik table with null read as 0. Removing zakaznik only resets
						// sleva to 0.
						if (e.InsertMode)
						{
							args.ActualDs.SetItem<string>(args.ActualRow, "kod_meny", Globals.GetKodMenyZakaznika(e.NewValue));

							Int32Array kontaktLst = ZakazkyInst.GetKontaktOsoba(e.NewValue);
							if (kontaktLst.Count > 0)
							{
								args.ActualDs.DataContainer.SetRelation(args.ActualDs, 0, "predano", kontaktLst[0]);
							}
							else
								args.ActualDs.DataContainer.SetRelation(args.ActualDs, 0, "predano", null);
							int tiskarnaId = ZakazkyInst.GetTiskarna(e.NewValue);
							if (tiskarnaId > 0)
								args.ActualDs.DataContainer.SetRelation(args.ActualDs, 0, "tiskarna", tiskarnaId);
							decimal sleva = SqlSelect.GetDecimal("select top 1 isnull(sleva,0)  from lcs.zakaznik where organizace=" + Format.ToSql(e.NewValue));
							args.ActualDs.DataContainer.SetItem(args.ActualDs, 0, "sleva", sleva);

						}
						else
							args.ActualDs.DataContainer.SetItem(args.ActualDs, 0, "sleva", 0);
						break;
				}
			}
		}
		#endregion

		#region OnGenerateReference

		/// <summary>
		/// Builds references of the form NNNNN-yy. It takes the greatest existing predkalkulace
		/// reference ending in the current two-digit year, keeps its first five characters and adds
		/// 1. The string max orders like numbers because of the zero padding.
		/// </summary>
		protected override string GenerateReference()
		{
			DateTime actualDate = GetDate();
			string pointInTime = actualDate.ToString("yy");

			string maxReferenceSql = "SELECT max(reference_subjektu) " +
										"FROM lcs.subjekty " +
										"JOIN lcs.predkalkulace_hlavicka ON lcs.subjekty.cislo_subjektu = lcs.predkalkulace_hlavicka.cislo_subjektu " +
										"WHERE reference_subjektu LIKE '_____-" + pointInTime + "'";

			string maxReference = SqlSelect.GetString(maxReferenceSql);

			// Example: a max of "00041-yy" yields "00042-yy". No match gives "0", so the result is
			// "00001-yy".
			if (string.IsNullOrEmpty(maxReference)) maxReference = "0";
			else maxReference = maxReference.Substring(0, 5);

			int referenceId;

			try
			{
				// A non-numeric five-character prefix makes the conversion throw, and numbering
				// restarts at 1.
				referenceId = Convert.ToInt32(maxReference) + 1;
			}
			catch (Exception)
			{
				referenceId = 1;
			}

			return referenceId.ToString("00000") + "-" + pointInTime;

		}
		#endregion

		#region OnDeleteEntryAfter
		/// <summary>
		/// The total is recomputed from the remaining rows after a delete.
		/// </summary>
		protected override void DeleteEntryAfter(DeleteEntryEventArgs e)
		{
			f_prepocet_ceny_celkem();
		}


		#endregion

		#region OnResetEntryAfter
		/// <summary>
		/// Interactive inserts below the first row inherit pracoviste from the row above. Every
		/// reset type then clears sirka, delka and mnozstvi, sets pocet to 1, reapplies protection,
		/// recomputes the total and, when interactive, moves focus.
		/// </summary>
		protected override void ResetEntryAfter(ResetEntryEventArgs e)
		{
			ResetEntryType type = e.Type;
			switch (type)
			{
				case ResetEntryType.InsertRow:
					if (Interactive && e.ActualRow > 0)
						Entries.DataContainer.SetRelation(Entries, e.ActualRow, "pracoviste", Entries.GetItem<int?>(e.ActualRow - 1, "pracoviste"));
					break;
			}
			// defaultni hodnoty
			Entries.SetNull(e.ActualRow, "sirka");
			Entries.SetNull(e.ActualRow, "delka");
			Entries.SetNull(e.ActualRow, "mnozstvi");
			Entries.DataContainer.SetItem(Entries, e.ActualRow, "pocet", 1);
			OdvedeniOperaceInst.LogicProtect(Entries, e.ActualRow);
			f_prepocet_ceny_celkem();
			if (Interactive)
				Entries.Form.ItemFocus(e.ActualRow, _ColumnToFocus(e.ActualRow));
		}

		// prvni viditelny, needitovany a prazdny sloupec radku
		private string _ColumnToFocus(int row)
		{
			// Returns the first column in this order that is visible, editable and empty; pocet
			// qualifies even when filled. Example: with pracoviste_refer filled and polozka_nazev
			// empty, polozka_nazev is returned. If none qualifies, the last one, "cena", is
			// returned.
			string column = "";
			StringArray columns = new StringArray(new string[] { "pracoviste_refer", "polozka_nazev", "podminka_nazev", "sirka", "delka", "mnozstvi", "jednotka", "pocet", "cena_merna", "cena_kusova", "cena" });
			for (int i = 0; i < columns.Length; i++)
			{
				column = columns[i];
				if (!Entries.Form.IsCellInvisible(row, column) && !Entries.Form.IsCellProtected(row, column) && (Entries.IsNull(row, column) || column == "pocet"))
					break;
			}
			return column;
		}
		#endregion

		#region OnRegisterItemChange
		protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
		{
			var args = e;
			// Lists the entry columns that feed mnozstvi and cena, plus the master's
			// nazev_subjektu and plocha.
			var names = new StringArray();
			names.Add("sirka");
			names.Add("delka");
			names.Add("pocet");
			names.Add("mnozstvi");
			names.Add("nazev_subjektu");
			names.Add("cena_merna");
			names.Add("cena_kusova");
			names.Add("plocha");
			args.AddItemNames(names);
		}
		#endregion

		#region OnResetAfter
		protected override void ResetAfter(ResetEventArgs e)
		{
			// Defaults for a new record: datum, datum_ceny and predano_kdy are set to the current
			// date, sleva to 0, both counts to 1, and a default offer text is filled in.
			Master.SetItem<DateTime>(0, "datum", GetDate());
			Master.SetItem<DateTime>(0, "datum_ceny", GetDate());
			Master.SetItem<DateTime>(0, "predano_kdy", GetDate());
			Master.SetItem<string>(0, "predano_jak", "F");
			Master.SetItem<int>(0, "sleva",0);

			Master.SetItem<int>(0, "pocet_barev", 1);
			Master.SetItem<int>(0, "pocet_uzitku", 1);
			Master.SetItem<string>(0, "nabid_text", "Vážení obchodní partneři,\r\n\tna základě Vaší poptávky Vám sdělujeme předpokládanou výši nákladů na zpracování výše uvedené zakázky.");
			Master.SetItem<string>(0, "stav_fakturace", "1");
		}
		#endregion

		#region OnDuplicateAfter
		protected override void DuplicateAfter(DuplicateEventArgs e)
		{
			// A copy drops relation 22037 on the left side and the predano handover data, and it
			// gets fresh datum and datum_ceny.
			MasterRelations.DeleteRelations(22037, RelationSide.Left);
			Master.DataContainer.SetRelation(Master, 0, "predano", null);
			Master.SetItem<DBNull>(0, "predano_kdy", DBNull.Value);
			Master.DataContainer.SetItem(Master, 0, "datum", GetDate());
			Master.DataContainer.SetItem(Master, 0, "datum_ceny", GetDate());
		}
		#endregion

		#region OnItemChangedAfter
		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			DataContainerEventArgs args = e;

			if (args.ActualDs == Entries)
			{

				switch (args.ActualItem)
				{
					// mnozstvi is the area sirka × delka, with null read as 0; for example 2 × 3.5
					// = 7.
					case "sirka":
					case "delka":
						args.ActualDs.DataContainer.SetItem(args.ActualDs, args.ActualRow, "mnozstvi",
							args.ActualDs.GetItemDecimal(args.ActualRow, "sirka", Decimal.Zero) * args.ActualDs.GetItemDecimal(args.ActualRow, "delka", Decimal.Zero));
						break;

					// The row price must be recomputed before the total, because the total sums
					// the rows' "cena" values.
					case "mnozstvi":
					case "pocet":
					case "cena_merna":
					case "cena_kusova":
						f_prepocet_ceny_polozky(args.ActualRow);
						f_prepocet_ceny_celkem();
						break;

					default:
						break;
				}
			}
			else
			{
				switch (args.ActualItem)
				{
					case "nazev_subjektu":
						// nabid_vec is filled only while empty, so text the user has entered is
						// kept. It combines reference_subjektu and nazev_subjektu.
						if (args.ActualDs.IsNull(0, "nabid_vec"))
						{
							args.ActualDs.SetItem<string>(0, "nabid_vec", "Nabídka č. " + Master.GetItemString(0, "reference_subjektu") + "," + Master.GetItemString(0, "nazev_subjektu"));
						}
						break;


					case "datum_ceny":
						// A new datum_ceny re-prices every entry from the customer's price list by
						// polozka and podminka, with a null podminka matched as 0. A row with no
						// match keeps its prices.
						DateTime d = args.ActualDs.GetItemDateTime(args.ActualRow, args.ActualItem, GetDate().Date);
						string sql = "select p.* from lcs.zakazkovy_cenik_polozka_22 p join lcs.zakazkovy_cenik_hlavicka_22 h on h.cislo_subjektu = p.cislo_subjektu " +
												 "where h.zakaznik =" + Format.ToSql(Master.GetItemInt32(0, "zakaznik"));

						// microstructura pro predkalkul. polozky
						for (int i = 0; i < Entries.Rows.Count; i++)
						{
							DataRow zakCenikPolzka = VD.VD.SqlSelect_RetrieveDataRow(sql + " and h.polozka =" + Entries.GetItemInt32(i, "polozka") + " and isnull(podminka,0) =" + Entries.GetItemInt32(i, "podminka"));
							NastavCenuPolozkyPodleCeniku(zakCenikPolzka, i);
						}
						break;
				}

			}
		}

		#endregion

		#region OnItemChangedBefore
		protected override void ItemChangedBefore(ItemChangedEventArgs e)
		{
			DataContainerEventArgs args = e;
			if (args.ActualDs == this.Master)
			{
				switch (args.ActualItem)
				{
					case "datum_ceny":
						// An earlier date than today raises an error message, while today itself
						// is accepted. A null value is not checked.
						if (args.NewDbValue != DBNull.Value)
						{
							int compareresult = DateTime.Compare(Convert.ToDateTime(args.NewDbValue).Date, GetDate().Date);
							if (compareresult < 0) Message.Error("Nelze zadat prošlé datum!");
						}
						break;
				}
			}
		}
		#endregion

		#region OnRelationData
		protected override void RelationData(RelationDataEventArgs e)
		{
			// A client-side assignment of podminka uses the ZakazkovyCenikInst class; every other
			// podminka call uses class 575.
			if (e.RelationColumnName == @"podminka")
			{
				int podminka = ((DataContainerEventArgs)e).ActualDs.GetItemInt32(((DataContainerEventArgs)e).ActualRow, "podminka");
				if (((DataContainerEventArgs)e).IsCalledFromClient && e.ActionType == RelationActionType.Assign)
				{ // z dictionary
					e.ClassNumber = ZakazkovyCenikInst.CisloTridy;
				}
				else
				{
					e.ClassNumber = 575;
				}
			}
		}
		#endregion

		private void f_prepocet_ceny_polozky(int row)
		{
			// An entry without polozka gets cena 0. Otherwise cena = (cena_kusova + cena_merna ×
			// mnozstvi) × pocet, with pocet defaulting to 1. Example: (100 + 20 × 7) × 2 = 480.
			if (Entries.GetItemInt32(row, "polozka") == 0) { Entries.SetItem<int>(row, "cena", 0); return; }
			decimal cena_kusova = Entries.GetItemDecimal(row, "cena_kusova");
			decimal cena_merna = Entries.GetItemDecimal(row, "cena_merna");
			decimal mnozstvi = Entries.GetItemDecimal(row, "mnozstvi");
			decimal pocet = Entries.GetItemDecimal(row, "pocet", decimal.One);
			decimal cena = (cena_kusova + (cena_merna * mnozstvi)) * pocet;
			Entries.SetItem<decimal>(row, "cena", cena);
		}
		public void f_prepocet_ceny_celkem()
		{
			// Sums cena over all entry rows into cena_celk; an empty grid gives 0.
			decimal cena = 0;
			for (int i = 0; i < Entries.Rows.Count; i++)
			{
				cena += Entries.GetItemDecimal(i, "cena");
			}
			Master.SetItem<decimal>(0, "cena_celk", cena);
		}
	}
}
