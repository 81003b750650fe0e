using Noris.Accounting.Const;
using Noris.Kernel;
using Noris.LCS.Base;
using Noris.Srv;
using System;
using System.Data;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Výpočet ceny pro rozvrhování
	/// </summary>
	internal class VypocetCenyProRozvrhovaniCwl : NrsCowley
	{
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			// The parameter checks apply only outside config mode, and Init skips progress there
			// as well.
			if (!ConfigMode)
			{
				if (Params.GetItemInt32(0, "obdobi", 0) < 1)
					Message.Error("Období musí být větší než 0.");
				if (Params.GetItemInt32(0, "druh_sk_pohyb", 0) == 0)
					Message.Error("Vztah Druh skladového pohybu musí být zadán.");
			}
		}

		protected override void Init(InitEventArgs e)
		{
			if (!ConfigMode)
				Progress.Init(0, RecordNumbers.Count);
		}

		/// <summary>
		/// Daná funkce provede v dané tříde skladových a obchodních položek
		/// nastavení vlastního pole <strong>cena_rozvrhovani</strong>. Cena je na jednu základní jednotku
		/// měrnou jednotku v ceně současného běhu účetní jednotky.
		/// <para>Pokud není daná položka navázaná na kartu,
		/// je cena pro rozvrhování nastavená na <strong>null</strong>.</para>
		/// <para>Výpočet se provádí nad výdejkama se zadaným druhem pohybu
		/// za posledních tolik měsíců, kolik je zadáno v <see cref="Params" />.</para>
		/// </summary>
		public void VypocetCenyProRozvrhovani()
		{
			foreach (int num in RecordNumbers)
			{
				// Each record runs in its own transaction, so a failing record does not hold back
				// the commit of the others.
				INrsInstance inst = NrsInstance.GetInstance(ClassNumber);

				try
				{
					DbTransaction.Current.Begin();

					inst.Retrieve(num);

					Int32Array karty;
					// These are the cards linked through relation 23145, with this item on the
					// right side.
					SqlSelect.GetRecordsForRelation(23145, num, RelationSide.Right, out karty); // Zdroj pro rozvrhování mezi kartami
					// When there are no cards, price, date and period are cleared instead of
					// computed, and the item is still updated.
					if (karty.Count == 0)
					{
						Message.WarningWithContext(ClassNumber, FolderNumber, num, "Daná položka nemá navázanou žádnou kartu pro rozvrhování.");
						inst.Master.SetNull(0, "cena_rozvrhovani");
						inst.Master.SetNull(0, "datum_ceny");
						inst.Master.SetNull(0, "obdobi");
					}
					else
					{
						int merna_jednotka = inst.Master.GetItemInt32(0, "merna_jednotka", 0);
						if (merna_jednotka == 0)
							Message.ErrorWithContext(ClassNumber, FolderNumber, num, "Daná položka nemá zadanou měrnou jednotku.");


						// Every linked card needs a unit conversion to the item's unit, and a zero
						// factor means there is none.
						foreach (int karta in karty)
						{
							int prepocetMJ = 0;
							Globals.GetPrepocetMJ(merna_jednotka, SqlSelect.GetAttributeInt32(343, karta, "merna_jednotka", false), karta, ref prepocetMJ);
							if (prepocetMJ == 0)
								Message.ErrorWithContext(ClassNumber, FolderNumber, num, "Pro danou položku a kartu %0 neexistuje žádný přepočet mezi jejich jednotkami.", SqlSelect.GetReference(karta, 343));
						}

						DateTime dtLimit = Globals.GetDate();
						// The period counts whole months back from today, so period 3 on 15 May
						// gives 15 February.
						dtLimit = dtLimit.AddMonths(-Params.GetItemInt32(0, "obdobi"));

						// This is a weighted average per item unit: the sum of quantity ×
						// cena_evid_jedn divided by the sum of quantity converted to the item's
						// unit. For example, 10 at 5 and 20 at 8 give (50+160)/30 = 7. Only rows
						// with typ '2' and stav '1', the chosen movement kind, dates inside the
						// period and the linked cards count.
						string sql = "select sum(p.pocet * cena_evid_jedn) /sum(p.pocet * lcs.nf_get_prepocet_mj(" + Format.ToSql(merna_jednotka) + ", jednotka, p.zdroj)) "+
							"from lcs.sk_polozka p join lcs.sk_hlavicka h on p.cislo_subjektu = h.cislo_subjektu where " +
							"p.typ = '2' and p.stav = '1' "+
							"and h.druh_sk_pohyb = " + Format.ToSql(Params.GetItemInt32(0, "druh_sk_pohyb")) +
							" and datediff (day, h.datum, GETDATE()) < datediff (day, " + Format.ToSql(dtLimit) + ", GETDATE()) and p.zdroj in (" + Format.ToSql(karty) + ")";

						// SUM over no rows gives NULL, so a missing value means no matching issue
						// slip was found.
						decimal? cenaRozvrhovani = SqlSelect.GetValue<decimal?>(sql);

						if (!cenaRozvrhovani.HasValue)
							Message.ErrorWithContext(ClassNumber, FolderNumber, num, "Pro zadané období %0 se nedohledala žádná výdejka.", Params.GetItemInt32(0, "obdobi"));

						inst.Master.SetItem(0, "cena_rozvrhovani", cenaRozvrhovani);
						inst.Master.SetItem(0, "datum_ceny", Globals.GetDate());
						inst.Master.SetItem(0, "obdobi", Params.GetItemInt32(0, "obdobi"));
					}

					inst.Update();

					DbTransaction.Current.SetComplete();
				}
				catch (NrsException)
				{
					// An NrsException is swallowed at top level so the remaining records still
					// run; inside a nested transaction it is rethrown to the outer one.
					if (DbTransaction.Current.IsNested) throw;
				}
				finally
				{
					Progress.DoProgressRelative(1);
					// End runs for every record, and SetComplete is reached only after Update
					// succeeds.
					DbTransaction.Current.End();
				}

			}
		}
	}
}
