/*
 * Drives a zakazka through its operations and handles some related tasks, each as an NrsCowley
 * function that works on the selected records. posli_dal, vratit_zpet and OpakujEtapu each pick a
 * target operation and hand it to NastavAktualniOperaci. That method closes the old operation,
 * stamps the new one, resets the planning fields and re-opens or closes etapy by poradi. The
 * download classes send a linked externi_soubor back as base64. PremieCwl subclasses supply a
 * column and a view name, from which salary records are created. DobropisovaniSlevCwl builds one
 * dobropis per organizace, and EtapaZakazkyInst adds record hooks. Each transactional action calls
 * Begin, then SetComplete on success, and always End.
 */
using System;
using System.Linq;  
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.UI;
using Noris.UI.Window;
using static Noris.UI.DataForm;
using Xal;
using N = Noris.LCS.Base.Globals;
using Noris.LCS.HumanResources;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>Posle prvitelnou zakazku na dalsi operaci</summary>
	internal class PosliDalCwl : NrsCowley
    {
		/// <summary>UI hooking</summary>
		protected override void Init(InitEventArgs e)
		{
			// The actions below read only RecordNumbers[0], so any selection other than exactly
			// one record is refused here.
			if (RecordNumbers.Count != 1) Message.Error("Funkci lze spustit pouze nad právě jedním záznamem!");
			int hZakazka = RecordNumbers[0];

			// VeVyrobe is the only state passed as allowed.
			ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.VeVyrobe }, hZakazka);


			int iAktualniOP = SqlSelect.GetAttributeInt32(ClassNumber, hZakazka, "aktualni_operace");
			// A zero aktualni_operace leaves nothing to move from, because every action starts
			// from this value.
			if (iAktualniOP == 0) Message.ErrorWithContext(ClassNumber, FolderNumber, hZakazka, "Zakázka nemá přiřazenu aktuální operaci.");
		}


		/// <summary>Dohleda prvni operaci zakazky</summary>
		/// <param name="zakazka">Zakazka</param>
		/// <returns>Operace postupu</returns>
		public static int PrvniOperace(int zakazka)
		{
			// Takes the lowest operation of the zakazka by ps.poradi, then by op.poradi. Callers
			// in this file treat a result of 0 as "none found".
			string sSql =
				"select top 1 op.cislo_nonsubjektu " +
				"from lcs.operace_postupu op " +
				"join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu=op.etapa " +
				"join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = ez.vyrobni_etapa " +
				"where ez.zakazka = " + Format.ToSql(zakazka) + " " +
				"order by ps.poradi, op.poradi";
			int result = SqlSelect.GetInt32(sSql);
			return result;
		}


		/// <summary>Dohleda nasledujici operaci</summary>
		/// <param name="operace">Operace postupu</param>
		/// <returns>Operace postupu</returns>
		public static int NasledujiciOperace(int operace)
		{
			// The self-join fixes op1 as the given operation and keeps only operations of the same
			// zakazka that come after it in (ps.poradi, op.poradi) order. Ascending top 1 then
			// gives the immediate successor. Example: from (2,3), the candidates (2,4) and (3,1)
			// yield (2,4).
			string sSql =
				"select top 1 op.cislo_nonsubjektu " +
				"from lcs.operace_postupu op " +
				"join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu=op.etapa " +
				"join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = ez.vyrobni_etapa " +
				"join (lcs.operace_postupu op1 " +
				"join lcs.etapa_zakazky ez1 on ez1.cislo_nonsubjektu=op1.etapa " +
				"join lcs.planovaci_skupina_22 ps1 on ps1.cislo_subjektu = ez1.vyrobni_etapa) " +
				"on ez1.zakazka = ez.zakazka and (ps.poradi > ps1.poradi or ps.poradi=ps1.poradi and op.poradi>op1.poradi) " +
				"and op1.cislo_nonsubjektu = " + Format.ToSql(operace) + " " +
				"order by ps.poradi, op.poradi";
			int result = SqlSelect.GetInt32(sSql);
			return result;
		}


		/// <summary>Dohleda predchozi operace</summary>
		/// <param name="operace">Operace postupu</param>
		/// <returns>Operace postupu</returns>
		public static int PredchoziOperace(int operace)
		{
			// This mirrors NasledujiciOperace with the comparisons reversed and a descending sort,
			// giving the immediate predecessor. Example: from (2,1), the candidates (1,2) and
			// (1,5) yield (1,5).
			string sSql =
				"select top 1 op.cislo_nonsubjektu " +
				"from lcs.operace_postupu op " +
				"join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu=op.etapa " +
				"join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = ez.vyrobni_etapa " +
				"join (lcs.operace_postupu op1 " +
				"join lcs.etapa_zakazky ez1 on ez1.cislo_nonsubjektu=op1.etapa " +
				"join lcs.planovaci_skupina_22 ps1 on ps1.cislo_subjektu = ez1.vyrobni_etapa) " +
				"on ez1.zakazka = ez.zakazka and (ps.poradi < ps1.poradi or ps.poradi=ps1.poradi and op.poradi<op1.poradi) " +
				"and op1.cislo_nonsubjektu = " + Format.ToSql(operace) + " " +
				"order by ps.poradi desc, op.poradi desc";
			int result = SqlSelect.GetInt32(sSql);
			return result;
		}


		/// <summary>Nastavi aktualni OP zakazky.</summary>
		/// <param name="zakazka">Zakazka</param>
		/// <param name="operace">Operace postupu</param>
		public static void NastavAktualniOperaci(int zakazka, int operace)
		{
			// This overload loads the record, applies the change in memory and saves it with
			// Update. vratit_zpet and OpakujEtapu use it.
			using (INrsInstance zakazkaInst = NrsInstance.GetInstance(22017))
			{
				zakazkaInst.Retrieve(zakazka);
				NastavAktualniOperaci(zakazkaInst, operace);
				zakazkaInst.Update();
			}
		}


		/// <summary>Naslavi aktualni OP zakazky.</summary>
		/// <param name="zakazkaInst">Zakazka</param>
		/// <param name="novaOperacePostupu">Operace postupu</param>
		public static void NastavAktualniOperaci(INrsInstance zakazkaInst, int novaOperacePostupu)
		{
			// This overload changes zakazkaInst only in memory and leaves Update to the caller. It
			// writes directly through SQL to sledovani_22, operace_postupu, etapa_zakazky and a
			// StavZakazkyInst record.
			string sSql;

			int? iPracoviste = null;
			// The current value has to be read before it is overwritten below. Both null and 0
			// mean there is no previous operation.
			int? aktualniOp = zakazkaInst.Master.GetItem<int?>(0, "aktualni_operace");
			if (aktualniOp != null && aktualniOp.Value !=0)
			{
				// nastaveni casu ukonceni stare operace postupu
				iPracoviste = SqlSelect.GetAttributeInt32(22296, aktualniOp.Value, "operace", false);
				// Stamps today's date on the sledovani_22 rows of the old operation that are still
				// open. Rows that are already closed are left alone.
				sSql = "update lcs.sledovani_22 set datum_ukonceni = " +
							Format.ToSql(Noris.LCS.Base.Globals.GetDate()) +
							" where datum_ukonceni is null and operace_postupu = " + Format.ToSql(aktualniOp.Value);
				SqlSelect.ExecuteNonQuery(sSql);
			}

			// Smazani rozpracovanych pracovniku z aktualni operace zakazky.
			using StavZakazkyInst stavInst = (StavZakazkyInst)NrsInstance.GetInstance(22020, 22019);
			// The StavZakazkyInst record carries the zakazka and the old pracoviste, which is null
			// when there was no old operation.
			stavInst.Reset();
			stavInst.Master.SetItem(0, "zakazka", zakazkaInst.RecordNumber);
			stavInst.Master.SetItem(0, "pracoviste", iPracoviste); //-- z akt.op.
			stavInst.Update();


			// A value of 0 is accepted here and leaves the zakazka without a current operation.
			zakazkaInst.DataContainer.SetRelation(zakazkaInst.Master, 0, "aktualni_operace", novaOperacePostupu);

			// Priznak planovani.
			zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "stav_plan", "N");
			// The planned start, end and length are cleared together with stav_plan "N".
			zakazkaInst.Master.SetNull(0, "zac_plan");
			zakazkaInst.Master.SetNull(0, "konec_plan");
			zakazkaInst.Master.SetNull(0, "delka_planu");

			// These stay 0 when novaOperacePostupu is 0. The SQL below then clears every later
			// start stamp, closes no etapa (since poradi < 0 matches none) and re-opens every
			// etapa with poradi >= 0.
			int novaOpTatoEtapaPoradi = 0;
			int aktualniEtapaPoradi = 0;
			int novaEtapaId = 0;
			if (novaOperacePostupu != 0)
			{
				// datum_etapa is copied from termin_etapy of the etapa that holds the new
				// operation.
				novaEtapaId = SqlSelect.GetAttributeInt32(22296, novaOperacePostupu, "etapa", false);
				zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "datum_etapa", SqlSelect.GetAttribute<DateTime?>(new RecordId(22295, novaEtapaId), "termin_etapy", AttributeTypes.Master));
				// Both poradi values default to 0 when missing, and they feed the three updates
				// below.
				novaOpTatoEtapaPoradi = SqlSelect.GetAttributeInt32(22296, novaOperacePostupu, "poradi", false, 0);
				aktualniEtapaPoradi = SqlSelect.GetAttributeInt32(22295, novaEtapaId, "poradi", false, 0);

				// zapis informace o zahájení operace postupu.
				SqlSelect.SetAttribute(22296, novaOperacePostupu, "datum_zahajeni", false, N.GetDate());
				SqlSelect.SetAttribute(22296, novaOperacePostupu, "zahajil", false, gCache.UserNumber);
			}
			else
			{
				zakazkaInst.Master.SetNull(0, "datum_etapa");
			}


			// Odstrani informace o zahajeni operace postupu u zakazek se staratmi kody operaci postupu.
			sSql = "update lcs.operace_postupu set datum_zahajeni = null, zahajil = null " +
				"from lcs.operace_postupu op join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa " +
				"where op.zakazka = " + Format.ToSql(zakazkaInst.RecordNumber) + " and (ez.poradi > " + Format.ToSql(aktualniEtapaPoradi) + 
				" or ez.poradi = " + Format.ToSql(aktualniEtapaPoradi) + " and op.poradi > " + Format.ToSql(novaOpTatoEtapaPoradi) + ")";
			SqlSelect.ExecuteNonQuery(sSql);

			// Ukonceni predchozich etap
			
			sSql =
				"update lcs.etapa_zakazky set datum_ukonceni = " + Format.ToSql(N.GetDate()) +
				" where datum_ukonceni is null and zakazka = " + Format.ToSql(zakazkaInst.RecordNumber) +
				" and poradi < " + Format.ToSql(aktualniEtapaPoradi);
			SqlSelect.ExecuteNonQuery(sSql);
			

			//"Otevreni" ukoncenych etap
			sSql =
				"update lcs.etapa_zakazky set datum_ukonceni = null " +
				" where datum_ukonceni is not null and zakazka = " + Format.ToSql(zakazkaInst.RecordNumber) +
				" and poradi >= " + Format.ToSql(aktualniEtapaPoradi);
			SqlSelect.ExecuteNonQuery(sSql);
            
		}
   
		/// <summary>Funkce posli dal</summary>
		public void posli_dal()
		{
			// If an NrsException occurs, it is rethrown only inside a nested transaction.
			// Otherwise End runs without SetComplete having been called.
			try
			{
				DbTransaction.Current.Begin();

				int hZakazka = RecordNumbers[0];
				using (INrsInstance zakazkaInstance = NrsInstance.GetInstance(22017))
				{
					zakazkaInstance.Retrieve(hZakazka);

					int aktualniOp = zakazkaInstance.Master.GetItemInt32(0, "aktualni_operace");
					// The old etapa is kept so the leader handling below runs only when the move
					// crosses into another etapa.
					int aktualniEtapa = SqlSelect.GetAttributeInt32(22296, aktualniOp, "etapa", false);

					int dalsiOp = NasledujiciOperace(aktualniOp);
					if (dalsiOp == 0) Message.ErrorWithContext(ClassNumber, FolderNumber, hZakazka, "Nepodařilo se dohledat následující operaci.");
					int dalsiEtapa = SqlSelect.GetAttributeInt32(22296, dalsiOp, "etapa", false);

					// The change to aktualni_operace and the leader changes below are both saved
					// by the single Update at the end.
					NastavAktualniOperaci(zakazkaInstance, dalsiOp);
					if (aktualniEtapa != dalsiEtapa)
					{
						// A positive leader clears this zakazka's own leader. The pracovnik read
						// next is handed to the zakazky that name this one as their leader.
						int ikdoToPoSvemPrevzal = zakazkaInstance.Master.GetItemInt32(0, "leader");
						if (ikdoToPoSvemPrevzal > 0)
						{
							//vynuluju sebe u leadera
							zakazkaInstance.Master.SetNull(0, "leader");

							// a zjistím pracovníka
							int pracovnik = zakazkaInstance.Master.GetItemInt32(0, "pracovnik");
							// Selects the other zakazky in stav_zakazky '20' or '30' whose leader
							// is this zakazka.
							string sSql = "select cislo_subjektu from lcs.zakazky where cislo_subjektu <> " + 
								Format.ToSql(hZakazka) + 
								" and stav_zakazky in ('20', '30') and leader = " + Format.ToSql(hZakazka);
							Int32Array zakazkyPrevazene = null;
							SqlSelect.GetInt32Array(sSql, out zakazkyPrevazene);
							// Each one loses its leader and is saved separately. Only when zamek
							// is "N" (the default when empty) does it get the pracovnik, if it has
							// none, and zamek is set to "A".
							foreach (int idZakazky in zakazkyPrevazene)
							{
								using (INrsInstance prevzataZakazka = NrsInstance.GetInstance(22017))
								{
									prevzataZakazka.Retrieve(idZakazky);
									prevzataZakazka.Master.SetNull(0, "leader");
									if (prevzataZakazka.Master.GetItemString(0, "zamek", "N") == "N")
									{
										if (prevzataZakazka.Master.IsNull(0, "pracovnik"))
											prevzataZakazka.Master.SetItem<int>(0, "pracovnik", pracovnik);
										prevzataZakazka.Master.SetItem<string>(0, "zamek", "A");
									}
									prevzataZakazka.Update();
								}
							}
						}
					}

					zakazkaInstance.Update();
				}

				DbTransaction.Current.SetComplete();

			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested) throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}


		/// <summary>Funkce pro operaci zpet</summary>
		public void vratit_zpet()
		{
			try
			{
				DbTransaction.Current.Begin();

				int hZakazka = RecordNumbers[0];

				// The value is read straight through SQL, and the overload that loads and saves
				// the record does the rest.
				int aktualniOp = SqlSelect.GetAttributeInt32(ClassNumber, hZakazka, "aktualni_operace");

				int predchoziOp = PredchoziOperace(aktualniOp);

				// With no predecessor, this call stops the move. When it fires on the very first
				// operation, the current operation is left unchanged.
				if (predchoziOp == 0) Message.ErrorWithContext(ClassNumber, FolderNumber, hZakazka, "Nepodařilo se dohledat předchozí operaci.");
				NastavAktualniOperaci(hZakazka, predchoziOp);
                
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested) throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}

		/// <summary>Funkce pro opakovani etapy</summary>
		public void OpakujEtapu()
		{
			try
			{
				DbTransaction.Current.Begin();

				int hZakazka = RecordNumbers[0];

				int aktualniOp = SqlSelect.GetAttributeInt32(ClassNumber, hZakazka, "aktualni_operace");

				// The restart stays inside the etapa of the current operation.
				int aktualniEtapaZak = SqlSelect.GetAttributeInt32(22296, aktualniOp, "etapa");

				// Picks the etapa's lowest-poradi operation. The default is 0 when the etapa has
				// none, and NastavAktualniOperaci then clears the current operation.
				int sOperaceEtapaZak = SqlSelect.GetInt32("SELECT top 1 cislo_nonsubjektu from lcs.operace_postupu WHERE etapa =" + Format.ToSql(aktualniEtapaZak) + " ORDER BY poradi",0);

				NastavAktualniOperaci(hZakazka, sOperaceEtapaZak);

				using INrsInstance etapaZakInstance = NrsInstance.GetInstance(22295);
				etapaZakInstance.Retrieve(aktualniEtapaZak);

				//  operacepostupu se nastavuje v NastavAktualniOperaci 
					string oprava = Params.GetItemString(0, "oprava_na_naklady", "N");
					etapaZakInstance.Master.SetItem<string>(0, "oprava", oprava);
					if (oprava.Equals("A"))
						etapaZakInstance.Master.SetItem<int>(0, "pocet_oprav", etapaZakInstance.Master.GetItemInt32(0, "pocet_oprav", 0) + 1);
					else
						etapaZakInstance.Master.SetItem<int>(0, "kolo_etapy", etapaZakInstance.Master.GetItemInt32(0, "kolo_etapy", 1) + 1);
					etapaZakInstance.Master.SetItem<int>(0, "opakovani", etapaZakInstance.Master.GetItemInt32(0, "opakovani", 0) + 1);
					etapaZakInstance.Update();

				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested) throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}

	
	}


	/// <summary>Stahne PDF dokumentu</summary>
	internal class DownloadPDFDokumentu : NrsCowley
	{
		protected override void Init(InitEventArgs e)
		{
			if (RecordNumbers.Count != 1) Message.Error("Funkci je možné spouštět pouze pro jeden záznam.");
		}

		/// <summary>
		/// Reads the externi_soubor content and returns it base64-encoded in a new one-row
		/// OutputParams datastore, in its string column "data".
		/// </summary>
		protected void _DownloadPDFDokumentu(int externiSoubor)
		{
			ExternalDocumentItem dok = ExternalDocument.GetContent(externiSoubor);
			string base64 = Convert.ToBase64String(dok.Content);
			OutputParams = Cyvelin.VD.VD.DataStore_CreateDatastore("data,string");
			OutputParams.InsertRow();
			OutputParams.SetItem(0, "data", base64);
		}
	}

	/// <summary>Stahne PDF dodaciho listu prirazeneho k zakazce</summary>
	internal class DownloadDodacihoListuCwl : DownloadPDFDokumentu
	{
		/// <summary>Stahne prdodaci list</summary>
		public void DownloadDodacihoListu()
		{
			int z = RecordNumbers[0];

			// If the zakazka has no dodaci_list, the zakazka record itself is used as the record
			// to look files up for.
			int dlou = SqlSelect.GetAttributeInt32(22017, z, "dodaci_list", AttributeTypes.Master, 0);
			if (dlou == 0) dlou = z;

			// v druhém kroku to zkontroluji na navázaný dodací list 
			string ss = "select top 1 es.cislo_subjektu from lcs.externi_soubor es join lcs.vztahysubjektu vs on vs.cislo_vztahu=22394 and vs.cislo_subjektu=es.cislo_subjektu\r\n" +
				"where vs.cislo_vztaz_subjektu=" + Format.ToSql(dlou) + " order by es.cislo_subjektu desc";

			Int32Array aDocs;
			SqlSelect.GetInt32Array(ss, out aDocs);
			if (aDocs.Count == 0) Message.Error("K zakázce se nedohledalo PDF dodacího listu.");
			// When no file was found, this line is reached only if Message.Error does not end the
			// call. In that case aDocs[0] has no element.
			_DownloadPDFDokumentu(aDocs[0]);
		}
	}

	/// <summary>Stahne PDF vydane faktury prirazene k zakazce</summary>
	internal class DownloadFakturyCwl : DownloadPDFDokumentu
	{
		/// <summary>Stahne vydanou fakturu</summary>
		public void DownloadFaktury()
		{
			Int32Array aDocs;
			// Goes from the zakazka through relation 22320 to a doklad, then through relation
			// 22394 to its files. The file with the highest number wins.
			string ss = "select top 1 es.cislo_subjektu from lcs.externi_soubor es join lcs.vztahysubjektu vs on vs.cislo_vztahu=22394 and vs.cislo_subjektu=es.cislo_subjektu\r\n" +
				"join lcs.objektsubjekt os on os.cislo_vztahu=22320 and os.cislo_dokladu=vs.cislo_vztaz_subjektu\r\n" +
				"where os.cislo_subjektu=" + Format.ToSql(RecordNumbers[0])+ " order by es.cislo_subjektu desc";
			SqlSelect.GetInt32Array(ss, out aDocs);
			if (aDocs.Count==0) Message.Error("K zakázce se nedohledalo PDF vydané faktury.");
			_DownloadPDFDokumentu(aDocs[0]);
		}
	}

	/// <summary>Dealersky provize</summary>
	internal abstract class PremieCwl:NrsCowley
	{
		/// <summary>Vrati jmeno MS</summary>
		protected abstract string _GetMsName();

		/// <summary>Vrati jmeno view</summary>
		protected abstract string _GetViewName();

		/// <summary>Presune premie do KHV</summary>
		protected void _premie()
		{
			try
			{
				DbTransaction.Current.Begin();
				// The sums are taken only for datum_uhrady within the year and month of
				// Globals.PaymentPeriod.
				int mesic = Globals.PaymentPeriod.Month;
				int rok = Globals.PaymentPeriod.Year;

				// The column name comes from the subclass and is read from the zakazky_config row
				// with cislo_poradace 22017.
				int cms = SqlSelect.GetInt32("SELECT top 1 " + _GetMsName() + " FROM lcs.zakazky_config WHERE cislo_poradace = 22017");
				if (cms == 0) Message.Error("Není zadána mzdová složka v konfiguraci zakázek!");
				using NrsInstance mzdaInst = (NrsInstance)NrsInstance.GetInstance(483, Noris.Repo.Classes.GetClassFirstFolder(483));

				// Each zamestnanec gets the sum of castka * snizeny_podil / 100. Example: castka
				// 1000 at snizeny_podil 50 adds 500. The lowest kalendar is kept for that
				// zamestnanec.
				string ss = "select " +
					"zamestnanec, " +
					"min(kalendar) kalendar, " +
					"sum(castka*snizeny_podil/100.0) soucet " +
					"from " + _GetViewName() + " where zamestnanec>0 and datepart(year,datum_uhrady) =" + Format.ToSql(rok) +
					" and datepart(month,datum_uhrady) =" + Format.ToSql(mesic) +
					" group by zamestnanec";
				Datastore ds = Cyvelin.VD.VD.SqlSelect_CreateDatastore(ss);
				int n = ds.Retrieve();
				// Every non-zero sum becomes a new record in the same instance, with Reset before
				// each one. Sums of zero are skipped.
				for (int i = 0; i < n; i++)
				{
					decimal sum = ds.GetItemDecimal(i, "soucet");
					if (sum != 0)
					{
						mzdaInst.Reset();
						mzdaInst.DataContainer.SetItem(mzdaInst.Master, 0, "zamestnanec", ds.GetItemInt32(i, "zamestnanec"));
						mzdaInst.DataContainer.SetItem(mzdaInst.Master, 0, "kalendar", ds.GetItemInt32(i, "kalendar"));
						mzdaInst.DataContainer.SetItem(mzdaInst.Master, 0, "cms", cms);
						mzdaInst.DataContainer.SetItem(mzdaInst.Master, 0, "koruny", sum);
						mzdaInst.Update();
					}
				}
				DbTransaction.Current.SetComplete();

			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested)
				{
					throw;
				}
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}
	}

	/// <summary>Dealerske premie</summary>
	internal class DealerPremieCwl : PremieCwl
	{
		/// <summary>Vrati jmeno MS</summary>
		protected override string _GetMsName()
		{
			// Used as a column name inside the zakazky_config select.
			return "dms_mnozstvi";
		}

		/// <summary>Vrati jmeno view</summary>
		protected override string _GetViewName()
		{
			// Used as the FROM source of the sums in _premie.
			return "lcs.gat_dealer_provize_synebex";
		}

		/// <summary>Dealerske premie</summary>
		public void dealer_premie()
		{
			_premie();
		}
	}
	/// <summary>Duflex premie</summary>
	internal class DuflexPremieCwl : PremieCwl
	{
		/// <summary>Vrati jmeno MS</summary>
		protected override string _GetMsName()
		{
			// Used as a column name inside the zakazky_config select.
			return "dms_duflex";
		}

		/// <summary>Vrati jmeno view</summary>
		protected override string _GetViewName()
		{
			// Used as the FROM source of the sums in _premie.
			return "lcs.gat_dealer_provize_duflex";
		}

		/// <summary>Duflex premie</summary>
		public void duflex_premie()
		{
			_premie();
		}
	}



	/// <summary>
	/// The parameters are declared as triples of name, data type and default.
	/// </summary>
	[NrsCowleyParams(
		new string[]
		{ 
            "mesic",	DataType.String,	"1",
			"rok",		DataType.String,	"0",
            "poradac",	DataType.String,	"0",
			"organizace",	DataType.String,	"0"
		}
	)]
	/// <summary>Dobropisovani slev</summary>
	internal class DobropisovaniSlevCwl : NrsCowley
	{
		// dobropis_slevy creates this instance before grouping starts, ZalozDobropisy reuses it
		// for every group, and the finally block disposes it.
		private NrsInstance _DobropisInst;

  		protected override void SetParams(SetParamsEventArgs e)
		{
			// rok is prefilled with the current year.
			Params.SetItem( 0, "rok", N.GetDate().Year);
		}

   		protected override void CheckParams(CheckParamsEventArgs e)
		{
			if(Params.GetItemInt32( 0, "mesic" ) == 0) Message.Error( "Měsíc musí být zadán." );
			if(Params.GetItemInt32( 0, "rok" ) == 0) Message.Error( "Rok musí být zadán." );
			if(Params.GetItemInt32( 0, "poradac" ) == 0) Message.Error( "Pořadač dobropisů musí být zadán" );
		}

		protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
		{
  			// The month parameter gets a code table with the values 1 to 12.
  			if ( e.ActualItem == "mesic" )
			{
				e.CodeTable.AddCodeTableItem(1,"Leden");
				e.CodeTable.AddCodeTableItem(2,"Únor");
				e.CodeTable.AddCodeTableItem(3,"Březen");
				e.CodeTable.AddCodeTableItem(4,"Duben");
				e.CodeTable.AddCodeTableItem(5,"Květen");
				e.CodeTable.AddCodeTableItem(6,"Červen");
				e.CodeTable.AddCodeTableItem(7,"Červenec");
				e.CodeTable.AddCodeTableItem(8,"Srpen");
				e.CodeTable.AddCodeTableItem(9,"Září");
				e.CodeTable.AddCodeTableItem(10,"Říjen");
				e.CodeTable.AddCodeTableItem(11,"Listopad");
				e.CodeTable.AddCodeTableItem(12,"Prosinec");
			}
		}

   		public void dobropis_slevy()
		{
			int rok;
			int mesic = Params.GetItemInt32( 0, "mesic" );
			rok = Params.GetItemInt32( 0, "rok" );
			int? org = Params.GetItem<int?>(0, "organizace");

			string sSql;
			// Builds one row per zakazka with a positive sleva, invoiced in the given month to a
			// zakaznik with dobropisovat_slevy 'A'. The two NOT EXISTS clauses skip invoices that
			// already carry a sleva item or a relation 2275 link. ORDER BY 1 keeps the rows of
			// each organizace together.
			sSql = @"SELECT min(f.organizace) organizace, min(f.cislo_subjektu) faktura, min(z.cislo_subjektu) zakazka,
 sum(p.cena_zaklad) castka, min(z.sleva) sleva
FROM lcs.faktura_vydana_hlavicka f
JOIN lcs.faktura_vydana_polozka p ON p.cislo_subjektu=f.cislo_subjektu
JOIN lcs.objektsubjekt os ON os.cislo_objektu=p.cislo_objektu and os.cislo_vztahu=22320
JOIN lcs.zakazky z ON z.cislo_subjektu=os.cislo_subjektu AND z.sleva>0
JOIN lcs.zakaznik o ON o.organizace=f.organizace AND o.dobropisovat_slevy='A'
WHERE f.cislo_poradace=:por AND year(f.datum_porizeni)= :rok AND month(f.datum_porizeni)= :mesic AND
 NOT EXISTS (select * from lcs.faktura_vydana_polozka p where p.cislo_subjektu=f.cislo_subjektu
 and p.nazev like 'Sleva za stabilnost odběru:%')
 AND NOT EXISTS (select * from lcs.objektsubjekt os join lcs.faktura_vydana_polozka d on d.cislo_objektu=os.cislo_objektu and d.obchodni_pripad=z.cislo_subjektu
 where os.cislo_vztahu = 2275 and os.cislo_subjektu=f.cislo_subjektu
 ) AND isnull(:org,0) = (case when isnull(:org,0) = 0 then 0 else f.organizace end)
GROUP BY z.cislo_subjektu
ORDER BY 1,2";
			// The placeholders are replaced as plain text. :por is the folder the function runs
			// in, whereas the poradac parameter is where the dobropisy are created. When org is
			// null or 0, the isnull test passes for every organizace.
			sSql = sSql.Replace(":por", Format.ToSql(FolderNumber));
			sSql = sSql.Replace(":rok", Format.ToSql(rok));
			sSql = sSql.Replace(":mesic", Format.ToSql(mesic));
			sSql = sSql.Replace(":org", Format.ToSql(org));
			Datastore ds = Cyvelin.VD.VD.SqlSelect_CreateDatastore(sSql);

			try
			{
				DbTransaction.Current.Begin();

				int r = ds.Retrieve();

				// No matching invoices means there is nothing to create.
				if (r == 0) Message.Error("Žádné faktury k dobropisování slev");
				_DobropisInst = (NrsInstance)NrsInstance.GetInstance(70, Params.GetItemInt32( 0, "poradac" ));


				// The visitor calls ZalozDobropisy once for each run of rows that share the same
				// organizace, passing StartGroup and EndGroup.
				DsGroupVisitor gv = new DsGroupVisitor(ds, ZalozDobropisy, "organizace");
				gv.Grouping();


				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested)
				{
					throw;
				}
			}
			finally
			{
				_DobropisInst?.Dispose();
				DbTransaction.Current.End();
			}
		}


		// Creates one dobropis from rows StartGroup to EndGroup of e.View.
		private void ZalozDobropisy(DsGroupVisitor.DsGroupEventArgs e)
		{
			try
			{
				decimal castka, sleva;
				int i;
				int f;
				System.Data.DataRow row = e.View[e.StartGroup].Row;
				// The organizace is taken from the group's first row, since every row in the group
				// shares it.
				int org = Datastore.GetItemInt32(row, "organizace");
				_DobropisInst.Reset();
				_DobropisInst.DataContainer.SetRelation(_DobropisInst.Master, 0, "organizace", org);
				// nastaveni splatnosti
				int faktor_spl = SqlSelect.GetInt32("select faktor_splatno_zav From lcs.organizace \tWHERE cislo_subjektu ="+ Format.ToSql(org));
				if (faktor_spl > 0)
				{
					DateTime porizeni = _DobropisInst.Master.GetItemDateTime(0, "datum_porizeni");
					_DobropisInst.Master.SetItem(0, "datum_splatnosti", porizeni.AddDays(faktor_spl));
				}

  				// polozky
				for (i = e.StartGroup; i <= e.EndGroup; i++)
				{
					row = e.View[i].Row;
					sleva = Datastore.GetItemDecimal(row, "sleva");
					castka = Datastore.GetItemDecimal(row, "castka");
					f = Datastore.GetItemInt32(row, "faktura");

  					int p = _DobropisInst.NewEntry();
 					_DobropisInst.DataContainer.SetItem(_DobropisInst.Entries, p, "nazev", "Sleva za stabilnost odběru ...");
					_DobropisInst.DataContainer.SetItem(_DobropisInst.Entries, p, "obchodni_pripad", Datastore.GetItem<int?>(row, "zakazka"));
					_DobropisInst.DataContainer.SetItem(_DobropisInst.Entries, p, "pocet", sleva / 100);
   					_DobropisInst.DataContainer.SetItem(_DobropisInst.Entries, p, "cena_jedn", -castka);
					_DobropisInst.DataContainer.SetItem(_DobropisInst.Entries, p, "cena_zaklad", -castka * sleva / 100);
					_DobropisInst.Entries.SetNull(p, "kod_dph");
					_DobropisInst.DataContainer.SetItem(_DobropisInst.Entries, p, "sazba_dph", decimal.Zero);

					// The per-entry link uses relation 2275, the same relation the query's second
					// NOT EXISTS tests for.
					if (f > 0)
					{ // haki pro vyvarovani se hlaseni o zmene workflow (protoze jako zakazka posilame obchodni pripad)
						_DobropisInst.MasterRelations.AddRelation(1170, f, RelationSide.Right);
						_DobropisInst.EntriesRelations.AddRelation(2275, f, p);
					}
				}

				// zaokrouhleni a DPH
				Noris.LCS.Invoice.ICreditNoteOutInst dob = (Noris.LCS.Invoice.ICreditNoteOutInst)_DobropisInst;
				// The document is recalculated before Update so that totals and DPH match the new
				// entries.
				dob.RecalcDocument();

				_DobropisInst.Update();
			}
			catch (Exception)
			{
				throw;
			}
		}
	}

	/// <summary>Instance pro etapu zakazky</summary>
	internal class EtapaZakazkyInst : NrsInstance
	{
		/// <summary>Cislo tridy</summary>
		public const int CisloTridy = 22295;

		/// <summary>Nastavi parametry okna</summary>
		/// <param name="e">Eventargs</param>
		public static void SetWindowParams( WindowParamsEventArgs e )
		{
			// The user menu items NEW and DELETE are disabled when they are found in the first
			// menu bar.
			MenuItem mi = null;
			mi = e.Menu.MenuBar[0].Find( "NEW", MenuItem.ItemTypes.User );
			if( mi != null ) mi.Enable = false;
			mi = e.Menu.MenuBar[0].Find( "DELETE", MenuItem.ItemTypes.User );
			if( mi != null ) mi.Enable = false;
		}

		/// <summary>Po resetu nastav kolo etapy na 1</summary>
		/// <param name="e">Eventargs</param>
		protected override void ResetAfter( ResetEventArgs e )
		{
			// A new etapa starts at kolo_etapy 1, which is also the default that OpakujEtapu
			// counts up from.
			this.Master.SetItem( 0, "kolo_etapy", 1 );
		}

		/// <summary>Pred smazanim kontroluje, zda k etape neexistuji operace postupu</summary>
		/// <param name="e">Eventargs</param>
		protected override void CheckBeforeDelete( DeleteEventArgs e )
		{
			// Deletion is refused while any operace_postupu row still refers to this etapa.
			string sSql = $@"select top 1 cislo_nonsubjektu from lcs.operace_postupu where etapa = {Format.ToSql( this.RecordNumber )}";
			if( SqlSelect.GetInt32( sSql ) > 0 )
				Message.ErrorWithContext( this.ClassNumber, this.FolderNumber, this.RecordNumber, "K etapě existují operace postupu." );
		}

		/// <summary>Pred updatem hleda vyrobni utvar podle expozury a vyrobni etapy</summary>
		/// <param name="ea">Eventargs</param>
		protected override void CheckBeforeUpdate( UpdateEventArgs ea )
		{
			// The utvar is looked up again only when expozitura has changed.
			if( this.Master.IsModified( 0, "expozitura" ) )
			{
				int expozitura = this.Master.GetItemInt32( 0, "expozitura" );
				int etapa = this.Master.GetItemInt32( 0, "vyrobni_etapa" );

				// Matches rows with this expozitura and either this vyrobni_etapa or a null one.
				// On SQL Server a descending sort puts nulls last, so an exact etapa match beats
				// the general row.
				string sSql = @"select top 1 utvar from lcs.utvar_vyrobni_etapy
									where expozitura = " + Format.ToSql( expozitura ) + @"
									and ISNULL( vyrobni_etapa, " + Format.ToSql( etapa ) + " ) = " + Format.ToSql( etapa ) + @"
									order by vyrobni_etapa desc";
				this.DataContainer.SetRelation( this.Master, 0, "utvar", SqlSelect.GetValue<int?>( sSql ) );
			}
		}

		/// <summary>Po zmene vazby nastav poradi z tridy Vyrobni etapy</summary>
		/// <param name="e"></param>
		protected override void RelationChangedAfter( RelationChangedEventArgs e )
		{
			// Only when a vyrobni_etapa relation is set in insert mode is poradi copied from the
			// related record.
			switch( e.RelationData.RelationColumnName )
			{
				case "vyrobni_etapa":
					if( e.InsertMode )
					{
						int poradi = SqlSelect.GetAttributeInt32( e.RelationData.ClassNumber, e.NewValue, "poradi" );
						this.DataContainer.SetItem( e.ActualDs, e.ActualRow, "poradi", poradi );
					}
					break;
			}
		}

    }
}
