/*
 * Moves costs of accounting movements forward from etapa_zakazky rows that have datum_ukonceni
 * set. The run method selects movements linked by relation 23165 to such an etapa, and a group
 * visitor hands each etapa's rows to _Preuctovani. In one transaction per etapa, the rows are
 * unlinked; if a next etapa exists, they are either relinked to it or posted as a class 33
 * document that moves the amount to the next utvar. That document is accounted with the ucetni
 * period switched temporarily when needed.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Srv;
using Noris.LCS.Base;
using Xal;


namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Cowley přeúčtování výrobních nákladů.
	/// </summary>
	internal class PreuctovaniVyrobnichNakladuCwl : NrsCowley
	{
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			// Checked only outside config mode; a zero or missing poradac, nakladovy_ucet or
			// vynosovy_ucet counts as unset, and all three are read by _Preuctovani.
			if (!ConfigMode)
			{
				if (Params.GetItemInt32(0, "poradac", 0) == 0)
					Message.Error("Musí být vybrán pořadač.");

				if (Params.GetItemInt32(0, "nakladovy_ucet", 0) == 0)
					Message.Error("Vztah Nákladový účet musí být zadán.");

				if (Params.GetItemInt32(0, "vynosovy_ucet", 0) == 0)
					Message.Error("Vztah Výnosový účet musí být zadán.");
			}
		}

		protected override void InitParams(InitParamsEventArgs e)
		{
			// The condition reduces to !ConfigMode, so the parameter window is shown only in
			// config mode.
			if (!ConfigMode || (HasImplicitParams && !ConfigMode))
			{
				e.Visible = false;
			}
		}

		protected override void RelationFill(RelationFillEventArgs e)
		{
			switch (e.RelationData.RelationColumnName)
			{
				case "poradac":
					// Offers only poradac records with cislo_tridy 33, the class of the document
					// _Preuctovani creates.
					e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 33);
					break;
			}
		}

		#region Implementace procesní pohledu 22407

		/// <summary>
		/// Proveďe přeúčtování výrobních nákladů.
		/// </summary>
		public void PreuctovaniVyrobnichNakladu()
		{
			string sql = @"select up.cislo_subjektu doklad, up.cislo_objektu polozka, up.pripad datum_pripadu, z.cislo_subjektu zakazka, up.pocetkc castka, ez.cislo_nonsubjektu etapa_zakazky,
	ez.datum_ukonceni datum_ukonceni, up.utvar up_utvar, ez.utvar ez_utvar, ez.poradi poradi
	from lcs.objekt_ucetnipohyb up
	join lcs.zakazky z on z.cislo_subjektu = up.obchodni_pripad
	join lcs.objektsubjekt os on os.cislo_vztahu = 23165 and os.cislo_objektu = up.cislo_objektu and os.cislo_dokladu = up.cislo_subjektu
	join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = os.cislo_subjektu
	join lcs.etapa_zakazky ez on ez.vyrobni_etapa = ps.cislo_subjektu and ez.zakazka = z.cislo_subjektu and ez.datum_ukonceni is not null";

			Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);

			// Each handled group has its relation 23165 rows deleted or moved to the next etapa,
			// which changes what the join can match on the next Retrieve. The loop runs while
			// Retrieve reports rows.
			while (ds.Retrieve() > 0)
			{
				// Calls _Preuctovani once per run of rows sharing etapa_zakazky; StartGroup and
				// EndGroup are inclusive indexes into e.View.
				DsGroupVisitor dsg = new DsGroupVisitor(ds, _Preuctovani, "etapa_zakazky", "datum_ukonceni,poradi");
				dsg.Grouping();
			}
		}

		/// <summary>
		/// Collects the polozka of every row in the group and deletes their relation 23165 links in
		/// one statement; an empty range issues no SQL.
		/// </summary>
		private void OdvazVyrobniEtapyNaPolozkach(DsGroupVisitor.DsGroupEventArgs e)
		{
			Int32Array markUpdate = new Int32Array();
			for (int i = e.StartGroup; i <= e.EndGroup; i++)
			{
				markUpdate.Add(e.View[i].Row.GetItemInt32("polozka"));
			}
			if (markUpdate.Count > 0)
			{
				SqlSelect.ExecuteNonQuery("delete from lcs.objektsubjekt where cislo_objektu in (" + Format.ToSql(markUpdate) + ") and cislo_vztahu = 23165");
			}
		}

		private void _Preuctovani(DsGroupVisitor.DsGroupEventArgs e)
		{
			try
			{
				// Each etapa group has its own transaction. SetComplete is reached only when every
				// step succeeds, and End in the finally block closes the transaction either way.
				DbTransaction.Current.Begin();

				int polozka;
				int aktualni_skupina = e.View[e.StartGroup].Row.GetItemInt32("etapa_zakazky");
				// pro normálové etapy null
				int aktualni_skupina_utvar = e.View[e.StartGroup].Row.GetItemInt32("ez_utvar", 0);

				// načíst další etapy 
				DataRow next = VD.VD.SqlSelect_RetrieveDataRow("select top 1 ez2.* from lcs.etapa_zakazky ez " +
					"join lcs.etapa_zakazky ez2 on ez2.zakazka = ez.zakazka and ez2.poradi>ez.poradi "+
					"where ez.cislo_nonsubjektu =" + Format.ToSql(aktualni_skupina) + " order by ez2.poradi");

				// The next etapa is the one in the same zakazka with the lowest poradi above the
				// current one. With none, the group is on the last etapa and its items are only
				// unlinked.
				if (next == null)
				{
					// odvazat etapy na položkách
					OdvazVyrobniEtapyNaPolozkach(e);
				}
				else
				{
					// vrácení v rámci jednoho útvaru nese i s sebou i přecenění (přesun)
					int next_utvar = next.GetItemInt32("utvar", 0);
					int next_etapa = next.GetItemInt32("vyrobni_etapa", 0);

					// podobně pokud na následující etapě není útvar
					if ((next_utvar == 0)
						||
						(aktualni_skupina_utvar == next_utvar))
					{
						// odvazat etapy na položkách
						OdvazVyrobniEtapyNaPolozkach(e);

						// a znovu provazat položky na další etapu
						for (int i = e.StartGroup; i <= e.EndGroup; i++)
						{
							int doklad = e.View[i].Row.GetItemInt32("doklad");
							polozka = e.View[i].Row.GetItemInt32("polozka");
							SqlSelect.AddDynamicEntryRelation(doklad, polozka, next_etapa, 23165); // Položka - provázané etapy výrobní
						}
					}

					else if ((next_utvar > 0) && (next_utvar != aktualni_skupina_utvar)) // bylo zadáno že úvtary jsou odlišné
					{
						// odvazat etapy na položkách
						OdvazVyrobniEtapyNaPolozkach(e);

						int poradac = Params.GetItemInt32(0, "poradac");
						INrsInstance zauc = NrsInstance.GetInstance(33, poradac);
						zauc.Reset();
						// Gives both entries of one item the same skupina: the first item gets 1,
						// the second 2, and so on.
						int groupID = 1;
						RecordPeriod ucetniObdobiPred;
						RecordPeriod ucetniObdobiPo;
						bool tmpResetPeriod;
						for (int i = e.StartGroup; i <= e.EndGroup; i++)
						{
							DataRow r = e.View[i].Row;
							polozka = r.GetItemInt32("polozka");
							decimal castka = r.GetItemDecimal("castka");
							int doklad = r.GetItemInt32("doklad");
							int zakazka = r.GetItemInt32("zakazka");
							int up_utvar = r.GetItemInt32("up_utvar", 0);
							DateTime datum_pripadu = r.GetItemDateTime("datum_pripadu", DateTime.MinValue);
							DateTime datum_ukonceni = r.GetItemDateTime("datum_ukonceni", DateTime.MinValue);
							// A movement dated before the etapa end is posted on the end date; one
							// dated later keeps its own date. A missing date reads as
							// DateTime.MinValue, so the other date wins.
							DateTime datum_pripadu_novy = (DateTime.Compare(datum_pripadu, datum_ukonceni) > 0) ? datum_pripadu : datum_ukonceni; // např přebateou etapu zauctuji dle op, ale při dalších musím zauctovat na konec etapy ne méně třeba 31.12. 

							// First entry, side D: vynosovy_ucet on the movement's own up_utvar,
							// for the full castka.
							int newPos = zauc.NewEntry();
							zauc.Entries.SetItem(newPos, "skupina", groupID);
							zauc.Entries.SetItem(newPos, "datum_pripadu", datum_pripadu_novy);
							zauc.DataContainer.SetRelation(zauc.Entries, newPos, "obchodni_pripad", zakazka);
							zauc.DataContainer.SetRelation(zauc.Entries, newPos, "cislo_ucet", Params.GetItemInt32(0, "vynosovy_ucet"));
							zauc.DataContainer.SetRelation(zauc.Entries, newPos, "cislo_utvar", up_utvar);
							zauc.Entries.SetItem(newPos, "strana", "D");

							zauc.DataContainer.SetItem(zauc.Entries, newPos, "castka", castka);

							// Second entry, side M: nakladovy_ucet on next_utvar for the same
							// castka, also linked to next_etapa through relation 23164.
							newPos = zauc.NewEntry();

							zauc.Entries.SetItem(newPos, "skupina", groupID);
							zauc.Entries.SetItem(newPos, "datum_pripadu", datum_pripadu_novy);
							zauc.DataContainer.SetRelation(zauc.Entries, newPos, "obchodni_pripad", zakazka);
							zauc.DataContainer.SetRelation(zauc.Entries, newPos, "cislo_ucet", Params.GetItemInt32(0, "nakladovy_ucet"));
							zauc.DataContainer.SetRelation(zauc.Entries, newPos, "cislo_utvar", next_utvar);
							zauc.Entries.SetItem(newPos, "strana", "M");

							zauc.DataContainer.SetItem(zauc.Entries, newPos, "castka", castka);
							zauc.EntriesRelations.AddRelation(23164, next_etapa, newPos);

							groupID++;
						}
						// The header date is copied from entry 0, the first row of the group.
						zauc.Master.SetItem(0, "datum_pripadu", zauc.Entries.GetItemDateTime(0, "datum_pripadu"));
						zauc.Master.SetItem(0, "poznamka", "Převod nákladů mezi útvary.");
						zauc.Update();

						// účetní obdobý nutno zaúčtovat v uč. obdobý nového data účtování
						ucetniObdobiPred = Periods.GetPeriod("ucetni");
						// The target period is looked up from the header date, falling back to
						// entry 0's date if the header date is null.
						ucetniObdobiPo = Periods.GetPeriod("ucetni", zauc.Master.GetItemDateTime(0, "datum_pripadu", zauc.Entries.GetItemDateTime(0, "datum_pripadu")));
						tmpResetPeriod = false;

						try
						{
							// If the current ucetni period differs from the posting date's period,
							// it is switched for the run and restored in finally, even when
							// zauctovani fails.
							if (Periods.ComparePeriods("ucetni", ucetniObdobiPred, ucetniObdobiPo) != 0)
							{
								Periods.SetPeriod("ucetni", ucetniObdobiPo);
								tmpResetPeriod = true;
							}

							// Runs the class 33 zauctovani cowley on the new document, with
							// ParamsOK set so its parameters count as already checked.
							using (INrsCowley nd = NrsCowley.GetCowley(33, "zauctovani", this.FolderNumber, true))
							{
								nd.Initialize(zauc.RecordNumber, this);
								nd.ParamsOK = true;
								nd.Run();
							}
						}
						finally
						{
							if (tmpResetPeriod)
							{
								Periods.SetPeriod("ucetni", ucetniObdobiPred);
								tmpResetPeriod = false;
							}
						}
					}

				}

				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}


		#endregion
	}
}
