/*
 * Customises this class's form. It filters the polymer1 relation browse, stamps the creation date
 * after a reset and supplies dropdown lists for print settings. It also keeps dependent lists in
 * step when rip, rozliseni or inkjet change, clearing a medium value the new list no longer
 * offers.
 */
using LCS.Accounting;
using LCS.Base;
using Noris.LCS.Base;
using Noris.LCS.Base.Interfaces;
using Noris.LCS.MIS;
using Noris.Srv;
using Noris.Srv.Text;
using Noris.UI;
using System;
using System.Data;
using System.Linq;


namespace Noris.Cyvelin.Synebex
{
	public class SimulaceInst : NrsInstance
	{
		protected override void RelationFill(RelationFillEventArgs e)
		{
			switch (e.RelationData.RelationColumnName)
			{
				case "polymer1":				
					// Only items whose header stav is "A" are offered in the browse.
					e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.stav", "=", "A");
					break;
			}
		}

		protected override void ResetAfter(ResetEventArgs e)
		{
			// Runs after every reset, so each new record starts with the date from
			// Globals.GetDate.
			Master.SetItem<DateTime>(0, "datum_vytvoreni_profilu", Globals.GetDate());
		}

		protected override void FormCodeTable(object o, DataForm.CodeTableEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "mindot":
				case "mindot_proof":
					e.CodeTable = GlobalsIntern.GetCodeTableForMinDot();
					break;
				case "rozliseni":
					e.CodeTable = GlobalsIntern.GetCodeTableRozliseni(e.ActualDS, e.ActualRow);
					break;
				case "lineatura":
					e.CodeTable = GlobalsIntern.GetCodeTableForLineatura(e.ActualDS, e.ActualRow);
					break;
				case "inkjet":
					{
						// Each value serves as both code and display text. Unlike the other cases,
						// this one adds to the supplied table instead of replacing it.
						SqlSelect.GetStringArray("select inkjet from lcs.inkjet_22", out var aValues);
						e.CodeTable.AddCodeTableItems(aValues, aValues);
						break;
					}
				case "inkjet_medium":
					e.CodeTable = GetCodeTableForInkJetMedium(e.ActualDS, e.ActualRow);
					break;
			}
		}

		private CodeTable GetCodeTableForInkJetMedium(Datastore ds, int row)
		{
			var result = new CodeTable();
			string sql = "select im.medium from lcs.inkjet_medium_22 im";
			// With an inkjet chosen, only media linked to it through relation 23120 are listed;
			// otherwise all media are listed. No rows leave the table empty.
			if ((ds.Columns.Contains("inkjet")) && (!ds.IsNull(row, "inkjet")))
			{
				sql += " left outer join lcs.vztahysubjektu vs on im.cislo_nonsubjektu  = vs.cislo_vztaz_subjektu left outer join lcs.inkjet_22 i on i.cislo_nonsubjektu  = vs.cislo_subjektu where vs.cislo_vztahu = 23120 and i.inkjet  =" + Format.ToSql(ds.GetItemString(row, "inkjet"));
			}
			sql += " order by im.medium";
			if (SqlSelect.GetStringArray(sql, out var aValues) > 0) result.AddCodeTableItems(aValues, aValues);
			return result;
		}

		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
			switch (e.RelationData.RelationColumnName)
			{
				case "rip":
					// A changed rip refreshes both the lineatura and the rozliseni lists.
					GlobalsIntern.LineaturaRefresh(e.ActualDs, e.ActualRow);
					GlobalsIntern.RozliseniRefresh(e.ActualDs, e.ActualRow);
					break;
			}
		}

		protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
		{
			base.RegisterItemChange(e);

			// Adds these items to the base registration so that their changes are reported to this
			// instance.
			e.AddItemNames(new StringArray { "rozliseni", "inkjet", "rip" });
		}

		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			base.ItemChangedAfter(e);

			switch (e.ActualItem)
			{
				case "rozliseni":
					GlobalsIntern.LineaturaRefresh(e.ActualDs, e.ActualRow);
					break;
				case "inkjet":
					// Handles only the first column whose name starts with inkjet_medium, because
					// of the break. Its value is nulled when the new list lacks it, and then the
					// dropdown is reapplied.
					foreach (DataColumn column in e.ActualDs.Columns)
					{
						if (column.ColumnName.StartsWith("inkjet_medium"))
						{
							var ce = new DataForm.CodeTableEventArgs();
							ce.ActualItem = column.ColumnName;
							ce.CodeTable = GetCodeTableForInkJetMedium(e.ActualDs, e.ActualRow);
							string value = e.ActualDs.GetItemString(e.ActualRow, column.ColumnName, string.Empty);
							if ((!String.IsNullOrEmpty(value)) && (!ce.CodeTable.Items.ContainsKey(value))) e.ActualDs.SetNull(e.ActualRow, column.ColumnName);
							e.ActualDs.Form.ApplyDDLB(ce);
							break;
						}
					}
					break;
			}
		}

	}
}
