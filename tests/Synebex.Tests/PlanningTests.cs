/*
 * Tests the planning calendar and the order planning functions against a seeded database.
 * Generated calendar days are checked through SQL, through the calendar form's printed month
 * summary and through PlanovaciKalInst.f_get_next_datetime called directly between Open and
 * Db.Close. The Planovani helper builds one shared scenario, two released orders with two workers
 * on calendar 70. The take-over, removal, finish and replan tests run on it in sequence, and each
 * step depends on the rows the previous one left.
 */
using System;
using Noris.Cyvelin.Synebex;
using Noris.Srv;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Scheduling: the planning calendar, taking over, finishing and replanning orders.</summary>
    public class PlanningTests
    {
        const string Kalendar = "insert into subjekty values (70,22043,22042,'K1','Kalendář 1'); insert into planovaci_kalendar values (70);";
        /// <summary>
        /// The shift times carry only a time of day; the 2000-01-01 date part is a placeholder the
        /// generator drops when it builds real days.
        /// </summary>
        const string Smena = " smena1_od=2000-01-01T06:00 smena1_do=2000-01-01T14:00";

        [Fact]
        public void Generuj_OneDayPerDay_ShiftsByWeek_HolidaysMarked_AndItsErrors()
        {
            using var h = new Host(Kalendar);
            // Two shifts starting with week 1, where shift 1 runs 06–14 and shift 2 runs 14–22.
            h.Start("run 22042 generuj 70 rok=2038 pocet_smen=2 prvni_tyden=1" + Smena + " smena2_od=2000-01-01T14:00 smena2_do=2000-01-01T22:00");
            // A non-leap year gives 365 day rows, of which 261 have code 'P' and 13 are marked as
            // holidays.
            Assert.Equal("365|261|13", h.Value("select count(*)||'|'||sum(kod='P')||'|'||sum(svatek='A') from ceatpd where kalendar=70"));
            // Day-of-week numbers run with Monday as 2 and Friday as 6; 23 and 26 April are
            // holidays, and 28 April is a plain Wednesday.
            Assert.Equal("23:A:6,26:A:2,28:N:4", h.Value("select group_concat(den||':'||svatek||':'||den_v_tydnu) from ceatpd where rok=2038 and mesic=4 and den in (23,26,28)"));
            // Shifts alternate by week: Monday 4 January starts at 14:00 and the Monday a week
            // later at 06:00.
            Assert.Equal("14:00,06:00", h.Value("select group_concat(substr(od,12,5)) from (select * from ceatpd where rok=2038 and mesic=1 and den in (4,11) order by den)"));
            // Non-working days ('N') carry no start time at all.
            Assert.Equal("", h.Value("select ifnull(max(od),'') from ceatpd where kod='N'"));
            // Each check stops generation: a year that already has rows, a missing second shift
            // when two are asked for, a missing end of shift 1, and a shift count outside the
            // offered values.
            Assert.Contains("CHYBA: Kalendář pro rok 2038 byl již jednou vygenerován!", h.Start("run 22042 generuj 70 rok=2038" + Smena));
            Assert.Contains("CHYBA: Není vyplněn začátek 2. směny.", h.Start("run 22042 generuj 70 rok=2039 pocet_smen=2" + Smena));
            Assert.Contains("CHYBA: Není vyplněn konec 1. směny.", h.Start("run 22042 generuj 70 rok=2039 smena1_od=2000-01-01T06:00"));
            Assert.Contains("CHYBA: Hodnota 3 parametru pocet_smen není v nabídce.", h.Start("run 22042 generuj 70 rok=2039 pocet_smen=3" + Smena));
        }

        [Fact]
        public void KalendarForm_ShowsTheMonth_MarksDaysAndSavesThem_AndWorkingTimeCountsShifts()
        {
            using var h = new Host(Kalendar);
            h.Start("run 22042 generuj 70 rok=2038" + Smena);
            // Day 15 April is set to non-working, holiday and a 07:00 start. Picking a May date
            // and pressing mesic_down comes back to April, so the second summary shows the unsaved
            // edit; save then writes it, and rok_up moves into 2039, which has no days, leaving
            // the calendar hidden.
            string output = h.Start("form 22042 70", "calendar 2038-04-15", "set pracovni N", "set svatek A", "set od 2000-01-01T07:00", "calendar 2038-05-15", "button mesic_down", "save", "button rok_up");
            Assert.Contains("KALENDÁŘ 2038-04: svátky 23,26; nepracovní 3,4,10,11,17,18,24,25", output);
            Assert.Contains("KALENDÁŘ 2038-04: svátky 15,23,26; nepracovní 3,4,10,11,15,17,18,24,25", output);
            Assert.EndsWith("KALENDÁŘ skrytý\n", output);
            Assert.Equal("N|A|07:00", h.Value("select kod||'|'||svatek||'|'||substr(od,12,5) from ceatpd where rok=2038 and mesic=4 and den=15"));
            // a day edited, then the month moved by its button: the edit is kept and the month follows the picked date
            Assert.Contains("KALENDÁŘ 2038-07:", h.Start("form 22042 70", "calendar 2038-06-15", "set pracovni N", "button mesic_up", "close"));
            Assert.Equal("N", h.Value("select kod from ceatpd where rok=2038 and mesic=6 and den=15"));

            h.Open();
            // Worked example with a single 06–14 shift: 22 April at 13:00 has 1 h left. The 23rd
            // is a holiday, the 24th and 25th are a weekend and the 26th a holiday, so the
            // remaining 2 h run from 06:00 on the 27th, ending at 08:00.
            Assert.Equal(new DateTime(2038, 4, 27, 8, 0, 0), PlanovaciKalInst.f_get_next_datetime(70, new DateTime(2038, 4, 22, 13, 0, 0), 3 * 3600));
            // With zero seconds the result is the next shift start: 14 April ends at 14:00 and 15
            // April was made non-working above, so it is the 16th at 06:00.
            Assert.Equal(new DateTime(2038, 4, 16, 6, 0, 0), PlanovaciKalInst.f_get_next_datetime(70, new DateTime(2038, 4, 14, 15, 0, 0), 0));
            // Only 1 h of shift is left in 2038 and 2039 was never generated, so the two hours
            // cannot be placed and null comes back.
            Assert.Null(PlanovaciKalInst.f_get_next_datetime(70, new DateTime(2038, 12, 31, 13, 0, 0), 2 * 3600));
            Db.Close();
        }

        /// <summary>Two orders "ve výrobě" on a planned workplace of stage PRE in PRAHA, workers PR1 (category 2) and PR2 on calendar 70 of 2038: the plan starts on its first working day.</summary>
        static Host Planovani()
        {
            var h = new Host(Kalendar + @"
insert into subjekty values (10,22269,22269,'PRE','Předtisk'),(15,41,41,'PRAHA','Praha'),(20,22015,22015,'P1','Příprava'),(30,22017,22017,'Z001','Zakázka 1'),
 (31,22017,22017,'Z002','Zakázka 2'),(40,22037,22037,'PR1','Jan Novák'),(41,22037,22037,'PR2','Petr Kos'),(50,22006,22019,'V1','Výrobek'),(5,50,12,'ACME','Ácme');
update zamestnanci set pobocka=15; insert into planovaci_skupina_22 (cislo_subjektu,poradi) values (10,10);
insert into pracoviste (cislo_subjektu,aktivni,skupina,poradi,planovani) values (20,'A',10,1,'A'); insert into produkt_hlavicka (cislo_subjektu,cislo_poradace,pocet_barev) values (50,22006,4);
insert into zakazky (cislo_subjektu,cislo_poradace,stav_zakazky,vyrobek,kategorie,zakaznik) values (30,22017,'10',50,1,5),(31,22017,'10',50,1,5);
insert into etapa_zakazky (zakazka,vyrobni_etapa,expozitura,poradi,kolo_etapy) values (30,10,15,10,1),(31,10,15,10,1);
insert into pracovnik (cislo_subjektu,zamestnanec,kalendar,kategorie,koeficient,skupina,planovaci_expozitura) values (40,1,70,2,1,1,15),(41,1,70,2,1,null,15);
insert into vztahysubjektu values (22951,10,15);");
            // Calendar 70 gets one 06–14 shift, so 1 January 2038 (a holiday) and the weekend push
            // the first working day to Monday 4 January.
            h.Start("run 22042 generuj 70 rok=2038" + Smena);
            // Each order gets its operations generated and is then released, in that order.
            foreach (var z in new[] { 30, 31 }) { h.Start("run 22017 GenerujPostup " + z); h.Start("run 22017 UvolnitDoVyroby " + z); }
            // delka_planu becomes cislo_subjektu - 28: 2 hours for order 30 and 3 hours for order
            // 31.
            h.Sql("update zakazky set delka_planu=cislo_subjektu-28");
            return h;
        }

        [Fact]
        public void Prevzeti_Ukonceni_Zaplanuj_TakeFinishAndReplanTheStage()
        {
            using var h = Planovani();
            // Take-over needs a planned worker, so it has to come after zaplanuj.
            Assert.Contains("Zakázka nemá vyplněna pracovníka pro zaplánování!", h.Start("run 22017 prevzeti 30"));
            h.Start("run 22017 zaplanuj 30");
            // Worker 40 is chosen, and the order starts at the first shift of the first working
            // day.
            Assert.Equal("Z:40:2038-01-04 06:00", h.Value("select stav_plan||':'||pracovnik||':'||substr(zac_plan,1,16) from zakazky where cislo_subjektu=30"));

            var before = DateTime.Now.AddSeconds(-1);
            h.Start("run 22017 prevzeti 30");
            // Taking over sets state P and the lock; the planned end is start plus the 2 h plan
            // length.
            Assert.Equal("P|A|2038-01-04 08:00", h.Value("select stav_plan||'|'||zamek||'|'||substr(konec_plan,1,16) from zakazky where cislo_subjektu=30"));
            // The open tracking row copies operation 1, worker 40, printer 5, stage round 1 and
            // the 2 h plan length.
            Assert.Equal("1|40|5|1|2", h.Value("select operace_postupu||'|'||pracovnik||'|'||tiskarna||'|'||kolo_etapy||'|'||cast(delka_planu as int) from sledovani_22 where datum_ukonceni is null"));
            Assert.True(DateTime.Parse(h.Value("select datum_prevzeti from sledovani_22")) >= before);
            Assert.Contains("Zakázka již byla převzata nebo ukončena!", h.Start("run 22017 prevzeti 30"));

            // Stage repetition 2 and the repair flag are set before removal so they show up in the
            // new tracking row; an extra row for order 31 takes record 2.
            h.Sql("update etapa_zakazky set opakovani=2, oprava='A' where zakazka=30; insert into sledovani_22 (operace_postupu,zakazka) values (2,31);");
            // The worker parameter offers worker records, and 1 is an employee number, not one of
            // them.
            Assert.Contains("CHYBA: Záznam 1 parametru pracovnik není v nabídce.", h.Start("run 22017 odebrani 30 pracovnik=1"));
            h.Start("run 22017 odebrani 30 pracovnik=41");
            // Removal hands the stage to worker 41: order 30 follows, and the new tracking record
            // 3 copies round 1, repetition 2 and repair 'A' from the stage.
            Assert.Equal("41|41|1|2|A", h.Value("select (select pracovnik from zakazky where cislo_subjektu=30)||'|'||pracovnik||'|'||kolo_etapy||'|'||opakovani||'|'||oprava from sledovani_22 where cislo_nonsubjektu=3"));

            // Finishing with odebrat=2 is refused as outside the offer, while odebrat=1 goes
            // through.
            Assert.Contains("CHYBA: Záznam 2 parametru odebrat není v nabídce.", h.Start("run 22017 ukonceni 30 pocet_bodu=5 odebrat=2"));
            h.Start("run 22017 ukonceni 30 pocet_bodu=5 odebrat=1");
            // Finishing closes the tracking row with 5 points and moves the order to state H.
            Assert.Equal("H|5", h.Value("select (select stav_plan from zakazky where cislo_subjektu=30)||'|'||pocet_bodu from sledovani_22 where datum_ukonceni is not null"));
            // Relation 23239 ties the removal record 3 back to the original take-over record 1.
            Assert.Equal("3|1", h.Value("select cislo_subjektu||'|'||cislo_vztaz_subjektu from vztahysubjektu where cislo_vztahu=23239"));
            Assert.Contains("Zakázka není převzata!", h.Start("run 22017 ukonceni 31"));

            h.Sql("update zakazky set delka_planu=null where cislo_subjektu=31");
            // An order without a plan length is unplanned, with state N, instead of being placed.
            Assert.Contains("Zakázka nemá nastavenu délku plánu a bude odplánována.", h.Start("run 22017 zaplanuj 31"));
            Assert.Equal("N", h.Value("select stav_plan from zakazky where cislo_subjektu=31"));
        }

        [Fact]
        public void OldAlgorithm_TheAllowanceKeepsTheWorkersNextOrderAfterTheEnd()
        {
            using var h = Planovani();
            // Only worker 40 is left, and the ripovani row adds a 1 h allowance for this product,
            // colour count and workplace. With state C on both orders, planning order 30 also
            // re-places order 31.
            h.Sql("delete from pracovnik where cislo_subjektu=41; insert into ripovani (vyrobek,pocet_barev,pracoviste,pridavek) values (22006,4,20,1); update zakazky set stav_plan='C';");
            h.Start("run 22017 zaplanuj 30");
            // Worked example: order 30 takes 2 h + 1 h allowance, 06:00–09:00; order 31 follows
            // the same worker right after, 3 h + 1 h, 09:00–13:00.
            Assert.Equal("30:06:00-09:00,31:09:00-13:00", h.Value("select group_concat(cislo_subjektu||':'||substr(zac_plan,12,5)||'-'||substr(konec_plan,12,5)) from zakazky"));
        }

        [Fact]
        public void NewAlgorithm_PlansByTheWorkersExperienceWithThePrinter()
        {
            using var h = Planovani();
            // Algorithm 'N' is switched on, and a tracking row dated today gives worker 41
            // experience with printer 5, the printer order 30 uses.
            h.Sql("insert into zakazky_config (cislo_poradace, planovaci_algoritmus) values (22017,'N');" +
                  "insert into sledovani_22 (pracovnik,tiskarna,zac_plan,vyloucit_z_planovani) values (41,5,date('now'),'N');");
            string output = h.Start("run 22017 zaplanuj 30");
            Assert.Contains("INFO: [Z001] Zaplánování zakázky 'Z001'.", output);
            Assert.Equal("Z|41", h.Value("select stav_plan||'|'||pracovnik from zakazky where cislo_subjektu=30"));
            h.Sql("delete from sledovani_22");
            // Once no tracking rows are left, no worker has printer experience within the 180-day
            // window and planning stops with that message.
            Assert.Contains("nemá za sledované období 180 dnů zkušenost žádný pracovník", h.Start("run 22017 zaplanuj 31"));
        }
    }
}
