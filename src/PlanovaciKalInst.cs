/*
 * Keeps a planning calendar form in step with the per-day rows of lcs.ceatpd for one month of this
 * calendar record, and offers helpers that step through working time. The cursor date
 * datum_kalendar_kurzor selects the month. NactiNovyMesic loads that month into ds_mesic, rebuilds
 * the day groups and repaints the calendar. UlozStaryMesic writes edited rows back through
 * separate record instances. When the month changes, through the year and month buttons or through
 * calendar paging, the old month is saved before the new one is loaded. Edits of the day fields on
 * the form are mirrored into the cursor day's row of ds_mesic.
 */
using System;
using System.Data;
using Noris.Srv;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Instance třídy "Třída externí vrstvy instance"
	/// </summary>
	public class PlanovaciKalInst : Noris.Srv.NrsInstance
	{
		#region Event handlers
		/// <summary>
		/// Current calendar day. Its year, together with the month passed to NactiNovyMesic,
		/// selects the rows loaded, and Day - 1 is used as the row index into ds_mesic, whose rows
		/// are ordered by den.
		/// </summary>
		private DateTime datum_kalendar_kurzor = DateTime.MinValue;
		/// <summary>
		/// Days of the loaded month whose "svatek" is "A"; given to the calendar control as its
		/// first group.
		/// </summary>
		private Noris.Srv.Int32Array Group1 = new Noris.Srv.Int32Array();
		/// <summary>
		/// Days of the loaded month whose "kod" is "N"; given to the calendar control as its second
		/// group.
		/// </summary>
		private Noris.Srv.Int32Array Group2 = new Noris.Srv.Int32Array();
		/// <summary>
		/// Rows of lcs.ceatpd for the loaded month, replaced on each NactiNovyMesic call; edits
		/// stay here until UlozStaryMesic writes them.
		/// </summary>
		private Noris.Srv.Datastore ds_mesic;
		/// <summary>
		/// With last_year, the month and year last handled by PlanovaciKalInst_CalendarGroups; both
		/// start at 0, so the first event reloads the month.
		/// </summary>
		private int last_month;
		private int last_year;
        /// <summary>
        /// True when the loaded month has at least one row; each write into ds_mesic checks it
        /// first.
        /// </summary>
        private bool existuje_kalendar = false;

        /// <summary>
        ///  Událost vyvolaná po načtení záznamu
        /// </summary>
        /// <param name="e">Parametry předané z jádra</param>
        protected override void RetrieveAfter(Noris.Srv.RetrieveEventArgs e)
		{
            // In a form, loads the month of the stored "kalendar" date and sets the year and month
            // selectors from it; a month with no rows hides the day fields.
            if (IsForm)
            {
                datum_kalendar_kurzor = Master.GetItemDateTime(0, "kalendar", DateTime.MinValue);
                if (NactiNovyMesic(datum_kalendar_kurzor.Month) == 0) VisibleCalendar(false);
                Master.SetItem(0, "rok", datum_kalendar_kurzor.Year);
                Master.SetItem(0, "mesic", datum_kalendar_kurzor.Month);
            }
            // Marks the values set while loading as unchanged, so opening a record doesn't count
            // as an edit.
            Master.AcceptChanges();
		}

        /// <summary>
        /// Událost vyvolaná probu před uložením záznamu
        /// </summary>
        /// <param name="ea">Parametry předané z jádra</param>
        protected override void UpdateBefore(Noris.Srv.UpdateEventArgs ea)
		{
			// Writes pending day edits of the shown month before the record itself is saved.
			if( IsForm )
				UlozStaryMesic(datum_kalendar_kurzor .Month);

		}

        /// <summary>
        /// Událost vyvolaná při inicializaci dynamické stránky 
        /// </summary>
        /// <param name="e">Parametry předané z jádra</param>
        public override void InitDynamicPage(Noris.Srv.InitDynamicPageEventArgs e)
		{
		    // Hooks the calendar paging event of the "MasterTable" control, which supplies the day
		    // groups.
		    ChildControls.Get<UI.DataForm>("MasterTable").CalendarGroups += PlanovaciKalInst_CalendarGroups;
		}

        /// <summary>
        /// Metoda pro nastavení viditelnosti 
        /// </summary>
        /// <param name="visible">true-viditelný, false-nevidtelný</param>
        private void VisibleCalendar(bool visible)
        {
            // Any exception while changing column visibility is swallowed, so showing or hiding
            // the day fields can't stop loading.
            try
            {
                if (IsForm)
                {
                    Master.Form.ColumnInvisible("kalendar", !visible);
                    Master.Form.ColumnInvisible("pracovni", !visible);
                    Master.Form.ColumnInvisible("svatek", !visible);
                    Master.Form.ColumnInvisible("od", !visible);
                    Master.Form.ColumnInvisible("do", !visible);

                    Master.Form.Refresh();
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Událost obsluhující načítání informací pro Dashboardový kalendář
        /// </summary>
        /// <param name="sender">odesilatel</param>
        /// <param name="e">data události</param>
        private void PlanovaciKalInst_CalendarGroups(object sender, UI.DataForm.CalendarGroupsEventArgs e)
		{
		    try
		    {
		        // Reloads only when the cursor is in another month or year than at the last event.
		        // The month being left is the cursor month shifted back by e.ChangedMonth: a
		        // cursor in month 3 with ChangedMonth 1 gives prev_month 2, so month 2's edits are
		        // saved before month 3 is loaded.
		        if (datum_kalendar_kurzor.Year != last_year || datum_kalendar_kurzor.Month != last_month)
		        {
		            var dt = datum_kalendar_kurzor;
		            var now_month = datum_kalendar_kurzor.Month;
		            dt = dt.AddMonths(e.ChangedMonth*-1);
		            var prev_month = dt.Month;
		            last_month = now_month;
		            last_year = datum_kalendar_kurzor.Year;
		            UlozStaryMesic(prev_month);
		            NactiNovyMesic(now_month);
		        }

		        // Hands the current groups to the control so it can mark the days.
		        e.Group1 = Group1;
		        e.Group2 = Group2;

		        // Copies the cursor day's row into the day fields of the form.
		        if (existuje_kalendar)
		        {
		            Master.SetItem(0, "pracovni", ds_mesic.GetItemString(datum_kalendar_kurzor.Day - 1, "kod"));
		            Master.SetItem(0, "svatek", ds_mesic.GetItemString(datum_kalendar_kurzor.Day - 1, "svatek"));
		            Master.SetItem(0, "od", ds_mesic.GetItem<DateTime?>(datum_kalendar_kurzor.Day - 1, "od"));
		            Master.SetItem(0, "do", ds_mesic.GetItem<DateTime?>(datum_kalendar_kurzor.Day - 1, "do"));
		        }

		        // For a stored record, accepting the changes keeps the copied day values from
		        // marking it as edited.
		        if (RecordNumber > 0 && Master.HasChanges())
		            Master.AcceptChanges();
		    }
		    catch (ObjectDisposedException)
		    {
		        //nepocita se pri pokusu zavirani okna
		    }
		   
		}

        protected override void ItemButtonClicked(Noris.Srv.ItemButtonClickedEventArgs e)
        {
            // Records whether the record had unsaved edits before the click, so that at the end
            // only changes made by this handler are accepted.
            var zmeneno = Master.HasChanges();
            // An empty year or month falls back to today's.
            var rok = Master.GetItemInt32(0, "rok", Globals.GetDate().Year);
            var mesic = Master.GetItemInt32(0, "mesic", Globals.GetDate().Month);
            switch (e.ActualItem)
            {
                case "rok_up":
                case "rok_down":
                    if (e.ActualItem.Equals("rok_down")) rok--; else rok++;
                    Master.SetItem(0, "rok", rok);
                    break;
                // Stepping back from month 1 wraps to 12 of the previous year; mesic_up wraps 12
                // to 1 of the next year.
                case "mesic_down":
                    switch (mesic)
                    {
                        case 1:
                            mesic = 12;
                            Master.SetItem(0, "mesic", mesic);
                            rok--;
                            Master.SetItem(0, "rok", rok);
                            break;
                        default:
                            mesic--;
                            Master.SetItem(0, "mesic", mesic);
                            break;
                    }
                    break;
                case "mesic_up":

                    switch (mesic)
                    {
                        case 12:
                            mesic = 1;
                            rok++;
                            Master.SetItem(0, "mesic", mesic);
                            Master.SetItem(0, "rok", rok);
                            break;
                        default:
                            mesic++;
                            Master.SetItem(0, "mesic", mesic);
                            break;
                    }
                    break;
            }
            // Saves the edits of the month being left, before the cursor moves away from it.
            UlozStaryMesic(datum_kalendar_kurzor.Month);
            // Keeps the cursor day when the new month has it, otherwise day 1; for example day 31
            // moving to a 30-day month becomes day 1.
            datum_kalendar_kurzor = new DateTime(rok, mesic, datum_kalendar_kurzor.Day <= DateTime.DaysInMonth(rok, mesic) ? datum_kalendar_kurzor.Day : 1);
            var mesic_count = NactiNovyMesic(datum_kalendar_kurzor.Month);

            if (RecordNumber > 0)
            {
                // A stored record is set unchanged when the new month has no rows, or when it was
                // clean before the click, so paging alone doesn't leave it dirty.
                if (mesic_count == 0 || Master.HasChanges() && !zmeneno)
                    Master.AcceptChanges();
            }
        }

        #endregion Event handlers

        #region Helper methods

        private void UlozStaryMesic(int mesic_stary)
        {
            // Nothing is written unless a month is loaded and it has edits.
            if (ds_mesic != null && ds_mesic.HasChanges())
            {
                try
                {

                    // Writes all rows in one transaction: SetComplete is reached only after every
                    // row is updated, End runs in every case, and an exception is reported through
                    // Message.Error.
                    Noris.Srv.DbTransaction.Current.Begin();

                    int cislo_kal;
                    var pocetradku = ds_mesic.Rows.Count;
                    for (var i = 0; i < pocetradku; i++)
                    {
                        // Each row carries its own record number in "cislo_subjektu"; that record
                        // is retrieved, its four day fields are overwritten from the row, and it
                        // is updated.
                        cislo_kal = ds_mesic.GetItemInt32(i, "cislo_subjektu");
                        using (INrsInstance inst = GetInstance(22036))
                        {
                            inst.Retrieve(cislo_kal);
                            inst.Master.SetItem(0, "kod", ds_mesic.GetItemString(i, "kod"));
                            inst.Master.SetItem(0, "svatek", ds_mesic.GetItemString(i, "svatek"));
                            inst.Master.SetItem(0, "od", ds_mesic.GetItem<DateTime?>(i, "od"));
                            inst.Master.SetItem(0, "do", ds_mesic.GetItem<DateTime?>(i, "do"));
                            inst.Update();
                        }

                    }
                    // Clears the rows' change state so the same edits are not written twice.
                    ds_mesic.AcceptChanges();
                    Noris.Srv.DbTransaction.Current.SetComplete();
                }
                catch (Exception e)
                {
                    Message.Error(e.Message);
                }
                finally
                {
                    Noris.Srv.DbTransaction.Current.End();
                }
            }
        }

        protected override void ResetAfter(Noris.Srv.ResetEventArgs e)
        {
            // New records start with the day fields hidden and the selectors on today's month and
            // year; the Contains checks skip columns the table lacks.
            if (IsForm)
            {
                VisibleCalendar(false);
            }

            var dnes = Globals.GetDate();
            if (Master.Columns.Contains("mesic")) Master.SetItem(0, "mesic", dnes.Month);
            if (Master.Columns.Contains("rok")) Master.SetItem(0, "rok", dnes.Year);
        }

        private int NactiNovyMesic(int mesic_novy)
        {
            int den;
            string pracovni_den, svatek;
            // The year comes from the cursor, the month from the parameter and the calendar from
            // this record's number; ordering by den makes row i day i + 1 when every day has a
            // row.
            string sqlkal = "select * from lcs.ceatpd where rok =" + Format.ToSql(datum_kalendar_kurzor.Year)
                                + " and mesic =" + Format.ToSql(mesic_novy)
                                + " and kalendar = " + Format.ToSql(RecordNumber)
                                + " order by den";

            ds_mesic = VD.VD.SqlSelect_CreateDatastore(sqlkal);
            int count_mesic = ds_mesic.Retrieve();
            // samez is true when rows appear where there were none, or vanish where there were
            // some, so visibility is switched only on such a change.
            bool samez = existuje_kalendar ^ !(count_mesic == 0);
            existuje_kalendar = count_mesic > 0;
            // Both groups are rebuilt from scratch, and each day is added once.
            Group1 = new Int32Array();
            Group2 = new Int32Array();
            for (int i = 0; i < count_mesic; i++)
            {
                pracovni_den = ds_mesic.GetItemString(i, "kod", "");
                den = ds_mesic.GetItemInt32(i, "den", 0);
                if (pracovni_den == "N")
                {
                    Group2.AddWhenNotExists(den);
                }
            }
            for (int i = 0; i < count_mesic; i++)
            {
                svatek = ds_mesic.GetItemString(i, "svatek", "");
                den = ds_mesic.GetItemInt32(i, "den", 0);
                if (svatek == "A")
                {
                    Group1.AddWhenNotExists(den);
                }
            }



            // Visibility follows the new state only when samez says it changed.
            if (samez)
                VisibleCalendar(existuje_kalendar);
            if (existuje_kalendar)
            {
                // The form's "kalendar" moves to the cursor only when the month has rows.
                Master.SetItem(0, "kalendar", datum_kalendar_kurzor);
            }
            // Repaints the calendar with the new groups; the returned row count is 0 when the
            // month has no data.
            Form.RefreshCalendar(Master.TableName, "kalendar", 0, Group1, Group2, PageId);
            return count_mesic;
        }

        protected override void ItemChangedAfter(Noris.Srv.ItemChangedEventArgs e)
		{
			switch( e.ActualItem )
			{
				case "kalendar":
					// Picking a date moves the cursor and the selectors; the month itself is
					// reloaded by PlanovaciKalInst_CalendarGroups when it sees a new month or
					// year.
					datum_kalendar_kurzor = (DateTime)e.NewDbValue;
                    Master.SetItem(0, "rok", datum_kalendar_kurzor.Year);
                    Master.SetItem(0, "mesic", datum_kalendar_kurzor.Month);
					break;
				case "svatek":
					// "A" marks the cursor day as a holiday and "N" clears it, in both ds_mesic
					// and Group1, and then repaints; other values change nothing.
					string s = Master.GetItemString (0, "svatek");
					if( s == "A")
					{
						if( existuje_kalendar ) ds_mesic.SetItem(datum_kalendar_kurzor.Day - 1, "svatek", "A");
						Group1.AddWhenNotExists(datum_kalendar_kurzor.Day);
						Form.RefreshCalendar(Master.TableName, "kalendar", 0, Group1, Group2);
					}
					if( s == "N" )
					{
						if( existuje_kalendar ) ds_mesic.SetItem(datum_kalendar_kurzor.Day - 1, "svatek", "N");
						Group1.RemoveValue(datum_kalendar_kurzor.Day);
						Form.RefreshCalendar(Master.TableName, "kalendar", 0, Group1, Group2);
					}
					break;
				case "pracovni":
					// "pracovni" is stored in the row's "kod": "N" adds the day to Group2 and "P"
					// removes it; other values change nothing.
					string p = Master.GetItemString (0, "pracovni", String.Empty);
					if(p == "N")
					{
						if(existuje_kalendar ) ds_mesic.SetItem(datum_kalendar_kurzor.Day - 1, "kod", p);
						Group2.AddWhenNotExists(datum_kalendar_kurzor.Day);
						Form.RefreshCalendar(Master.TableName, "kalendar", 0, Group1, Group2);
					}
					if(p == "P")
					{
						if(existuje_kalendar ) ds_mesic.SetItem(datum_kalendar_kurzor.Day - 1, "kod", p);
						Group2.RemoveValue(datum_kalendar_kurzor.Day);
						Form.RefreshCalendar(Master.TableName, "kalendar", 0, Group1, Group2);
					}
					break;
				case "od":
					// Working hours go only into the cursor day's row; the calendar isn't
					// repainted.
					if( existuje_kalendar ) ds_mesic.SetItem(datum_kalendar_kurzor.Day - 1, "od", Master.GetItem<DateTime?>(0, "od"));
				  break;
				case "do":
					if( existuje_kalendar ) ds_mesic.SetItem(datum_kalendar_kurzor.Day - 1, "do", Master.GetItem<DateTime?>(0, "do"));
				  break;
			}
		}



        /// <summary>
        /// Days are compared as den + mesic*100 + rok*10000, so larger numbers are later days. The
        /// result is split back by dividing by 10000 for the year and by 100 for the month; the
        /// remainder is the day.
        /// </summary>
        private static DateTime? f_get_next_workday(int kalendar, DateTime datum)
        {

            int rok = datum.Year, mesic = datum.Month, den = datum.Day;
            var snums = den + mesic * 100 + rok * 10000;

            string sql1 = @"SELECT min(den + mesic*100 +rok*10000) FROM lcs.ceatpd WHERE kalendar =" + Format.ToSql(kalendar) + " AND kod ='P' and svatek = 'N' AND (den + mesic*100 +rok*10000) >" + Format.ToSql(snums);
            int vysledek = SqlSelect.GetInt32(sql1, 0);
            // The query yields 0 when no later working day exists, which is returned as null.
            if (vysledek == 0) //response pro null
                return null;

            rok = vysledek / 10000;
            vysledek -= rok * 10000;
            mesic = vysledek / 100;
            den = vysledek - mesic * 100;

            return new DateTime(rok, mesic, den);
        }

        /// <summary>
        /// Mirror of f_get_next_workday: takes the largest encoded working day before the given
        /// date, and null when there is none.
        /// </summary>
        private DateTime? f_get_previous_workday(long kalendar, DateTime datum)
        {

            int rok = datum.Year, mesic = datum.Month, den = datum.Day;
            long vysledek = 0;

            long snums = den + mesic * 100 + rok * 10000;

            vysledek = SqlSelect.GetInt64("SELECT max(den + mesic*100 +rok*10000) FROM lcs.ceatpd WHERE kalendar =" + Format.ToSql(kalendar) + " AND kod ='P' and svatek = 'N' AND (den + mesic*100 +rok*10000) <(" + snums.ToString() + ")", 0L);
            if (vysledek == 0) //response pro null
                return null;

            rok = Convert.ToInt32(vysledek / 10000);
            vysledek -= rok * 10000;
            mesic = Convert.ToInt32(vysledek / 100);
            den = (int)(vysledek - mesic * 100);

            return new DateTime(rok, mesic, den);
        }

        /// <summary>
        /// A day is working only if its row has kod "P" and svatek "N"; a day with no row is not
        /// working.
        /// </summary>
        private static Boolean IsWorkingDay(long kalendar, DateTime datum)
        {
            DataRow result = VD.VD.SqlSelect_RetrieveDataRow("SELECT top 1 kod,svatek FROM lcs.ceatpd WHERE kalendar =" + Format.ToSql(kalendar) + " AND den = " + Format.ToSql(datum.Day)
                        + " AND mesic =" + Format.ToSql(datum.Month) + " AND rok=" + Format.ToSql(datum.Year));

            return (result != null && result["kod"].Equals("P") && result["svatek"].Equals("N"));
        }

        /// <summary>
        /// Adds interval seconds of working time to vychozi and returns null when the calendar runs
        /// out of working days. A start at or after the day's end, or on a non-working day, moves
        /// to the start of the next working day; a start before the day's start moves to that
        /// start.
        /// </summary>
        public static DateTime? f_get_next_datetime(int kalendar, DateTime vychozi, double interval)
        {
            TimeSpan od = TimeSpan.Zero, do_ = TimeSpan.Zero;

            double zbyvajici_interval = interval;

            TimeSpan time = vychozi.TimeOfDay;
            DateTime datum = vychozi.Date;

            f_get_od_do(kalendar, datum, ref od, ref do_);
            //kontrola, jestli je datum pracovni, pokud neni pracovni, pak dosadime nasledujici pracovni den, kde zacina pracovni doba
            if (time.CompareTo(do_) >= 0 || !IsWorkingDay(kalendar, datum))
            {
                DateTime? dt = f_get_next_workday(kalendar, datum);

                if (!dt.HasValue)
                    return null;
                else
                    datum = dt.Value;

                f_get_od_do(kalendar, datum, ref od, ref do_);
                time = od;
            }
            else //pokud je dny, pak
            {
                if (time < od) //kontrola, jestli je v pracovni dobe, pokud nezacina od zacatka
                    time = od;
            }

            //zacinam pocitadlo pracovnich dni a hodin
            do
            {
                // Seconds left in the current working day; zero or less, as when od and do are
                // both midnight, ends with null.
                double pracovni_interval = do_.Subtract(time).TotalSeconds; //vypocetni pracovni interval (do_-od)
                if (pracovni_interval <= 0) return null;
                // For example, with od 8:00, do 16:00, a start at 14:00 and interval 10800: 7200 s
                // fit today, 3600 remain, the next working day starts at 8:00 and the result is
                // 9:00.
                if (pracovni_interval >= zbyvajici_interval) //zjistim, jestli časový úsech musi počítat i příští den
                {
                    //pokud ne, pak pracuji v rozmezi od prvniho do pracovni koncoveho casu a prictu operaci
                    time = time.Add(TimeSpan.FromSeconds(zbyvajici_interval));
                    zbyvajici_interval = 0;
                }
                else
                {
                    //pokud ano, pak interval=interval-pracovni_interval a predam do dalsiho dne
                    zbyvajici_interval -= pracovni_interval;
                    //najdu dny dalsi pracovni den
                    DateTime? dt = f_get_next_workday(kalendar, datum);

                    if (!dt.HasValue)
                        return null;
                    else
                        datum = dt.Value;
                    f_get_od_do(kalendar, datum, ref od, ref do_);
                    time = od;
                }

            } while (zbyvajici_interval > 0);
            // Built from hours, minutes and seconds, so fractions of a second are dropped.
            return new DateTime(datum.Year, datum.Month, datum.Day, time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Backward mirror of f_get_next_datetime: subtracts interval seconds of working time,
        /// moving to the end of earlier working days; an interval of 0 gives null.
        /// </summary>
        private DateTime? f_get_previous_datetime(long kalendar, DateTime vychozi, long interval)
        {
            long pracovni_interval, zbyvajici_interval;

            TimeSpan od = TimeSpan.MinValue, do_ = TimeSpan.MinValue;

            zbyvajici_interval = interval;

            if (zbyvajici_interval == 0) return null;

            TimeSpan time = vychozi.TimeOfDay;
            DateTime datum = vychozi.Date;

            f_get_od_do(kalendar, datum, ref od, ref do_);
            // A start before the day's start, or on a non-working day, moves to the end of the
            // previous working day; a start after the day's end is clipped to that end.
            int diff = TimeSpan.Compare(time, od);
            //kontrola, jestli je datum pracovni, pokud neni pracovni, pak dosadime predchazejici pracovni den, kde konci pracovni doba
            if (diff == -1 || !IsWorkingDay(kalendar, datum))
            {
                DateTime? dt = f_get_previous_workday(kalendar, datum);
                if (!dt.HasValue)
                    return null;
                datum = dt.Value;
                f_get_od_do(kalendar, datum, ref od, ref do_);

                time = do_;

            }
            else if (TimeSpan.Compare(time, do_) == 1)//pokud je dny, pak
            {
                time = do_; //predpolozim, zacinam na konci pracovni doby
            }

            //zacinam pocitadlo pracovnich dni a hodin
            do
            {
                // Working seconds between the day's start and the current time; exactly 0 ends
                // with null.
                pracovni_interval = (long)time.Subtract(od).TotalSeconds;
                if (pracovni_interval == 0) return null;
                if (pracovni_interval >= zbyvajici_interval) //zjistim, jestli časový úsech musi počítat i nasledujici den
                {
                    //pokud ne, pak pracuji v rozmezi od prvniho do pracovni koncoveho casu a prictu operaci
                    time = time.Subtract(TimeSpan.FromSeconds(zbyvajici_interval));
                    zbyvajici_interval = 0;
                }
                else
                {
                    //pokud ano, pak interval=interval-pracovni_interval a predam do dalsiho dne
                    zbyvajici_interval -= pracovni_interval;
                    //najdu dny dalsi pracovni den
                    DateTime? dt = f_get_previous_workday(kalendar, datum);
                    if (!dt.HasValue)
                        return null;
                    datum = dt.Value;
                    f_get_od_do(kalendar, datum, ref od, ref do_);
                    time = do_;
                }

            } while (zbyvajici_interval > 0);
            return new DateTime(datum.Year, datum.Month, datum.Day, time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Reads the od and do of the day's row and keeps only their time of day; a missing row
        /// gives zero for both.
        /// </summary>
        private static void f_get_od_do(long kalendar, DateTime datum, ref TimeSpan time_od, ref TimeSpan time_do)
        {
            DataRow result = VD.VD.SqlSelect_RetrieveDataRow("SELECT top 1 od, do FROM lcs.ceatpd WHERE kalendar=" + Format.ToSql(kalendar) + " AND den = " + Format.ToSql(datum.Day)
                        + " AND mesic =" + Format.ToSql(datum.Month) + " AND rok=" + Format.ToSql(datum.Year));
            if (result != null)
            {
                var datum_od = Noris.Srv.Datastore.GetItemDateTime(result, "od", DateTime.MinValue);
                var datum_do = Noris.Srv.Datastore.GetItemDateTime(result, "do", DateTime.MinValue);

                time_od = datum_od.TimeOfDay;
                time_do = datum_do.TimeOfDay;

            }
            else
            {
                time_od = TimeSpan.Zero;
                time_do = TimeSpan.Zero;
            }
        }
        #endregion
    }
}
