/*
 * Form logic for one product record. Every value lives in row 0 of Master, plus rows of Entries.
 * Up to ten numbered sets of separation columns are kept there, and the column pocet_barev decides
 * how many of them are shown, checked, saved and copied. Changes to zakaznik, tiskarna, stroj,
 * parametry_stroje and output device flow down as defaults into later fields and lookup lists. On
 * save, UpdateBefore first syncs linked zakazky and then writes each active slot to its own
 * SeparaceInst record. It hands the ids of dropped records through ea.UserData to UpdateAfter,
 * which deletes them once the product itself is stored.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Noris.Srv;
using Noris.Web;
using Noris.Web.DataForm;
using Noris.Repo;
using Noris.Kernel;
using static Noris.UI.DataForm;
using ASOL.Framework.Shared.Data;
using System.Linq;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Overrides the form events of ProduktPolozkaInst. Each handler addresses row 0 of Master by
	/// column name, so a numbered column such as lineatura_3 is built by appending the slot number
	/// to its stem.
	/// </summary>
	public class ProduktInst : ProduktPolozkaInst
	{
		/// <summary>
		/// Public and static, so it can be read without an instance. It is a mutable field, not a
		/// const.
		/// </summary>
		public static int CisloTridy = 22019;

		/// <summary>
		/// Reads pocet_barev from row 0 on every access and gives 0 when it is null. The loops over
		/// active slots in FormDataChanged, CheckBeforeUpdate, _SaveSeparace,
		/// _SetViditelnostSeparaci and _DuplicateSeparace all take their upper bound from here.
		/// </summary>
		int _PocetBarev
		{
			get { return this.Master.GetItemInt32(0, "pocet_barev", 0); }
			set { this.Master.SetItem<int>(0, "pocet_barev", value); }
		}
		
		/// <summary>
		/// The same relation 22071 is locked on both sides in FormDataChanged.
		/// </summary>
		internal override int GetVztahNaslednika() => 22071;

		/// <summary>
		/// The base page is initialised first. The master template is then swapped to the form that
		/// matches the current folder.
		/// </summary>
		public override void InitDynamicPage(InitDynamicPageEventArgs e)
		{
			base.InitDynamicPage(e);
			_ReplaceMasterTemplate(this.FolderNumber);
		}
		
		/// <summary>
		/// Supplies the drop-down source for a column when the form asks for one. The ten numbered
		/// columns of a stem share one source. Columns not listed keep whatever e.CodeTable already
		/// holds. The struktura lists are rebuilt from the current vystupni_zarizeni each time, so
		/// they follow the output device chosen at that moment.
		/// </summary>
		protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "mindot":
					e.CodeTable = GlobalsIntern.GetCodeTableForMinDot();
					break;
				case "lineatura":
				case "lineatura_1":
				case "lineatura_2":
				case "lineatura_3":
				case "lineatura_4":
				case "lineatura_5":
				case "lineatura_6":
				case "lineatura_7":
				case "lineatura_8":
				case "lineatura_9":
				case "lineatura_10":
					e.CodeTable = GlobalsIntern.GetCodeTableForLineatura(e.ActualDS, e.ActualRow);
					break;
				case "rozliseni":
					e.CodeTable = GlobalsIntern.GetCodeTableRozliseni(e.ActualDS, e.ActualRow);
					break;
				case "soutisk_co":
				case "soutisk_co_2":
					e.CodeTable = GlobalsIntern.GetCodeTableSoutisk(e.ActualItem, FolderNumber);
					break;
				case "soutisk_kde":
				case "soutisk_kde_2":
					e.CodeTable = GlobalsIntern.GetCodeTableSoutiskKde(e.ActualItem, FolderNumber);
					break;
				case "rastr_1":
				case "rastr_2":
				case "rastr_3":
				case "rastr_4":
				case "rastr_5":
				case "rastr_6":
				case "rastr_7":
				case "rastr_8":
				case "rastr_9":
				case "rastr_10":
					e.CodeTable = GlobalsIntern.GetCodeTableRastr(e.ActualDS, e.ActualRow);
					break;
				case "orez_1":
				case "orez_2":
				case "orez_3":
				case "orez_4":
				case "orez_5":
				case "orez_6":
				case "orez_7":
				case "orez_8":
				case "orez_9":
				case "orez_10":
					// The orez slots get a fixed SELECT from orez_22 filtered by poradac 22388.
					// Value and label are both reference_subjektu, so the stored value is the
					// reference text.
					e.CodeTable.Select = "select reference_subjektu,  reference_subjektu from lcs.orez_22 where cislo_poradace = 22388 order by 2";
					break;
				case "struktura_plochy_1":
				case "struktura_plochy_2":
				case "struktura_plochy_3":
				case "struktura_plochy_4":
				case "struktura_plochy_5":
				case "struktura_plochy_6":
				case "struktura_plochy_7":
				case "struktura_plochy_8":
				case "struktura_plochy_9":
				case "struktura_plochy_10":
					e.CodeTable.Select = _EditStyleSelectStrukturaPlochy();
					break;
				case "struktura_hrany_1":
				case "struktura_hrany_2":
				case "struktura_hrany_3":
				case "struktura_hrany_4":
				case "struktura_hrany_5":
				case "struktura_hrany_6":
				case "struktura_hrany_7":
				case "struktura_hrany_8":
				case "struktura_hrany_9":
				case "struktura_hrany_10":
					e.CodeTable.Select = _EditStyleSelectStrukturaHrany();
					break;
			}
		}

		/// <summary>
		/// Runs on every data change, so all protection states below are recomputed from the
		/// current row rather than kept.
		/// </summary>
		protected override void FormDataChanged(FormDataChangedEventArgs e)
		{
			base.FormDataChanged(e);

			// produktu je zakazano menit vazby na zakladE
			this.MasterRelations.Form.ColumnDynamicRelationProtect(22071, RelationSide.A, true);
			this.MasterRelations.Form.ColumnDynamicRelationProtect(22071, RelationSide.B, true);
			// Relation 22371 is locked only on side B. This is the same side that DuplicateAfter
			// deletes.
			this.MasterRelations.Form.ColumnDynamicRelationProtect(22371, RelationSide.B, true);

			//schovat pole krivka
			this.Master.Form.ColumnProtect("krivka", true);
			this.Master.Form.ColumnProtect("krivka_fcal", true);
			// Only the unnumbered rastr column is protected here. The numbered rastr_i slots are
			// left editable.
			this.Master.Form.ColumnProtect("rastr", true);

			//logika nastavenividitelnosti tiskar
			Master.Form.CellStaticRelationProtect(0, "tiskarna", this.Master.IsNull(0, "zakaznik"));
			Master.Form.CellStaticRelationProtect(0, "stroj", this.Master.IsNull(0, "zakaznik") || this.Master.IsNull(0, "tiskarna") );
			Master.Form.CellStaticRelationProtect(0, "parametry_stroje", (this.Master.IsNull(0, "zakaznik") || this.Master.IsNull(0, "tiskarna")) || this.Master.IsNull(0, "stroj") );

			// A slot's detail fields are locked until it has either a sep_barva relation or a
			// non-blank nazev_barvy. A typed name alone is enough to unlock them. Slots above
			// pocet_barev are not touched here; _SetViditelnostSeparaci hides them instead.
			for (int i = 1; i <= _PocetBarev; i++)
			{
				bool protect = Master.IsNull(0, "sep_barva_" + i) && String.IsNullOrWhiteSpace(Master.GetItemString(0, "nazev_barvy_" + i));
				this.Master.Form.ColumnProtect("uhel_separace_" + i, protect);
				this.Master.Form.ColumnProtect("lineatura_" + i, protect);
				this.Master.Form.ColumnProtect("struktura_plochy_" + i, protect);
				this.Master.Form.ColumnProtect("struktura_hrany_" + i, protect);
				this.Master.Form.ColumnProtect("zak_oznaceni_" + i, protect);
				this.Master.Form.ColumnProtect("orez_" + i, protect);
				this.Master.Form.ColumnProtect("parametry_orezu_" + i, protect);
			}

		}
		/// <summary>
		/// Sets the defaults for a new record. pocet_barev goes to 0 first, so the later visibility
		/// pass hides all ten separation slots.
		/// </summary>
		protected override void ResetAfter(ResetEventArgs e)
		{
			base.ResetAfter(e);
			this.DataContainer.SetItem(Master, 0, "pocet_barev", 0);
			// Datum je zadavany pri opakovanych vyrobcich
			this.Master.SetItem<DateTime>(0, "datum", Noris.LCS.Base.Globals.GetDate());

			// Some folders get preset material and soutisk values. Folders 22030, 22042, 22308 and
			// any folder not listed get no presets.
			switch (this.FolderNumber)
			{
				case 22006:
					{
						this.Master.SetItem<string>(0, "material", "košilka");
						this.Master.SetItem<string>(0, "soutisk_co", "beze značek");
						break;
					}
				case 22007:
					{
						this.Master.SetItem<string>(0, "soutisk_co", "mikrobody mal");
						this.Master.SetItem<string>(0, "soutisk_kde", "na osy stran");

						break;
					}
				case 22008:
					{
						this.Master.SetItem<string>(0, "material", "plast");
						this.Master.SetItem<string>(0, "soutisk_co", "duté linky 3m");
						this.Master.SetItem<string>(0, "soutisk_kde", "2mm od kraje kresby");
						break;
					}
				case 22009:
					{
						this.Master.SetItem<string>(0, "soutisk_co", "křížky");
						this.Master.SetItem<string>(0, "soutisk_kde", "na osy stran");
						this.Master.SetItem<string>(0, "montaz", "bez nátisku");
						this.Master.SetItem<string>(0, "krabice", "N");
						break;
					}
				case 22029:
					{
						this.Master.SetItem<string>(0, "material", "Etikety");
						this.Master.SetItem<string>(0, "soutisk_co", "duté linky 3m");
						this.Master.SetItem<string>(0, "soutisk_kde", "2mm od kraje kresby");
						break;
					}
				case 22030:
					break;
				case 22042:
					break;
				case 22308:
					break;
			}
			// The visibility pass and both drop-down builders run after the presets, so
			// _SetEditStyleTypZkraceni sees the final typ_zkr values.
			_SetViditelnostSeparaci();
			_SetEditStyleUhel();
			_SetEditStyleTypZkraceni();

		}
		/// <summary>
		/// Visibility and the angle and typ_zkr lists depend on the loaded pocet_barev, folder and
		/// stored values. They must therefore be rebuilt after every retrieve.
		/// </summary>
		protected override void RetrieveAfter(RetrieveEventArgs e)
		{
			base.RetrieveAfter(e);
			_SetViditelnostSeparaci();

			_SetEditStyleUhel();
			_SetEditStyleTypZkraceni();
		}

		/// <summary>
		/// The copy must not share separation records with its source. _DuplicateSeparace gives it
		/// its own, and the kod_typ and kod codes are cleared so the copy does not carry the
		/// source's codes.
		/// </summary>
		protected override void DuplicateAfter(DuplicateEventArgs e)
		{
			base.DuplicateAfter(e);
			this.MasterRelations.DeleteRelations(22371, RelationSide.B);
			_DuplicateSeparace(e);
			Master.SetNull(0, "kod_typ");
			Master.SetNull(0, "kod");
		}

		/// <summary>
		/// When a product is created from another instance, zakaznik and tiskarna are copied from
		/// that source's master row. A source that is not an INrsInstance is skipped.
		/// </summary>
		protected override void RelationNewAfter(RelationNewEventArgs e)
		{
			base.RelationNewAfter(e);

			INrsInstance si = e.SourceDataHandler as INrsInstance;
			if (si != null)
			{
				this.DataContainer.SetRelation(this.Master, 0, "zakaznik", si.Master.GetItem<Int32?>(0, "zakaznik"));
				this.DataContainer.SetRelation(this.Master, 0, "tiskarna", si.Master.GetItem<Int32?>(0, "tiskarna"));
			}
		}


		protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
		{
			base.RegisterItemChange(e);

			// Of the numbered columns, only lineatura_1, zak_oznaceni_1 and rastr_1 are listed.
			// ItemChangedAfter copies slot 1 into slots 2..10 for lineatura and rastr.
			e.AddItemNames(new StringArray
				{
					"pocet_barev",
					"rozmer_1",
					"rozmer_2",
					"rozmer_3",
					"raportni_delka",
					"soutisk_co",
					"soutisk_co_2",
					"rozliseni",
					"rip",
					"rucni_rip",
					"lineatura_1",
					"zak_oznaceni_1",
					"rastr_1"
				});
			// orez, nazev_barvy and poradi are registered for all ten slots, since the orez and
			// poradi handlers work on any slot.
			for (int i = 1; i <= 10; i++)
			{
				e.AddItemName("orez_" + i);
				e.AddItemName("nazev_barvy_" + i);
				e.AddItemName("poradi_" + i);
			}
		}

		protected override void ItemChangedBefore(ItemChangedEventArgs e)
		{
			base.ItemChangedBefore(e);

			switch (e.ActualItem)
			{
				// A value above the maximum of the chosen stroj only warns and is kept. For
				// example, a machine max of 4 and an entry of 6 raises GatSynebex000024 with 4,
				// and 6 stays. The machine check is skipped when no stroj is set or its max is 0.
				// A value outside 0..10 is clamped: 12 becomes 10 and -1 becomes 0.
				case "pocet_barev":
					if (e.NewDbValue != DBNull.Value)
					{
						int pocetBarev = Convert.ToInt32(e.NewDbValue);
						int stroj = Master.GetItemInt32(0, "stroj", 0);
						if (stroj > 0)
						{
							int maxPocetBarev = SqlSelect.GetAttributeInt32(22034, stroj, "pocet_barev", false, 0);
							if (pocetBarev > maxPocetBarev && maxPocetBarev > 0) Message.Warning("GatSynebex000024", maxPocetBarev);
						}
						if (pocetBarev < 0 || pocetBarev > 10)
						{
							Message.Warning("GatSynebex000023");
							e.NewDbValue = pocetBarev < 0 ? 0 : 10;
						}

					}
					break;
				case "poradi_1":
				case "poradi_2":
				case "poradi_3":
				case "poradi_4":
				case "poradi_5":
				case "poradi_6":
				case "poradi_7":
				case "poradi_8":
				case "poradi_9":
				case "poradi_10":
					// zmena poradi barev
					if (e.NewDbValue != DBNull.Value)
					{
						// These are the column stems that move together when a slot is reordered.
						// The poradi columns themselves are not among them.
						StringArray colToModify = new StringArray
						{
							"separace",
							"sep_barva",
							"nazev_barvy",
							"uhel_separace",
							"lineatura",
							"struktura_plochy",
							"struktura_hrany",
							"rastr",
							"zak_oznaceni",
							"cislo_stocku",
							"orez",
							"parametry_orezu",
						};
						// The old slot comes from the column name, such as poradi_2, and the
						// target slot comes from the chosen value.
						int oldPosition = Convert.ToInt32(e.ActualItem.Replace("poradi_", ""));
						int newPosition = Convert.ToInt32(e.NewDbValue);
						foreach (string col in colToModify)
						{
							// Each stem is rotated between the two positions. Moving 2 to 4 saves
							// col_2, then sets col_2=col_3 and col_3=col_4, then puts the saved
							// value in col_4. Moving 4 to 2 saves col_4, then sets col_4=col_3 and
							// col_3=col_2, then puts the saved value in col_2. Slots outside the
							// range keep their values. When old and new are equal, neither loop
							// runs.
							object valueToMove = Master.Rows[0][col + "_" + oldPosition];
							for (int position = oldPosition; position < newPosition; position++)
							{
								Master.Rows[0][col + "_" + position] = Master.Rows[0][col + "_" + (position + 1)];
							}
							for (int position = oldPosition; position > newPosition; position--)
							{
								Master.Rows[0][col + "_" + position] = Master.Rows[0][col + "_" + (position - 1)];
							}
							// The saved value goes into the target slot last. This is why it had
							// to be read before the shifting loops overwrote its cell.
							Master.Rows[0][col + "_" + newPosition] = valueToMove;
						}
						// u pastu je treba nastavit nove refery k sep barvam
						int pocetBarev = Master.GetItemInt32(0, "pocet_barev");
						// After the move, every active slot gets its sep_barva _refer text
						// reloaded from its colour id, and the visibility of its parametry_orezu
						// is rechecked.
						for (int i = 1; i <= pocetBarev; i++)
						{
							int barva = Master.GetItemInt32(0, "sep_barva_" + i, 0);
							if (barva > 0) Master.SetItem<String>(0, "sep_barva_" + i + "_refer", SqlSelect.GetReference(barva));
							_SetViditelnostParametruOrezu(i);
						}
						// Processing of this change is stopped in both branches. By then the rows
						// have already been rearranged in the non-null case.
						Message.StopProcess();
					}
					else
						Message.StopProcess();
					break;
			}
		}

		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			base.ItemChangedAfter(e);
			// Handles columns starting with barva_sep_, a different prefix from sep_barva_. The
			// typed name is matched exactly against barva_22. Exactly one match sets the sep_barva
			// relation of the same slot; zero or several matches raise an error carrying the
			// count. An empty value does nothing.
			if (e.ActualItem.StartsWith("barva_sep_"))
			{
				string i = e.ActualItem.Replace("barva_sep_", "");
				if (!String.IsNullOrEmpty(e.NewValue))
				{
					Int32Array cisla;
					if (1 == SqlSelect.GetInt32Array("select cislo_subjektu from lcs.barva_22 where nazev_subjektu = " + Format.ToSql(e.NewValue), out cisla))
						DataContainer.SetRelation(Master, 0, "sep_barva_" + i.ToString(), cisla[0]);
					else
						Message.Error("Nepodařilo se jednoznačně (%0) dohledat barvu s názvem ''.", cisla.Count, e.NewValue);
				}
			}
			switch (e.ActualItem)
			{
				case "rozliseni":
					// The lineatura list depends on rozliseni, so it is refreshed here.
					GlobalsIntern.LineaturaRefresh(e.ActualDs, e.ActualRow);
					break;
				case "soutisk_co":
					{
						// A null soutisk_co reads as "beze značek" through the default, so
						// clearing the field also clears soutisk_kde.
						string soutiskCo = this.Master.GetItemString(0, "soutisk_co", "beze značek");
						if (soutiskCo == "beze značek") this.Master.SetNull("soutisk_kde");
						break;
					}
				case "soutisk_co_2":
					{
						string soutiskCo = this.Master.GetItemString(0, "soutisk_co_2", "beze značek");
						if (soutiskCo == "beze značek") this.Master.SetNull("soutisk_kde_2");
						break;
					}
				case "pocet_barev":
					_SetViditelnostSeparaci();
					break;

				// In the listed folders, the new length is mirrored into
				// raportni_delka_pozadovana. Both zkraceni slots are then recomputed, because
				// _SetZkraceni divides by raportni_delka. Other folders do nothing.
				case "raportni_delka":
					int fno = FolderNumber;
					switch (fno)
					{
						case 22006:
						case 22007:
						case 22008:
						case 22029:
						case 22030:
							{
								//powwerbuilder dava do pole pozadovana raportni delka
								this.Master.SetItem(0, "raportni_delka_pozadovana", e.NewDbValue);
								_SetZkraceni(1);
								_SetZkraceni(2);
								break;
							}
					}

					break;
				// Only folders 22006 and 22009 map material to typ_zkr_1, each with its own
				// wording. A material not named in the cases leaves typ_zkr_1 unchanged.
				case "material":
					switch (base.FolderNumber)
					{
						case 22006:
							{
								switch (Master.GetItemString(0, "material"))
								{
									case "košilka":
									case "papírová":
										DataContainer.SetItem(Master, 0, "typ_zkr_1", "na výšku tašky");
										break;
									case "průhmat":
										DataContainer.SetItem(Master, 0, "typ_zkr_1", "na šířku tašky");
										break;
								}
								break;
							}
						case 22009:
							{
								switch (Master.GetItemString(0, "material"))
								{
									case "košilka":
									case "papírová":
										DataContainer.SetItem(Master, 0, "typ_zkr_1", "vertikálně");
										break;
									case "průhmat":
										DataContainer.SetItem(Master, 0, "typ_zkr_1", "horizontálně");
										break;
								}
								break;
							}

					}
					break;
				case "orez_1":
				case "orez_2":
				case "orez_3":
				case "orez_4":
				case "orez_5":
				case "orez_6":
				case "orez_7":
				case "orez_8":
				case "orez_9":
				case "orez_10":
					{
						// The slot number is taken from the column name. parametry_orezu is shown
						// only for an active slot whose orez is exactly Box, Montaz or Autofit.
						// That comparison is case-sensitive, unlike the one in
						// NastavVychoziParametryOrezu.
						string poradi = e.ActualItem.Replace("orez_", "");
						bool invisible = Convert.ToInt32(poradi) > _PocetBarev;
						this.Master.Form.ColumnInvisible("parametry_orezu_" + poradi,
							invisible ||
							(Master.GetItemString(0, "orez_" + poradi, "") != "Box" &&
							 Master.GetItemString(0, "orez_" + poradi, "") != "Montaz" &&
							 Master.GetItemString(0, "orez_" + poradi, "") != "Autofit"));
						NastavVychoziParametryOrezu(poradi);
						// A change in slot 1 is copied as a raw value into slots 2..10, including
						// slots above pocet_barev.
						if (poradi == "1")
						{
							for (int i = 2; i <= 10; i++) 
								DataContainer.SetItem(Master, 0, "orez_" + (i), e.NewDbValue);
						}
						break;
					}
				case "lineatura_1":
					// Like orez_1, lineatura_1 and rastr_1 act as masters that overwrite slots
					// 2..10.
					for (int i = 2; i <= 10; i++) DataContainer.SetItem(Master, 0, "lineatura_" + (i), e.NewDbValue);
					break;
				case "rastr_1":
					for (int i = 2; i <= 10; i++) DataContainer.SetItem(Master, 0, "rastr_" + (i), e.NewDbValue);
					break;
			}
		}

		/// <summary>
		/// The button writes c_tisku into all ten zak_oznaceni slots, whether active or not. No
		/// base call is made here.
		/// </summary>
		protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "ct_2_zak_oznaceni_button":
					{
						for (int i = 1; i <= 10; i++) 
							Master.SetItem<String>(0, "zak_oznaceni_" + i, Master.GetItemString(0, "c_tisku"));
						break;
					}
			}
		}

		protected override void RelationData(RelationDataEventArgs e)
		{
			base.RelationData(e);
			// Any relation column starting with sep_barva_ browses class 22279. _DuplicateSeparace
			// warns when a colour does not belong to that class.
			if (e.RelationColumnName.StartsWith("sep_barva_")) e.ClassNumber = 22279;
		}

		/// <summary>
		/// Narrows the browse list of a relation before the user picks from it. Each case adds
		/// filters to the same BigFilter of e.Omd.
		/// </summary>
		protected override void RelationFill(RelationFillEventArgs e)
		{
			base.RelationFill(e);
			switch (e.RelationData.RelationColumnName)
			{
				case "tiskarna":
					{
						// With a zakaznik, the allowed organisations are its printers from
						// GetTiskarny plus the zakaznik itself. The group filter for 22002 is
						// added in every case, with or without a zakaznik.
						Int32 zakaznik = this.Master.GetItemInt32(0, "zakaznik", 0);
						if (zakaznik > 0)
						{
							Int32Array subjekty = GlobalsIntern.GetTiskarny(zakaznik);
							subjekty.Add(zakaznik);
							string sqlFilter = "lcs.organizace.cislo_subjektu in (" + Format.ToSql(subjekty) + ")";
							e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.organizace.cislo_subjektu", sqlFilter);
						}
						e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.organizace.cislo_subjektu", GlobalsIntern.GetSqlProSkupinu("lcs.organizace.cislo_subjektu", 22002));
						break;
					}
				//najdi jen stroje zalozene pode stejnou tiskarnou
				case "stroj":
					{
						Int32 tiskarna = this.Master.GetItemInt32(0, "tiskarna", 0);
						// Without a tiskarna the machine list is not narrowed.
						if (tiskarna > 0) e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22832, "lcs.pstroje.tiskarna", "=", tiskarna);
						break;
					}
				// najdi jen parametry stroju ke konkretnimu stroji
				case "parametry_stroje":
					{
						Int32 stroj = this.Master.GetItemInt32(0, "stroj", 0);
						// The machine filter is added even when stroj is 0, in which case 0 is
						// passed as is. Only records with stav A are offered.
						e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22838, "lcs.parametry_stroje_22.stroj", "=", stroj);
						e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.parametry_stroje_22.stav", "=", "A");
						break;
					}

				case "polymer_1":
				case "polymer_2":
					{
						// polymer_1 and polymer_2 must have a koeficient, which _GetMaxKoef uses
						// in the zkraceni formula. polymer_3 is only limited to stav A.
						e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.koeficient", "IS NOT NULL");
						e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.stav", "=", "A");
						break;
					}
				case "polymer_3":
					{
						e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.stav", "=", "A");
						break;
					}
				case "simulace":
					{
						e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.simulace_22.stav", "=", "A");
						break;
                    }
			}
		}



		/// <summary>
		/// Reacts after a relation is set (InsertMode) or cleared. The prefix branch runs before
		/// the switch, and any case in the switch then runs as well.
		/// </summary>
		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
			base.RelationChangedAfter(e);
			if (e.RelationData.RelationColumnName.StartsWith("sep_barva_"))
			{
				string position = e.RelationData.RelationColumnName.Replace("sep_barva_", "");

				if (e.InsertMode)
				{
					// When a colour is set, its name is copied into nazev_barvy. The slot's
					// default surface structures and separation angle are then derived from it.
					DataContainer.SetItem(e.ActualDs, e.ActualRow, "nazev_barvy_" + position, SqlSelect.GetName(e.NewValue));
					_NastavVychoziStrukturuPovrchu(position);
					_NastavVychoziUhelSeparace(position);
					// Slot 1 pulls lineatura and orez from the chosen parametry_stroje. The other
					// slots copy them from slot 1 instead.
					if (position == "1")
					{
						int parametryStroje = Master.GetItemInt32(0, "parametry_stroje", 0);
						if (parametryStroje > 0)
						{
							DataContainer.SetItem(Master, 0, "lineatura_1", SqlSelect.GetAttribute<Int32?>(ParametryStrojeInst.CisloTridy, parametryStroje, "lineatura", Classes.AttributeTypes.Value));
							string orez = SqlSelect.GetAttributeString(ParametryStrojeInst.CisloTridy, parametryStroje, "orez", Classes.AttributeTypes.Value, "");
							// orez is taken over only when it reads BOX, AUTOFIT or MONTAZ in any
							// letter case.
							if (orez.ToUpper() == "BOX" || orez.ToUpper() == "AUTOFIT" || orez.ToUpper() == "MONTAZ") DataContainer.SetItem(Master, 0, "orez_1", orez);
						}
					}
					else
					{
						//kopirovani atributu i do ostatnich separaci
						DataContainer.SetItem(Master, 0, "lineatura_" + position, Master.GetItem<Int32?>(0, "lineatura_1"));
						DataContainer.SetItem(Master, 0, "orez_" + position, Master.GetItemString(0, "orez_1"));
					}
				}
				else
				{
					// Clearing a colour nulls its name, angle and both structures. lineatura,
					// rastr and orez of that slot keep their values.
					e.ActualDs.SetNull(e.ActualRow, "nazev_barvy_" + position);
					e.ActualDs.SetNull(e.ActualRow, "uhel_separace_" + position);
					e.ActualDs.SetNull(e.ActualRow, "struktura_plochy_" + position);
					e.ActualDs.SetNull(e.ActualRow, "struktura_hrany_" + position);
				}
			}
			switch (e.RelationData.RelationColumnName)
			{
				case "separace_1":
				case "separace_2":
				case "separace_3":
				case "separace_4":
				case "separace_5":
				case "separace_6":
				case "separace_7":
				case "separace_8":
				case "separace_9":
				case "separace_10":
					if (e.InsertMode)
					{
						//nastavení hodnot pásových separací do pant
						using (INrsInstance inst = NrsInstance.GetInstance(SeparaceInst.CisloTridy))
						{
							inst.Retrieve(e.NewValue);
							int poradi = Convert.ToInt32(e.RelationData.RelationColumnName.Replace("separace_", ""));
							Master.SetItem<Int32?>(0, "sep_barva_" + poradi, inst.Master.GetItem<Int32?>(0, "barva"));
							Master.SetItem<String>(0, "nazev_barvy_" + poradi, inst.Master.GetItemString(0, "nazev_barvy"));
							Master.SetItem<Decimal?>(0, "uhel_separace_" + poradi, inst.Master.GetItem<Decimal?>(0, "uhel_separace"));
							Master.SetItem<Int32?>(0, "lineatura_" + poradi, inst.Master.GetItem<Int32?>(0, "lineatura"));
							Master.SetItem<Int32?>(0, "struktura_plochy_" + poradi, inst.Master.GetItem<Int32?>(0, "struktura_plochy"));
							Master.SetItem<Int32?>(0, "struktura_hrany_" + poradi, inst.Master.GetItem<Int32?>(0, "struktura_hrany"));
							Master.SetItem<Int32?>(0, "rastr_" + poradi, inst.Master.GetItem<Int32?>(0, "rastr"));
							Master.SetItem<String>(0, "zak_oznaceni_" + poradi, inst.Master.GetItemString(0, "zak_oznaceni"));
							Master.SetItem<String>(0, "orez_" + poradi, inst.Master.GetItemString(0, "orez"));
							// parametry_orezu is built only when all four margins are set. Each
							// margin is formatted with 0.## in the user culture and joined with
							// ';'. For example, 2.5, 3, 0 and 1 give "2.5;3;0;1", or "2,5;3;0;1"
							// in a comma culture. _SaveSeparace splits this text back into the
							// four margins.
							if (!inst.Master.IsNull(0, "orez_vlevo") &&
								!inst.Master.IsNull(0, "orez_vpravo") &&
								!inst.Master.IsNull(0, "orez_nahore") &&
								!inst.Master.IsNull(0, "orez_dole"))
								Master.SetItem<String>(0, "parametry_orezu_" + poradi,
									inst.Master.GetItemDecimal(0, "orez_vlevo").ToString("0.##", Current.UserCulture()) + ";" +
									inst.Master.GetItemDecimal(0, "orez_vpravo").ToString("0.##", Current.UserCulture()) + ";" +
									inst.Master.GetItemDecimal(0, "orez_nahore").ToString("0.##", Current.UserCulture()) + ";" +
									inst.Master.GetItemDecimal(0, "orez_dole").ToString("0.##", Current.UserCulture()));
						}
					}
					break;
				case "rip":
					if (e.InsertMode)
					{
						//rip do rastru odlise podle nastaveni
						string sql = "select vs.cislo_subjektu from lcs.vztahysubjektu vs where vs.cislo_vztahu = 25129 and vs.cislo_vztaz_subjektu = " + Format.ToSql(e.NewValue);
						// The rastr linked to the chosen rip by relation 25129 is written into all
						// ten rastr slots only when one is found. The three lists are refreshed in
						// either case.
						int rastr = SqlSelect.GetInt32(sql);
						if (rastr > 0)
						{
							for (int i = 1; i <= 10; i++)
							{
								DataContainer.SetItem(Master, 0, "rastr_" + i, rastr);
							}
						}
						GlobalsIntern.LineaturaRefresh(e.ActualDs, e.ActualRow);
						GlobalsIntern.RozliseniRefresh(e.ActualDs, e.ActualRow);
						GlobalsIntern.RastrRefresh(e.ActualDs, e.ActualRow);
					}
					break;
				case "polymer_1":
					// Only a newly set polymer triggers a recompute. Clearing it leaves zkraceni
					// as it is.
					if (e.InsertMode) _SetZkraceni(1);
					break;
				case "polymer_2":
					if (e.InsertMode) _SetZkraceni(2);
					break;
				case "stroj":
					{
						// This starts as null and is always written at the end of the case.
						// Clearing stroj, finding no match, or a browse without a single pick
						// therefore clears parametry_stroje.
						Int32? parametry_stroje = null;
						if (e.InsertMode)
						{
							//najdi k danemu stroji parametry stroje
							BigFilter filtr = new BigFilter();
							filtr.Reset(ParametryStrojeInst.CisloTridy);
							filtr.AddFilterRelation(0,
								22838,
								"lcs.parametry_stroje_22.stroj",
								"=",
								e.NewValue);
							filtr.AddFilterAttribute(0, "lcs.parametry_stroje_22.stav", "=", "A");
							string sql = "SELECT cislo_nonsubjektu FROM lcs.parametry_stroje_22";
							// The filter is applied onto a base SELECT, so the query returns the
							// active parameter records of the new machine.
							SqlParser pars = new SqlParser(sql, ParametryStrojeInst.CisloTridy, 22205);
							pars.Apply(filtr);
							Int32Array cisla;
							SqlSelect.GetInt32Array(pars.BuildSql(), out cisla);
							// With no match nothing is chosen and with one it is taken. With
							// several, a single-select browse opens only when the call comes from
							// the client; otherwise none is chosen.
							switch (cisla.Count)
							{
								case 0:
									break;
								case 1:
									parametry_stroje = cisla[0];
									break;
								default:
									if (e.IsCalledFromClient)
									{
										OpenBrowseData otd = new OpenBrowseData();
										otd.ClassNumber = ParametryStrojeInst.CisloTridy;
										otd.MultiSelect = false;
										otd.BigFilter = filtr;
										cisla = ModalWindows.OpenBrowse(otd);
										if (cisla.Count == 1) parametry_stroje = cisla[0];
									}
									break;
							}
							//doplnit default tiskarnu stroje
							if (this.Master.IsNull(0, "tiskarna")) this.Master.SetItem<Int32>(0, "tiskarna", SqlSelect.GetAttributeInt32(22034, e.NewValue, "tiskarna", false));
							// Outside folders 22042 and 22030, pocet_barev is copied from the
							// machine.
							if (this.FolderNumber != 22042 && this.FolderNumber != 22030)
							{
								//doplnit pocet barev
								int cnt = SqlSelect.GetAttributeInt32(22034, e.NewValue, "pocet_barev", false, 0);
								DataContainer.SetItem(Master, 0, "pocet_barev", cnt);
							}
						}
						DataContainer.SetRelation(Master, 0, "parametry_stroje", parametry_stroje);
						break;
					}
				case "parametry_stroje":
					if (e.InsertMode)
					{
						//doplnit zkraceni polymeru 1..2 v zavislosti na typu produktu
						using NrsInstance psinst = (NrsInstance)NrsInstance.GetInstance(ParametryStrojeInst.CisloTridy);
						psinst.Retrieve(e.NewValue);
						psinst.TransformInstance(this);
						// In the first group of folders polymer_1 is set and slot 2 is recomputed.
						// In folder 22009 the stored values are copied instead: zkraceni into
						// slots 1 and 2, and zkraceni_biefebi into slot 3.
						switch (this.FolderNumber)
						{
							case 22006:
							case 22007:
							case 22008:
							case 22029:
							case 22030:
								DataContainer.SetRelation(Master, 0, "polymer_1", psinst.Master.GetItem<Int32?>(0, "polymer1"));
								_SetZkraceni(2);
								break;
							case 22009:
								DataContainer.SetRelation(Master, 0, "polymer_1", psinst.Master.GetItem<Int32?>(0, "polymer1"));
								DataContainer.SetItem(Master, 0, "zkraceni_1", psinst.Master.GetItem<Decimal?>(0, "zkraceni"));
								DataContainer.SetItem(Master, 0, "zkraceni_2", psinst.Master.GetItem<Decimal?>(0, "zkraceni"));
								DataContainer.SetItem(Master, 0, "zkraceni_3", psinst.Master.GetItem<Decimal?>(0, "zkraceni_biefebi"));
								break;
						}
						// _CheckRozliseni returns false after nulling a rozliseni the output
						// device does not allow. In that case the rozliseni from the parameters is
						// not copied either.
						if (_CheckRozliseni()) DataContainer.SetItem(Master, 0, "rozliseni", psinst.Master.GetItem<Decimal?>(0, "rozliseni"));
						// kopirovani pracovist z parametru stroje do zakazky
						string sql = "select pt.cislo_subjektu text, pt.poznamka poznamka, vs1.cislo_subjektu operace " +
							"from lcs.pomocny_text pt " +
							"join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22051 and vs1.cislo_vztaz_subjektu = pt.cislo_subjektu " +
							"join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=22964 and vs2.cislo_vztaz_subjektu = pt.cislo_subjektu " +
							"join lcs.pracoviste p on p.cislo_subjektu = vs1.cislo_subjektu " +
							"join lcs.planovaci_skupina_22 ps on p.skupina = ps.cislo_subjektu " +
							"where vs2.cislo_subjektu = " + Format.ToSql(e.NewValue) + " order by ps.poradi, p.poradi, pt.text";
						// The query returns one row per workplace text linked to the chosen
						// parameters, ordered by planning group poradi, then workplace poradi,
						// then text.
						Datastore dspp = VD.VD.SqlSelect_CreateDatastore(sql);
						int cntpp = dspp.Retrieve();
						//protoze lcs vyzaduje aby pracoviste a text mozfstali pouze v jednom radku, je budeme vkladat
						//kazde zvlast
						for (int i = 0; i < cntpp; i++)
						{
							// Each row is added to Entries as a new line. No existing lines are
							// removed, so choosing parameters again appends the same lines again.
							// When Entries has no text column, the note goes into popis instead.
							Int32 row = NewEntry();
							DataContainer.SetRelation(Entries, row, "pracoviste", dspp.GetItemInt32(i, "operace"));
							if (Entries.ColumnsContains("text")) DataContainer.SetRelation(Entries, row, "text", dspp.GetItemInt32(i, "text"));
							else Entries.SetItem<String>(row, "popis", dspp.GetItemString(i, "poznamka"));
						}
						// odchytne tyto seperace co maji default strukturu povrchu
						for (int i = 1; i <= 10; i++)
						{
							// All ten slots are processed, including hidden ones. A slot without a
							// colour gets both structures nulled by the callee.
							_NastavVychoziStrukturuPovrchu(i.ToString());

						}
						// The structure lists are rebuilt, and any structure no longer offered is
						// cleared.
						_RefreshEditStyleStrukturaPlochy();
						_RefreshEditStyleStrukturaHrany();
						DataContainer.SetItem(Master, 0, "lineatura_1", psinst.Master.GetItem<Int32?>(0, "lineatura"));
						string orez = psinst.Master.GetItemString(0, "orez", "");
						if (orez.ToUpper() == "BOX" || orez.ToUpper() == "AUTOFIT" || orez.ToUpper() == "MONTAZ") DataContainer.SetItem(Master, 0, "orez_1", orez);

						// orez_1 may have changed just above, so visibility, including that of
						// parametry_orezu_1, is reapplied.
						_SetViditelnostSeparaci();
					}

					break;

				case "simulace":
					if (e.InsertMode)
					{
						using NrsInstance simulaceInst = (NrsInstance)NrsInstance.GetInstance(22283);
						simulaceInst.Retrieve(e.NewValue);
						simulaceInst.TransformInstance(this);
						if (this._CheckRozliseni()) DataContainer.SetItem(Master, 0, "rozliseni", simulaceInst.Master.GetItem<Decimal?>(0, "rozliseni"));
					}
					break;
				case "tiskarna":
					if (e.InsertMode && e.ActualDs.Columns.Contains("tiskarna_stav"))
					{
						// The tiskarna_stav column, when the form has it, receives the stav
						// attribute of class 12 for the chosen organisation.
						e.ActualDs.SetItem<String>(e.ActualRow, "tiskarna_stav", SqlSelect.GetAttributeString(12, Convert.ToInt32(e.NewValue), "stav", false));
					}
					// Folder 22308 skips the stroj cascade and the template lookup.
					if (FolderNumber != 22308)
					{
						if (e.InsertMode)
						{
							//najdi alesponom jeden stoj asociovany k tiskarne
							string sql = "select cislo_subjektu from lcs.pstroje where tiskarna = " + Format.ToSql(e.NewValue);
							Int32Array stroje;
							SqlSelect.GetInt32Array(sql, out stroje);
							// A machine is set only when the printer has exactly one. With none or
							// several, stroj is cleared.
							if (stroje.Count == 1)
								DataContainer.SetRelation(Master, 0, "stroj", stroje[0]);
							else
								DataContainer.SetRelation(Master, 0, "stroj", null);
						}
						else
							DataContainer.SetRelation(Master, 0, "stroj", null);
						// Templates depend on both zakaznik and tiskarna, so they are looked up
						// again after each printer change.
						_SetTemplates();
					}
					break;

				case "zakaznik":
					if (e.InsertMode && e.ActualDs.Columns.Contains("zakaznik_stav"))
					{
						e.ActualDs.SetItem<String>(e.ActualRow, "zakaznik_stav", SqlSelect.GetAttributeString(12, Convert.ToInt32(e.NewValue), "stav", false));
					}
					if (e.InsertMode)
					{
						//najdi k dnaemu zakaznikovi defaultni tiskarnu
						Int32 tiskarna = ZakazkyInst.GetTiskarna(e.NewValue);
						if (tiskarna > 0) e.ActualDs.DataContainer.SetRelation(e.ActualDs, 0, "tiskarna", tiskarna);
						_SetTemplates();
					}
					else
						DataContainer.SetRelation(Master, 0, "tiskarna", null);
					break;

				case "vystupni_zarizeni":
					if (e.InsertMode)
					{
						// The result is not used here. The call is made to null a rozliseni the
						// new device does not allow.
						_CheckRozliseni();

						// odchytne tyto seperace co maji default strukturu povrchu
						GlobalsIntern.RozliseniRefresh(e.ActualDs, e.ActualRow);
						for (int i = 1; i <= 10; i++)
						{
							_NastavVychoziStrukturuPovrchu(i.ToString());
						}
					}
					// Both lists are rebuilt even when the device is cleared. With no device, the
					// SELECT has no join and offers every structure.
					_RefreshEditStyleStrukturaPlochy();
					_RefreshEditStyleStrukturaHrany();
					break;

			}
		}


		/// <summary>
		/// Returns true when rozliseni or vystupni_zarizeni is 0, or when the device allows the
		/// current value through relation 22892. Otherwise it nulls rozliseni and returns false.
		/// For example, rozliseni 2400 against allowed values 1200 and 2540 becomes null.
		/// </summary>
		bool _CheckRozliseni()
		{
			bool result = true;
			int rozliseni = Master.GetItemInt32(0, "rozliseni", 0);
			int vz = Master.GetItemInt32(0, "vystupni_zarizeni", 0);
			if (rozliseni != 0 && vz != 0)
			{
				Int32Array res;
				string sql = "select r.rozliseni from lcs.vztahysubjektu vs left outer join lcs.rozliseni_22 r on vs.cislo_vztaz_subjektu = r.cislo_nonsubjektu where vs.cislo_vztahu= 22892 and vs.cislo_subjektu =" + Format.ToSql(vz);
				SqlSelect.GetInt32Array(sql, out res);
				if (!res.Contains(rozliseni))
				{
					result = false;
					DataContainer.SetItem(Master, 0, "rozliseni", null);
				}
			}
			return result;
		}


        /// <summary>
        /// Every active slot needs a non-blank colour name and a separation angle. zakaznik is
        /// required only when the record is edited in a form.
        /// </summary>
        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
		{
			base.CheckBeforeUpdate(ea);
			for (int i = 1; i <= _PocetBarev; i++)
			{
				if (String.IsNullOrWhiteSpace(Master.GetItemString(0, "nazev_barvy_" + i)))
					Message.Error("Barva separace %0 musí být zadána.", i.ToString());
				if (Master.IsNull(0, "uhel_separace_" + i))
					Message.Error("GatSynebex000001", Attributes.GetName(SeparaceInst.CisloTridy, "lcs.separace_22.uhel_separace"));

			}
			if (IsForm && Master.IsNull(0, "zakaznik")) Message.Error("GatSynebex000002", Relations.GetName(ClassNumber, "lcs.produkt_hlavicka.zakaznik"));
		}

		protected override void UpdateBefore(UpdateEventArgs ea)
		{
			base.UpdateBefore(ea);
			// editace produktu prepisuje udaje u zakazek na aktualni plan
			Int32Array zakazky;
			// Finds every zakazka whose vyrobek is this product. The existing comment above says
			// why they are updated.
			SqlSelect.GetInt32Array("select cislo_subjektu from lcs.zakazky where vyrobek = " + Format.ToSql(RecordNumber), out zakazky);
			foreach (int zakazka in zakazky)
			{
				// This reads the product's separace ids as stored in the database, which is still
				// the pre-save state. The zakazka's counts and stocks are then keyed by separace
				// id rather than by slot number.
				string sql = @"select p.separace_1, p.separace_2, p.separace_3, p.separace_4, p.separace_5, p.separace_6, p.separace_7, p.separace_8, p.separace_9, p.separace_10,
z.vyrabet_pocet_1, z.vyrabet_pocet_2, z.vyrabet_pocet_3, z.vyrabet_pocet_4, z.vyrabet_pocet_5, z.vyrabet_pocet_6,z. vyrabet_pocet_7, z.vyrabet_pocet_8, z.vyrabet_pocet_9, z.vyrabet_pocet_10,
z.cislo_stocku_1, z.cislo_stocku_2, z.cislo_stocku_3, z.cislo_stocku_4, z.cislo_stocku_5, z.cislo_stocku_6,z. cislo_stocku_7, z.cislo_stocku_8, z.cislo_stocku_9, z.cislo_stocku_10
from lcs.zakazky z
join lcs.produkt_hlavicka p on z.vyrobek = p.cislo_subjektu
where z.cislo_subjektu = " + Format.ToSql(zakazka);
				Datastore ds = SqlSelect.RetrieveDatastore(sql);
				Dictionary<int, int> pocty = new Dictionary<int, int>();
				Dictionary<int, string> stocky = new Dictionary<int, string>();
				for (int i = 1; i <= 10; i++)
				{
					int sepInt = ds.GetItemInt32(0, "separace_" + i, 0);
					if (sepInt > 0)
					{
						// Each separace id may appear in only one slot here, since Dictionary.Add
						// throws on a repeated key.
						pocty.Add(sepInt, ds.GetItemInt32(0, "vyrabet_pocet_" + i, 0));
						stocky.Add(sepInt, ds.GetItemString(0, "cislo_stocku_" + i));
					}
				}
				using (ZakazkyInst zi = (ZakazkyInst)NrsInstance.GetInstance(22017, 22017))
				{
					zi.Retrieve(zakazka);
					for (int i = 1; i <= 10; i++)
					{
						// Counts follow their separation record to its new slot. For example, if
						// old separace_1=501 with count 3 is now in slot 2, the zakazka gets
						// vyrabet_pocet_2=3. A slot whose id is unknown gets cislo_stocku cleared
						// but keeps vyrabet_pocet. A new slot still reads 0 here, because
						// _SaveSeparace runs later.
						int sepInt = Master.GetItemInt32(0, "separace_" + i, 0);
						if (sepInt > 0 && pocty.ContainsKey(sepInt))
						{
							zi.DataContainer.SetItem(zi.Master, 0, "vyrabet_pocet_" + i, pocty[sepInt]);
							zi.DataContainer.SetItem(zi.Master, 0, "cislo_stocku_" + i, stocky[sepInt]);
						}
						else
						{
							zi.DataContainer.SetItem(zi.Master, 0, "cislo_stocku_" + i, null);
						}
					}
					// Only zakazky in folder 22017 take over the product's Name and c_tisku. They
					// are saved only if something changed.
					if (zi.FolderNumber == 22017)
					{
						if (Name != zi.Name) zi.Name = Name;
						if (zi.Master.GetItemString(0, "c_tisku", "") != Master.GetItemString(0, "c_tisku", "")) zi.Master.SetItem<String>(0, "c_tisku", Master.GetItemString(0, "c_tisku"));
					}
					if (zi.HasChanges) zi.Update();
				}
			}

			// The separations are written after the zakazky loop. The ids to delete are held in
			// UserData until UpdateAfter, when the product row no longer refers to them.
			Int32Array separaceToDelete = _SaveSeparace();
			ea.UserData.Add("SeparaceToDelete", separaceToDelete);
		}

		protected override void UpdateAfter(UpdateEventArgs ea)
		{
			base.UpdateAfter(ea);
			// When nothing was stored under the key, an empty array is used and nothing is
			// deleted.
			_DeleteSeparace((Int32Array)ea.UserData.Get("SeparaceToDelete", new Int32Array()));
		}

		protected override void UpdateAfterAccept(UpdateEventArgs ea)
		{
			base.UpdateAfterAccept(ea);
			// Picks the newest zakazka of folder 22017 for this product with dtp A and
			// stav_zakazky 10, 20 or 30, and creates its RIP XML. When none is found, nothing is
			// created.
			int cisZak = SqlSelect.GetInt32("select top 1 cislo_subjektu from lcs.zakazky where cislo_poradace = 22017 and dtp = 'A' and stav_zakazky in ('10','20','30' ) and vyrobek = " + Format.ToSql(RecordNumber) + " order by cislo_subjektu desc");
			if (cisZak > 0) ZakazkyInst.XmlRipCreate(cisZak, false);
			// In a form whose parent page is a class 22017 instance that is still open, the parent
			// is reloaded so it shows the saved product.
			if (this.IsForm)
			{
				if (Windows.Exists(this.ParentPageID))
				{
					object dhtmparent = Current.Session.GetDynamicPage(this.ParentPageID);
					if (dhtmparent is INrsInstance)
					{
						INrsInstance parInst = (INrsInstance)dhtmparent;
						if (parInst.ClassNumber == 22017) Windows.RetrieveForm(this.ParentPageID);
					}
				}
			}
		}

		/// <summary>
		/// Looks up three related records (webflex_template, tabulka_proof, tabulka_pdf) with the
		/// same two-step rule. The first step matches both zakaznik and tiskarna, the second falls
		/// back to zakaznik alone, and each takes the lowest reference_subjektu. When neither step
		/// finds one, the relation is cleared.
		/// </summary>
		void _SetTemplates()
		{
			int zakaznik = this.Master.GetItemInt32(0, "zakaznik", 0);
			int tiskarna = this.Master.GetItemInt32(0, "tiskarna", 0);
			string sql = "select top 1 t.cislo_subjektu from lcs.template_22 t join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22850 and vs1.cislo_subjektu=t.cislo_subjektu and " +
							"vs1.cislo_vztaz_subjektu=" + Format.ToSql(zakaznik) + " " +
							"join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=22851 " +
							"and vs2.cislo_subjektu=t.cislo_subjektu and vs2.cislo_vztaz_subjektu=" + Format.ToSql(tiskarna) + " order by t.reference_subjektu";
			int temp = SqlSelect.GetInt32(sql);
			// The fallback does not exclude templates tied to other printers. With templates A
			// (printer X) and B (no printer), tiskarna X gives A, while tiskarna Y gives whichever
			// of A and B sorts first by reference.
			if (temp == 0)
			{
				//kdyz se nenajde template pro danou tiskarnu,dohledam template jen pro daneho zakaznika
				sql = "select top 1 t.cislo_subjektu from lcs.template_22 t join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22850 and vs1.cislo_subjektu=t.cislo_subjektu and " +
							"vs1.cislo_vztaz_subjektu=" + Format.ToSql(zakaznik) + " order by t.reference_subjektu";
				temp = SqlSelect.GetInt32(sql);


			}
			if (temp != 0) DataContainer.SetRelation(Master, 0, "webflex_template", temp); else DataContainer.SetRelation(Master, 0, "webflex_template", null);
			sql = "select top 1 t.cislo_subjektu from lcs.proof_table_22 t join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22853 and vs1.cislo_subjektu=t.cislo_subjektu and " +
						"vs1.cislo_vztaz_subjektu=" + Format.ToSql(zakaznik) + " " +
						"join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=22854 " +
						"and vs2.cislo_subjektu=t.cislo_subjektu and vs2.cislo_vztaz_subjektu=" + Format.ToSql(tiskarna) + " order by t.reference_subjektu";
			temp = SqlSelect.GetInt32(sql);
			if (temp == 0)
			{

				//nenaslo se-hleda se jen podle zakaznika
				sql = "select top 1 t.cislo_subjektu from lcs.proof_table_22 t join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22853 and vs1.cislo_subjektu=t.cislo_subjektu and " +
						"vs1.cislo_vztaz_subjektu=" + Format.ToSql(zakaznik) + " order by t.reference_subjektu";
				temp = SqlSelect.GetInt32(sql);

			}
			if (temp != 0) DataContainer.SetRelation(Master, 0, "tabulka_proof", temp); else DataContainer.SetRelation(Master, 0, "tabulka_proof", null);

			sql = "select top 1 t.cislo_subjektu from lcs.tabulka_pdf_22 t join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=23013 and vs1.cislo_subjektu=t.cislo_subjektu and " +
						"vs1.cislo_vztaz_subjektu=" + Format.ToSql(zakaznik) + " " +
						"join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=23012 " +
						"and vs2.cislo_subjektu=t.cislo_subjektu and vs2.cislo_vztaz_subjektu=" + Format.ToSql(tiskarna) + " order by t.reference_subjektu";
			temp = SqlSelect.GetInt32(sql);
			if (temp == 0)
			{

				//nenaslo se-hleda se jen podle zakaznika
				sql = "select top 1 t.cislo_subjektu from lcs.tabulka_pdf_22 t join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=23013 and vs1.cislo_subjektu=t.cislo_subjektu and " +
						"vs1.cislo_vztaz_subjektu=" + Format.ToSql(zakaznik) + " order by t.reference_subjektu";
				temp = SqlSelect.GetInt32(sql);

			}
			if (temp != 0) DataContainer.SetRelation(Master, 0, "tabulka_pdf", temp); else DataContainer.SetRelation(Master, 0, "tabulka_pdf", null);

		}

		/// <summary>
		/// Maps the folder to a form template, with any folder not listed using the default. The
		/// form is swapped and refreshed only when the current template does not already end with
		/// that path, so repeated calls do not refresh it again.
		/// </summary>
		void _ReplaceMasterTemplate(int folderNumber)
		{
			string template;
			switch (folderNumber)
			{
				case 22042:
				case 22308:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_ostatni_form";
					break;
				case 22030:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_stocky_form";
					break;
				case 22029:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_etikety_form";
					break;
				case 22006:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_tasky_form";
					break;
				case 22007:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_pytle_form";
					break;
				case 22008:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_pasy_form";
					break;
				case 22009:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_vlna_form";
					break;
				default:
					template = "/App/Cyvelin/Synebex/Forms/dw_produkt_hlavicka_form";
					break;
			}
			if (!MasterTemplate.EndsWith(template))
			{
				ChildControls.Get<Noris.UI.DataForm>("MasterTable").TemplateFrm = template;
				MasterTemplate = template;
				Master.Form.Refresh();
			}
		}

		/// <summary>
		/// Slots above pocet_barev are hidden and the rest shown. With a count of 3, slots 1..3 are
		/// visible and 4..10 hidden. The poradi lists are rebuilt at the end because they depend on
		/// the same count.
		/// </summary>
		void _SetViditelnostSeparaci()
		{
			for (int i = 1; i <= 10; i++)
			{
				bool invisible = i > _PocetBarev;
				this.Master.Form.ColumnInvisible("poradi_" + i, invisible );
				this.Master.Form.ColumnStaticRelationInvisible("sep_barva_" + i, invisible);
				this.Master.Form.ColumnInvisible("nazev_barvy_" + i, invisible);
				this.Master.Form.ColumnInvisible("uhel_separace_" + i, invisible);
				this.Master.Form.ColumnInvisible("lineatura_" + i, invisible);
				this.Master.Form.ColumnInvisible("struktura_plochy_" + i, invisible);
				this.Master.Form.ColumnInvisible("struktura_hrany_" + i, invisible);
				this.Master.Form.ColumnInvisible("rastr_" + i, invisible);
				this.Master.Form.ColumnInvisible("zak_oznaceni_" + i, invisible);
				this.Master.Form.ColumnInvisible("orez_" + i, invisible);
				_SetViditelnostParametruOrezu(i);
			}
			_SetEditStylePoradi();
		}

		/// <summary>
		/// parametry_orezu is shown only for an active slot whose orez is exactly Box, Montaz or
		/// Autofit.
		/// </summary>
		void _SetViditelnostParametruOrezu(int i)
		{
			bool invisible = i > _PocetBarev;
			this.Master.Form.ColumnInvisible("parametry_orezu_" + i, invisible ||
				(Master.GetItemString(0, "orez_" + i, "") != "Box" &&
				 Master.GetItemString(0, "orez_" + i, "") != "Montaz" &&
				 Master.GetItemString(0, "orez_" + i, "") != "Autofit"));
		}
		/// <summary>
		/// Builds one list of angles from uhel_separace_22, labelled through Format.NumberToString,
		/// and applies it to all ten angle columns.
		/// </summary>
		void _SetEditStyleUhel()
		{
			Noris.Srv.CodeTable ct = new Noris.Srv.CodeTable();
			string sql = "select uhel from lcs.uhel_separace_22 order by uhel";
			DecimalArray ar;
			SqlSelect.GetDecimalArray(sql, out ar);
			foreach (Decimal z in ar) ct.AddCodeTableItem(z, Format.NumberToString(z, "L10;D1;T0;Z1"), true);
			for (int i = 1; i <= 10; i++)
			{
				CodeTableEventArgs ca = new CodeTableEventArgs();
				ca.ActualItem = "uhel_separace_" + i;
				ca.CodeTable = ct;
				Master.Form.ApplyDDLB(ca);
			}
		}

		/// <summary>
		/// Values 1..10 are always listed. The third argument is true only up to pocet_barev; with
		/// a count of 3, entries 1..3 get true and 4..10 get false.
		/// </summary>
		void _SetEditStylePoradi()
		{
			Noris.Srv.CodeTable ct = new Noris.Srv.CodeTable();
			int cnt = Master.GetItemInt32(0, "pocet_barev", 0);
			for (int i = 1; i <= 10; i++) ct.AddCodeTableItem(i, i.ToString(), i <= cnt);
			for (int i = 1; i <= 10; i++)
			{
				CodeTableEventArgs ca = new CodeTableEventArgs();
				ca.ActualItem = "poradi_" + i;
				ca.CodeTable = ct;
				Master.Form.ApplyDDLB(ca);
			}
		}

		/// <summary>
		/// Without an output device the SELECT lists every surface structure. With one, it keeps
		/// only structures whose struktura_povrchu is tied to that device by relation 24804.
		/// </summary>
		string _EditStyleSelectStrukturaPlochy()
		{
			Int32 vystupniZarizeni = Master.GetItemInt32(0, "vystupni_zarizeni", 0);
			// u plocharu je prazdna
			// u povrchu je struktura pres vazbu k vystupnimu zarizeni
			string strstu = "select distinct spl.cislo_nonsubjektu, spl.nazev from lcs.struktura_plochy_22 spl";
			//vyber podle vystupniho zarzeni
			if (vystupniZarizeni > 0)
			{
				strstu += "\r\n" +
					"join lcs.struktura_povrchu_22 sp on spl.struktura_povrchu = sp.cislo_subjektu" + "\r\n" +
					"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24804 and vs.cislo_subjektu = sp.cislo_subjektu and vs.cislo_vztaz_subjektu = " + Format.ToSql(vystupniZarizeni);
			}
			return strstu;
		}

		/// <summary>
		/// Same rule as _EditStyleSelectStrukturaPlochy, applied to struktura_hrany_22.
		/// </summary>
		string _EditStyleSelectStrukturaHrany()
		{
			Int32 vystupniZarizeni = Master.GetItemInt32(0, "vystupni_zarizeni", 0);
			// u plocharu je prazdna
			// u povrchu je struktura pres vazbu k vystupnimu zarizeni
			string strstu = "select distinct spl.cislo_nonsubjektu, spl.nazev from lcs.struktura_hrany_22 spl";
			//vyber podle vystupniho zarzeni
			if (vystupniZarizeni > 0)
			{
				strstu += "\r\n" +
					"join lcs.struktura_povrchu_22 sp on spl.struktura_povrchu = sp.cislo_subjektu" + "\r\n" +
					"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24804 and vs.cislo_subjektu = sp.cislo_subjektu and vs.cislo_vztaz_subjektu = " + Format.ToSql(vystupniZarizeni);
			}
			return strstu;
		}


		/// <summary>
		/// One code table serves all ten slots. After it is applied, a slot whose non-zero value is
		/// not among its Items is nulled, while an empty slot is left alone.
		/// </summary>
		void _RefreshEditStyleStrukturaPlochy()
		{
			Noris.Srv.CodeTable ct = new Noris.Srv.CodeTable();
			ct.Select = _EditStyleSelectStrukturaPlochy();
			for (int i = 1; i <= 10; i++)
			{
				CodeTableEventArgs ca = new CodeTableEventArgs();
				ca.ActualItem = "struktura_plochy_" + i;
				ca.CodeTable = ct;
				Master.Form.ApplyDDLB(ca);
				int currentValue = Master.GetItemInt32(0, ca.ActualItem, 0);
				if (currentValue != 0 && !ca.CodeTable.Items.ContainsKey(currentValue))
					this.Master.SetNull(0, ca.ActualItem);

			}
		}
		void _RefreshEditStyleStrukturaHrany()
		{
			Noris.Srv.CodeTable ct = new Noris.Srv.CodeTable();
			ct.Select = _EditStyleSelectStrukturaHrany();
			for (int i = 1; i <= 10; i++)
			{
				CodeTableEventArgs ca = new CodeTableEventArgs();
				ca.ActualItem = "struktura_hrany_" + i;
				ca.CodeTable = ct;
				Master.Form.ApplyDDLB(ca);
				int currentValue = Master.GetItemInt32(0, ca.ActualItem, 0);
				if (currentValue != 0 && !ca.CodeTable.Items.ContainsKey(currentValue))
					this.Master.SetNull(0, ca.ActualItem);

			}
		}

		/// <summary>
		/// Builds the two typ_zkr lists from two shared entries plus folder-specific ones. A stored
		/// value missing from its list is appended so it still shows. For example, folder 22008
		/// with a stored "vertikálně" lists "na předloze", "bez zkrácení", "po raportu" and then
		/// "vertikálně". The typ_zkr_2 list gets extra entries only in folders 22007 and 22030.
		/// </summary>
		void _SetEditStyleTypZkraceni()
		{
			Noris.Srv.CodeTable ct = new Noris.Srv.CodeTable();
			ct.AddCodeTableItem("na předloze", "na předloze");
			ct.AddCodeTableItem("bez zkrácení", "bez zkrácení");
			switch (FolderNumber)
			{
				case 22006:
					ct.AddCodeTableItem("na výšku tašky", "na výšku tašky");
					ct.AddCodeTableItem("na šířku tašky", "na šířku tašky");
					break;
				case 22007:
					ct.AddCodeTableItem("na výšku pytle", "na výšku pytle");
					ct.AddCodeTableItem("na šířku pytle", "na šířku pytle");
					break;
				case 22009:
					ct.AddCodeTableItem("směr na výkrese", "směr na výkrese");
					break;
				case 22030:
					ct.AddCodeTableItem("vertikálně", "vertikálně");
					ct.AddCodeTableItem("horizontálně", "horizontálně");
					break;
				case 22008:
				case 22029:
					ct.AddCodeTableItem("po raportu", "po raportu");
					break;
			}
			string hodnota = Master.GetItemString(0, "typ_zkr_1", "");
			if (hodnota != "" && !ct.Items.ContainsKey(hodnota)) ct.AddCodeTableItem(hodnota, hodnota);
			CodeTableEventArgs ctc = new CodeTableEventArgs();
			ctc.ActualItem = "typ_zkr_1";
			ctc.CodeTable = ct;
			Master.Form.ApplyDDLB(ctc);
			ct = new Noris.Srv.CodeTable();
			ct.AddCodeTableItem("na předloze", "na předloze");
			ct.AddCodeTableItem("bez zkrácení", "bez zkrácení");
			switch (FolderNumber)
			{
				case 22007:
					ct.AddCodeTableItem("na výšku pytle", "na výšku pytle");
					ct.AddCodeTableItem("na šířku pytle", "na šířku pytle");
					break;
				case 22030:
					ct.AddCodeTableItem("vertikálně", "vertikálně");
					ct.AddCodeTableItem("horizontálně", "horizontálně");
					break;
			}
			hodnota = Master.GetItemString(0, "typ_zkr_2", "");
			if (hodnota != "" && !ct.Items.ContainsKey(hodnota)) ct.AddCodeTableItem(hodnota, hodnota);
			ctc = new CodeTableEventArgs();
			ctc.ActualItem = "typ_zkr_2";
			ctc.CodeTable = ct;
			Master.Form.ApplyDDLB(ctc);
		}


		/// <summary>
		/// The angle comes first from the colour's group through relation 22826, then from the
		/// record marked vychozi_uhel A. Without a colour, null is written, which clears the slot's
		/// angle.
		/// </summary>
		void _NastavVychoziUhelSeparace(string position)
		{
			decimal? result = null;
			int sepInt = Master.GetItemInt32(0, "sep_barva_" + position, 0);
			if (sepInt > 0)
			{
				//nejprve hledat defaultni uhel separace v ramci skupiny barvy
				string sql = "select us.uhel\r\n" +
								"from lcs.barva_22 b\r\n" +
								"join lcs.vztahysubjektu vs on b.cislo_subjektu = vs.cislo_vztaz_subjektu and vs.cislo_vztahu = 22826\r\n" +
								"join lcs.uhel_separace_22 us on vs.cislo_subjektu = us.cislo_nonsubjektu\r\n" +
							"where b.cislo_subjektu = " + Format.ToSql(sepInt);
				result = SqlSelect.GetValue<decimal?>(sql);
				if (!result.HasValue)
				{
					sql = "select uhel from lcs.uhel_separace_22 where vychozi_uhel = 'A'";
					result = SqlSelect.GetValue<decimal?>(sql);
				}
			}
			DataContainer.SetItem(Master, 0, "uhel_separace_" + position, result);
		}

		/// <summary>
		/// Both structures need parametry_stroje and a colour. Without either, both slot values are
		/// written as null. Each structure is looked up independently: first the default table
		/// matched on parameters, colour (relation 23764) and output device, then the machine
		/// parameters' own value. The device is read from sp.vystupni_zarizeni or relation 24804,
		/// and with no device the comparison is against 0.
		/// </summary>
		void _NastavVychoziStrukturuPovrchu(string position)
		{

			int? vystupnicislo = null;
			int? novycislo = null;
			int parametryStroje;
			parametryStroje = Master.GetItemInt32(0, "parametry_stroje", 0);

			int barva = Master.GetItemInt32(0, "sep_barva_" + position, 0);
			if (parametryStroje > 0 && barva > 0)
			{
				// nejprve z tabulky vychozi struktur povrchu dle normy ISO
				int vystupniZarizeni = Master.GetItemInt32(0, "vystupni_zarizeni", 0);
				string sql = "select top 1 vsp.struktura_plochy \r\n" +
								"from lcs.vychozi_struktury_povrchu_22 vsp\r\n" +
								"join lcs.struktura_plochy_22 spl on spl.cislo_nonsubjektu = vsp.struktura_plochy\r\n" +
								"join lcs.struktura_povrchu_22 sp on sp.cislo_subjektu = spl.struktura_povrchu\r\n" +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23764 and vs.cislo_subjektu = vsp.cislo_nonsubjektu\r\n" +
								"left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 24804 and vs1.cislo_subjektu = sp.cislo_subjektu\r\n" +
								"where vsp.parametry_stroje = " + Format.ToSql(parametryStroje) + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(barva) + " and coalesce(sp.vystupni_zarizeni, vs1.cislo_vztaz_subjektu) = " + Format.ToSql(vystupniZarizeni);
				vystupnicislo = SqlSelect.GetValue<Int32?>(sql);
				if (!vystupnicislo.HasValue)
				{
					//jestli v norme ISO neni nastaveno se vezme default roleru
					sql = "select ps.struktura_plochy \r\n" +
							"from lcs.parametry_stroje_22 ps\r\n" +
							"join lcs.struktura_plochy_22 spl on spl.cislo_nonsubjektu = ps.struktura_plochy\r\n" +
							"join lcs.struktura_povrchu_22 sp on sp.cislo_subjektu = spl.struktura_povrchu\r\n" +
							"left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24804 and vs.cislo_subjektu = sp.cislo_subjektu\r\n" +
							"where ps.cislo_nonsubjektu = " + Format.ToSql(parametryStroje) + " and coalesce(sp.vystupni_zarizeni, vs.cislo_vztaz_subjektu) = " + Format.ToSql(vystupniZarizeni);
					vystupnicislo = SqlSelect.GetValue<Int32?>(sql);
				}
				sql = "select top 1 vsp.struktura_hrany\r\n" +
								"from lcs.vychozi_struktury_povrchu_22 vsp\r\n" +
								"join lcs.struktura_hrany_22 spl on spl.cislo_nonsubjektu = vsp.struktura_hrany\r\n" +
								"join lcs.struktura_povrchu_22 sp on sp.cislo_subjektu = spl.struktura_povrchu\r\n" +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23764 and vs.cislo_subjektu = vsp.cislo_nonsubjektu\r\n" +
								"left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 24804 and vs1.cislo_subjektu = sp.cislo_subjektu\r\n" +
								"where vsp.parametry_stroje = " + Format.ToSql(parametryStroje) + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(barva) + " and coalesce(sp.vystupni_zarizeni, vs1.cislo_vztaz_subjektu) = " + Format.ToSql(vystupniZarizeni);
				novycislo = SqlSelect.GetValue<Int32?>(sql);
				if (!novycislo.HasValue)
				{
					//jestli v norme ISO neni nastaveno se vezme default roleru
					sql = "select ps.struktura_hrany \r\n" +
							"from lcs.parametry_stroje_22 ps\r\n" +
							"join lcs.struktura_hrany_22 spl on spl.cislo_nonsubjektu = ps.struktura_hrany\r\n" +
							"join lcs.struktura_povrchu_22 sp on sp.cislo_subjektu = spl.struktura_povrchu\r\n" +
							"left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24804 and vs.cislo_subjektu = sp.cislo_subjektu\r\n" +
							"where ps.cislo_nonsubjektu = " + Format.ToSql(parametryStroje) + " and coalesce(sp.vystupni_zarizeni, vs.cislo_vztaz_subjektu) = " + Format.ToSql(vystupniZarizeni);
					novycislo = SqlSelect.GetValue<Int32?>(sql);
				}
			}
			DataContainer.SetItem(Master, 0, "struktura_plochy_" + position, vystupnicislo);
			DataContainer.SetItem(Master, 0, "struktura_hrany_" + position, novycislo);
		}

		/// <summary>
		/// Only with parametry_stroje set and orez reading BOX, AUTOFIT or MONTAZ in any case, it
		/// fills the slot with the machine's four margins as "l;r;t;b", formatted 0.## by the SQL.
		/// An empty or null result leaves the slot unchanged.
		/// </summary>
		public void NastavVychoziParametryOrezu(string position)
		{
			int parametryStroje = Master.GetItemInt32(0, "parametry_stroje", 0);
			if (parametryStroje > 0)
			{
				string orez = Master.GetItemString(0, "orez_" + position, "");
				if (orez.ToUpper() == "BOX" || orez.ToUpper() == "AUTOFIT" || orez.ToUpper() == "MONTAZ")
				{
					string sql = @"select format(ps.orez_vlevo,'0.##') + ';' + format(ps.orez_vpravo,'0.##') + ';'  + format(ps.orez_nahore,'0.##') + ';'  + format(ps.orez_dole,'0.##')
from lcs.parametry_stroje_22 ps where ps.cislo_nonsubjektu = " + Format.ToSql(parametryStroje);
					string hodnota = SqlSelect.GetString(sql);
					if (!string.IsNullOrEmpty(hodnota)) DataContainer.SetItem(Master, 0, "parametry_orezu_" + position, hodnota);
				}
			}
		}

		/// <summary>
		/// Computes zkraceni for one polymer slot in the listed folders. It needs a non-zero
		/// raportni_delka, which also guards the division below, and a polymer in that slot. If any
		/// condition is not met, zkraceni is left unchanged.
		/// </summary>
		void _SetZkraceni(int position)
		{
			Decimal raportniDelka;
			int fno = this.FolderNumber;
			switch (fno)
			{
				case 22006:
				case 22007:
				case 22008:
				case 22029:
				case 22030:
					{
						// musi byt zadane raportni delka produktu
						raportniDelka = Master.GetItemDecimal(0, "raportni_delka", 0);
						//zda je zadane polymer 1
						if (raportniDelka != 0)
						{
							Int32 polymer = this.Master.GetItemInt32(0, "polymer_" + position, 0);
							if (polymer > 0)
							{
								int parametryStroje = this.Master.GetItemInt32(0, "parametry_stroje", 0);
								// When the parameters say A for pouzit_tabulkove_zkraceni, the
								// table value for the machine and exact raportni_delka is used.
								// The default -1 marks no row found, which warns and clears
								// zkraceni.
								if (parametryStroje > 0 && "A" == SqlSelect.GetAttributeString(ParametryStrojeInst.CisloTridy, parametryStroje, "pouzit_tabulkove_zkraceni", false, "N"))
								{
									int stroj = SqlSelect.GetAttributeInt32(ParametryStrojeInst.CisloTridy, parametryStroje, "stroj", false, 0);
									//nelezt - podivat se se do tabulkovych zkraceni
									string sql = "select zkraceni from lcs.tabulkove_zkraceni_22 where stroj = " + Format.ToSql(stroj) + " and raportni_delka = " + Format.ToSql(raportniDelka);
									Decimal tabZkraceni = SqlSelect.GetDecimal(sql, -1);
									if (tabZkraceni < 0)
									{
										Message.Warning("Pro raportní délku a stroj se nedohledalo tabulkové zkrácení.");
										DataContainer.SetItem(this.Master, 0, "zkraceni_" + position, null);
									}
									else DataContainer.SetItem(this.Master, 0, "zkraceni_" + position, tabZkraceni);
								}
								else
								{
									decimal koef = _GetMaxKoef(polymer);
									// Otherwise zkraceni = round(100·(L − koef)/L, 3), where koef
									// is the largest koeficient of the polymer. For example, L=400
									// and koef=6 give 100·394/400 = 98.5.
									decimal zkraceni = Math.Round((100 * (raportniDelka - koef)) / raportniDelka, 3);
									DataContainer.SetItem(this.Master, 0, "zkraceni_" + position, zkraceni);
								}
							}
						}
						break;
					}
			}
		}

		decimal _GetMaxKoef(Int32 polymer)
		{
			decimal result;
			string sql = "select max(koeficient) from lcs.polozky_hlavicka where cislo_subjektu = " + Format.ToSql(polymer);
			result = SqlSelect.GetDecimal(sql);
			return result;
		}

		/// <summary>
		/// Writes every active slot to its own separation record and returns the ids of records
		/// freed by slots above pocet_barev. For example, lowering pocet_barev from 5 to 3 with
		/// slots 4 and 5 holding 701 and 702 clears those slots and returns [701, 702].
		/// </summary>
		Int32Array _SaveSeparace()
		{
			Int32Array deleteSep = new Int32Array();
			using INrsInstance sepInst = NrsInstance.GetInstance(SeparaceInst.CisloTridy, Classes.GetClassFirstFolder(SeparaceInst.CisloTridy));
			Int32 sepInt;
			for (int i = 1; i <= 10; i++)
			{
				sepInt = Master.GetItemInt32(0, "separace_" + i, 0);
				if (i <= _PocetBarev)
				{
					// One instance is reused for all slots. Reset or Retrieve on each pass keeps
					// data from the previous slot out; Reset starts a new record when the slot has
					// no id.
					if (sepInt == 0)
						sepInst.Reset();
					else
						sepInst.Retrieve(sepInt);
					// Only columns edited since retrieve are pushed, so unchanged fields keep the
					// separation record's own values.
					if (Master.IsModified(0, "sep_barva_" + i)) sepInst.DataContainer.SetRelation(sepInst.Master, 0, "barva", Master.GetItem<Int32?>(0, "sep_barva_" + i));
					if (Master.IsModified(0, "nazev_barvy_" + i)) sepInst.DataContainer.SetItem(sepInst.Master, 0, "nazev_barvy", Master.GetItemString(0, "nazev_barvy_" + i));
					if (Master.IsModified(0, "uhel_separace_" + i)) sepInst.DataContainer.SetItem(sepInst.Master, 0, "uhel_separace", Master.GetItem<Decimal?>(0, "uhel_separace_" + i));
					if (Master.IsModified(0, "lineatura_" + i)) sepInst.DataContainer.SetItem(sepInst.Master, 0, "lineatura", Master.GetItem<Int32?>(0, "lineatura_" + i));
					if (Master.IsModified(0, "struktura_plochy_" + i)) sepInst.DataContainer.SetRelation(sepInst.Master, 0, "struktura_plochy", Master.GetItem<Int32?>(0, "struktura_plochy_" + i));
					if (Master.IsModified(0, "struktura_hrany_" + i)) sepInst.DataContainer.SetRelation(sepInst.Master, 0, "struktura_hrany", Master.GetItem<Int32?>(0, "struktura_hrany_" + i));
					if (Master.IsModified(0, "rastr_" + i)) sepInst.DataContainer.SetRelation(sepInst.Master, 0, "rastr", Master.GetItem<Int32?>(0, "rastr_" + i));
					if (Master.IsModified(0, "zak_oznaceni_" + i)) sepInst.DataContainer.SetItem(sepInst.Master, 0, "zak_oznaceni", Master.GetItemString(0, "zak_oznaceni_" + i));
					if (Master.IsModified(0, "orez_" + i)) sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez", Master.GetItemString(0, "orez_" + i));
					string parOrezu = Master.GetItemString(0, "parametry_orezu_" + i);
					if (Master.IsModified(0, "parametry_orezu_" + i))
					{

						if (String.IsNullOrEmpty(parOrezu))
						{
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_vlevo", null);
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_vpravo", null);
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_nahore", null);
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_dole", null);
						}
						else
						{
							// The margins are split on ';' and commas are turned into dots before
							// conversion, so "2,5;3;0;1" yields 2.5, 3, 0 and 1. An empty text
							// nulls all four margins.
							string[] s = parOrezu.Split(';');
							if (s.Length != 4) Message.Error("Chybně zadané parametry ořezu pro separaci %0.", i.ToString());
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_vlevo", Convert.ToDecimal(s[0].Replace(",", ".")));
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_vpravo", Convert.ToDecimal(s[1].Replace(",", ".")));
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_nahore", Convert.ToDecimal(s[2].Replace(",", ".")));
							sepInst.DataContainer.SetItem(sepInst.Master, 0, "orez_dole", Convert.ToDecimal(s[3].Replace(",", ".")));
						}
					}
					// The record is saved only when something changed. A newly created record's id
					// is then stored in the slot.
					if (sepInst.Master.HasChanges())
					{
						sepInst.Update();
						if (sepInt != sepInst.RecordNumber) Master.SetItem<Int32>(0, "separace_" + i, sepInst.RecordNumber);
					}
				}
				else if (sepInt > 0)
				{
					Master.SetNull(0, "separace_" + i);
					Master.SetNull(0, "sep_barva_" + i);
					Master.SetNull(0, "sep_barva_" + i + "_refer");
					Master.SetNull(0, "nazev_barvy_" + i);
					Master.SetNull(0, "uhel_separace_" + i);
					Master.SetNull(0, "lineatura_" + i);
					Master.SetNull(0, "struktura_plochy_" + i);
					Master.SetNull(0, "struktura_hrany_" + i);
					Master.SetNull(0, "rastr_" + i);
					Master.SetNull(0, "zak_oznaceni_" + i);
					Master.SetNull(0, "orez_" + i);
					Master.SetNull(0, "parametry_orezu_" + i);
					deleteSep.Add(sepInt);
				}
			}
			return deleteSep;
		}

		/// <summary>
		/// Deletes each queued separation record by class and id.
		/// </summary>
		void _DeleteSeparace(Int32Array separaceToDelete)
		{
			foreach (int sepInt in separaceToDelete) NrsInstance.Delete(SeparaceInst.CisloTridy, sepInt);
		}


		/// <summary>
		/// Loads the source product and, for each of this row's active slots that has a separation
		/// there, saves a duplicate and points the slot at the new id. A warning is raised when the
		/// duplicated colour is not in class 22279.
		/// </summary>
		void _DuplicateSeparace(DuplicateEventArgs e)
		{
			using INrsInstance prodInst = NrsInstance.GetInstance(ClassNumber);
			using INrsInstance sepInst = NrsInstance.GetInstance(SeparaceInst.CisloTridy);
			prodInst.Retrieve(e.SourceRecordNumber);
			Int32 sepInt;
			for (int i = 1; i <= _PocetBarev; i++)
			{
				sepInt = prodInst.Master.GetItemInt32(0, "separace_" + i, 0);
				if (sepInt > 0)
				{
					sepInst.Duplicate(sepInt);
					int sepBarvaInt = sepInst.Master.GetItemInt32(0, "barva");
					sepInst.Update();
					Master.SetItem<Int32>(0, "separace_" + i, sepInst.RecordNumber);
				if (SqlSelect.GetClassNumber(sepBarvaInt) != 22279)
					{
						Message.Warning("Barva %0. separace neodkazuje do aktuálního číselníku barev.", i);

					}
				}
			}

		}
	}
}
