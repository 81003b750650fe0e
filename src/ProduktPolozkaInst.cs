/*
 * Abstract instance base that numbers subjects in folders of classes 22019 and 22228 with a
 * five-digit counter followed by the two-digit year. Before an update it checks whether another
 * subject already holds the reference and, if so, calls SetReference. A duplicate gets the current
 * date and loses its successor relations, whose relation number each derived class supplies. On
 * entry rows, the "text" relation depends on "pracoviste": its browse is filtered through relation
 * 22051, and it is cleared whenever "pracoviste" changes.
 */
using System;
using System.Data;
using Noris.LCS.Base;
using Noris.LCS.CisSlov;
using Noris.LCS.CisSlov.Servers;
using Noris.LCS.Subjekty;
using Noris.LCS.DbServer;
using Noris.LCS.SchemaORG;
using Noris.Srv;
using Noris.Srv.Extensions;
using Noris.Srv.Subjekt;


namespace Noris.Cyvelin.Synebex
{
	public abstract class ProduktPolozkaInst : NrsInstance
	{
	#region Reference

		/// <summary>
		/// Vygeneruje referenci
		/// </summary>
		protected override string GenerateReference()
		{
			string rok = Globals.GetDate().ToString("yy");
			// Compares the last two characters of each reference with the year, so counters
			// restart each year. The max is a string comparison, which works because counters are
			// zero-padded.
			string sql =
			"select max(reference_subjektu) " +
			"from lcs.subjekty s " +
			"join lcs.poradace p on p.cislo_poradace= s.cislo_poradace and p.cislo_tridy in (22019,22228) " +
			"where substring(reference_subjektu, len(reference_subjektu) -1, 2) = " + Format.ToSql(rok);
			string maxReference = SqlSelect.GetString(sql);
			// The first five characters are the counter; for example "00042" followed by the year
			// becomes 42. No reference yet for the year yields "0".
			maxReference = string.IsNullOrEmpty(maxReference) ? "0" : maxReference.Substring(0, 5);
			int cislo;
			try
			{
				cislo = Convert.ToInt32(maxReference);
			}
			catch
			{
				// A non-numeric prefix restarts the counter, so the next reference uses 1.
				cislo = 0;
			}
			cislo++;
			// Pads to five digits; a counter above 99999 would produce a longer reference.
			return cislo.ToString("00000") + rok;
		}

		/// <summary>
		/// Vrátí číslo jiného subjektu se stejnou referencí, jinak 0.
		/// </summary>
		protected override int CheckReference()
		{
			SqlSelectObject Sql = new SqlSelectObject();
			string sql =
			"select top 1 cislo_subjektu " +
			"from lcs.subjekty s " +
			"join lcs.poradace p on p.cislo_poradace= s.cislo_poradace and p.cislo_tridy in (22019,22228) " +
			"where s.reference_subjektu = " + Format.ToSql(this.Reference) + " " +
			"and s.cislo_subjektu <> " + Format.ToSql(this.RecordNumber);
			// Excludes this record itself; returns 0 when no other subject shares the reference.
			return Sql.GetInt32(sql, 0);
		}


		protected override void CheckBeforeUpdate(UpdateEventArgs ea)
		{
			// Resolves a reference clash at save time, for example when two records generated the
			// same next number.
			if (CheckReference() > 0)
				SetReference();
		}
	#endregion

	#region Duplikace
		protected override void DuplicateAfter(DuplicateEventArgs e)
		{
			//Datum zadání na aktuální
			Master.SetItem(0, "datum", Globals.GetDate());

			//mazat vazby na následnické verze ==> křížové odkazy končící v této verzi
			MasterRelations.DeleteRelations(GetVztahNaslednika(), RelationSide.Left);
			// Removes successor links on both sides so that the copy does not claim the original's
			// successor versions.
			MasterRelations.DeleteRelations(GetVztahNaslednika(), RelationSide.Right);
		}

		internal abstract int GetVztahNaslednika();

		#endregion

	#region Vazby

		protected override void FormDataChanged(FormDataChangedEventArgs e)
		{
			// Passes whether the row's "pracoviste" is null as the protection flag for that row's
			// "text" cell.
			for(int i = 0; i < this.Entries.RowCount(); i++)
				this.Entries.Form.CellStaticRelationProtect(i, "text", this.Entries.IsNull(i, "pracoviste"));
		}


		protected override void RelationFill(RelationFillEventArgs e)
		{
			if(e.ActualDs.TableName == "EntriesTable")
			{
				switch(e.RelationData.RelationColumnName)
				{
					case "text":
						int pracoviste = Entries.GetItemInt32(e.ActualRow, "pracoviste", 0);
						if(pracoviste > 0)
						{
							string sql = "select cislo_vztaz_subjektu from lcs.vztahysubjektu where cislo_vztahu = 22051 and cislo_subjektu = " + Format.ToSql(pracoviste);
							Int32Array Pom;
							SqlSelect.GetInt32Array(sql, out Pom);
							string sqlText = "lcs.pomocny_text.cislo_subjektu in (";
							// With no related subjects, the list becomes "in (0)", so the SQL is
							// never left with an empty IN list.
							sqlText += Pom.Length == 0 ? Format.ToSql(0) : Format.ToSql(Pom);
							sqlText += ")";

							e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.pomocny_text.cislo_subjektu", sqlText);
						}
						break;
				}
			}
		}


		protected override void RelationData(RelationDataEventArgs e)
		{
			if(e.ActualDs.TableName == "EntriesTable")
			{
				switch(e.RelationColumnName)
				{
					case "text":
						// Relation browses for "text" open folder 22027.
						e.FolderNumber = 22027;
						break;
				}
			}
		}


		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
			if(e.ActualDs.TableName == "EntriesTable")
			{
				switch(e.RelationData.RelationColumnName)
				{
					case "text":
						if(e.InsertMode)
						{
							string popis_old = e.ActualDs.GetItemString(e.ActualRow, "popis", "");
							string popis_new = SqlSelect.GetAttributeString(78, e.NewValue, "poznamka", false);
							// Appends the chosen text's "poznamka" directly to the existing
							// "popis", with no separator.
							Entries.SetItem(e.ActualRow, "popis", popis_old + popis_new);
						}
						break;
					case "pracoviste":
						if(!e.InsertMode)
							DataContainer.SetRelation(Entries, e.ActualRow, "text", null);
						break;
				}
			}
		}
		#endregion

	}
}
