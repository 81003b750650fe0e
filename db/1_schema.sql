-- The lcs.* tables the module reads and writes (the columns it uses only), SQLite; the ERP's numeric(19,6) is real here.
-- Record numbers: subjects in lcs.subjekty (cislo_subjektu), nonsubjects in their table (cislo_nonsubjektu).

-- platform: subjects, folders and relations
create table lcs.subjekty (cislo_subjektu integer primary key autoincrement, cislo_poradace int, cislo_tridy int, reference_subjektu varchar(40), nazev_subjektu varchar(200));
create table lcs.poradace (cislo_poradace integer primary key, nazev varchar(100), cislo_tridy int);
create table lcs.vztahysubjektu (cislo_vztahu int, cislo_subjektu int, cislo_vztaz_subjektu int);
create table lcs.objektsubjekt (cislo_vztahu int, cislo_dokladu int, cislo_objektu int, cislo_subjektu int);
create table lcs.organizace (cislo_subjektu integer primary key, nazev_subjektu varchar(200), faktor_splatno_zav int, faktor_splatno_poh int, zeme int, stav varchar(10));
create table lcs.organizace_vlastni (zeme int);
create table lcs.uda_organizace (cislo_subjektu integer primary key, splatnost_nastaveni char(1));
create table lcs.filters (cislo_nonsubjektu integer primary key autoincrement, cislo_filtru int generated always as (cislo_nonsubjektu) virtual, nazev varchar(100), cislo_tridy int, podminka varchar(4000));
create table lcs.externi_soubor (cislo_subjektu integer primary key, nazev_souboru varchar(255), obsah blob);
create table lcs.zamestnanci (cislo_subjektu integer primary key, login_id varchar(60), exchange_address varchar(100), utvar int, pobocka int, je_zamestnanec char(1));
create table lcs.template (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), cislo_tridy int, typ char(1));

-- module: orders' configuration, customers, states
create table lcs.zakazky_config (cislo_nonsubjektu integer primary key autoincrement, cislo_poradace int,
  poradac_faktur int, poradac_faktur_v_mene int, poradac_predfaktur int, poradac_zaloh_faktur int, poradac_faktur_duflex int,
  archiv_predkalkulace int, poradac_predkalkulaci int, archiv_zakazky int, adresar_pro_dtp_archiv varchar(255), adresar_pro_xml_rip varchar(255), dms_mnozstvi int, dms_duflex int,
  tolerance_predkalkulace real, historie_pro_plan int, planovaci_algoritmus char(1), polozka_pro_min_cenu int, polozka_pro_dopravne int, dph_pro_slevu int, ucet_pro_slevu int, utvar_pro_slevu int);
create table lcs.zakaznik (cislo_nonsubjektu integer primary key autoincrement, organizace int, dobropisovat_slevy char(1), archivace char(1),
  avizovat_dopravu char(1), dtp char(1), nazev_dtp varchar(60), tiskova_tabulka char(1), tiskova_tabulka_format varchar(10), tiskova_tabulka_pocet int,
  priloha_dodacich_listu int, priloha_faktur_vydanych int, pdf_dodaci_list int, pdf_dodaci_list_nazev varchar(100), pdf_faktura_vydana int, pdf_faktura_vydana_nazev varchar(100),
  sleva real, kontrola_spolecne_fakturace char(1), mez_pro_fakturaci_dopravy real, minimalni_cena_zakazky real, skonto_fce int);
create table lcs.stav_zakazky (cislo_nonsubjektu integer primary key autoincrement, zakazka int, pracoviste int, stav varchar(2), datum datetime, zamestnanec int);

-- module: stock items, delivery, workers, machines, production
create table lcs.polozky_hlavicka (cislo_subjektu integer primary key, plati_do datetime, druh char(1), fakturovat char(1), plocha char(1), souctovat char(1),
  je_soucet char(1), k_expedici char(1), merna_jednotka int, jednotka varchar(10), stav char(1), cena_merna real, cena_kusova real,
  mzdova_slozka int, kontrola char(1), skupina_fakturace int, podminka_pausalu int, dph int, kontace int, merna_hmotnost real,
  cena_rozvrhovani real, datum_ceny datetime, obdobi int, koeficient real);
create table lcs.dodani (cislo_subjektu integer primary key, obj_dopravu char(1), fakturovat_dopravu char(1));
create table lcs.pracovnik (cislo_subjektu integer primary key, zamestnanec int, kontrolor char(1), kalendar int, kategorie int, koeficient real, skupina int,
  planovaci_expozitura int, mistr int);
create table lcs.pstroje (cislo_subjektu integer primary key, pocet_barev int, tiskarna int);
create table lcs.ripovani (cislo_nonsubjektu integer primary key autoincrement, vyrobek int, pocet_barev int, pracoviste int, pridavek real);
create table lcs.skupiny_fakt (cislo_subjektu integer primary key, soucet_na_fakture char(1));
create table lcs.provize (cislo_nonsubjektu integer primary key autoincrement, organizace int, skupina_zbozi int, provize real);
create table lcs.ceatpd (cislo_subjektu integer primary key, kalendar int, rok int, mesic int, den int, den_v_tydnu int, kod char(1), svatek char(1), od datetime, "do" datetime);
create table lcs.planovaci_kalendar (cislo_subjektu integer primary key);
create table lcs.kontrolni_list_22 (cislo_nonsubjektu integer primary key autoincrement, operace_postupu int, kontrola int, zamestnanec int, kontrolor char(1), datum_potvrzeni datetime);
create table lcs.planovaci_skupina_22 (cislo_subjektu integer primary key, poradi int, kontace int);

-- module: code lists without handlers of their own
create table lcs.prilohy (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.soutisk_znacky (cislo_subjektu integer primary key, nazev varchar(100), tasky char(1), pytle char(1), pytle_prelep char(1), pasy char(1), etikety char(1), vlna char(1));
create table lcs.vzorce (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.tabulkove_zkraceni_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), stroj int, raportni_delka real, zkraceni real);
create table lcs.mindot_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), mindot real);
create table lcs.vystupni_zarizeni_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.lineatura_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), lineatura real);
create table lcs.pcenik (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.barva_22 (cislo_subjektu integer primary key, nazev varchar(100));
create table lcs.orez_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), cislo_poradace int, reference_subjektu varchar(40));
create table lcs.cesty (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.typ_listy (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.utvar_vyrobni_etapy (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), expozitura int, vyrobni_etapa int, utvar int);
create table lcs.polozky_ceniku (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.predkalkulace_config (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.rozliseni_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), rozliseni int);
create table lcs.typ_desky (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100));
create table lcs.inkjet_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), inkjet varchar(60));
create table lcs.inkjet_medium_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), medium varchar(60));
create table lcs.provize_synebex (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), duflex char(1), zamestnanec int, kalendar int,
  castka real, snizeny_podil real, datum_uhrady datetime);
create view lcs.gat_dealer_provize_synebex as select * from provize_synebex where ifnull(duflex,'N')='N';
create view lcs.gat_dealer_provize_duflex as select * from provize_synebex where duflex='A';
create table lcs.vychozi_struktury_povrchu_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), parametry_stroje int, struktura_plochy int, struktura_hrany int);
create table lcs.struktura_povrchu_22 (cislo_subjektu integer primary key, nazev varchar(100), vystupni_zarizeni int);
create table lcs.struktura_plochy_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), struktura_povrchu int);
create table lcs.struktura_hrany_22 (cislo_nonsubjektu integer primary key autoincrement, nazev varchar(100), struktura_povrchu int);

-- orders through production
-- positions 3 (datum_prijeti) and 22 (zakaznik) are read by position (OdvedeniOperaceInst)
create table lcs.zakazky (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), datum_prijeti datetime, nazev_subjektu varchar(200),
  stav_zakazky varchar(2), aktualni_operace int, stav_plan char(1), zac_plan datetime, konec_plan datetime, delka_planu real, datum_etapa datetime,
  leader int, pracovnik int, zamek char(1), dodaci_list int, utvar_vynosu int, sleva real, predkalkulace int, kontrola_evidence char(1),
  vyrobek int, c_objednavky varchar(40), zakaznik int, fakturovat_na int, stocky_do int, zpusob_dodani int, fakturovat_dopravu char(1), stav_fakturace varchar(2),
  datum_fak datetime, datum_exp datetime, expedoval int, hmotnost real, tisk_dodak char(1), typ_uhrady varchar(10), dtp char(1), c_tisku varchar(40),
  kategorie int, tiskarna int,
  vyrabet_pocet_1 int, cislo_stocku_1 varchar(40), vyrabet_pocet_2 int, cislo_stocku_2 varchar(40), vyrabet_pocet_3 int, cislo_stocku_3 varchar(40), vyrabet_pocet_4 int, cislo_stocku_4 varchar(40), vyrabet_pocet_5 int, cislo_stocku_5 varchar(40), vyrabet_pocet_6 int, cislo_stocku_6 varchar(40), vyrabet_pocet_7 int, cislo_stocku_7 varchar(40), vyrabet_pocet_8 int, cislo_stocku_8 varchar(40), vyrabet_pocet_9 int, cislo_stocku_9 varchar(40), vyrabet_pocet_10 int, cislo_stocku_10 varchar(40),
  webflex_id varchar(40), stav_korektury char(1), kolo_korektury int, webflex_ukoncen char(1));
create table lcs.etapa_zakazky (cislo_nonsubjektu integer primary key autoincrement, zakazka int, vyrobni_etapa int, expozitura int, utvar int, poradi int,
  termin_etapy datetime, datum_ukonceni datetime, kolo_etapy int, oprava char(1), pocet_oprav int, opakovani int);
create table lcs.operace_postupu (cislo_nonsubjektu integer primary key autoincrement, reference varchar(40), nazev varchar(200), zakazka int, etapa int, operace int,
  expozitura int, vyrobni_etapa int, poradi int, datum_zahajeni datetime, zahajil int, rucni_modifikace char(1), tisk int default 0);
create table lcs.pracoviste (cislo_subjektu integer primary key, aktivni char(1), skupina int, poradi int, filtr int, koncovy_typ char(1), planovani char(1), obj_dopravy char(1));
create table lcs.sledovani_22 (cislo_nonsubjektu integer primary key autoincrement, operace_postupu int, zakazka int, pracovnik int, tiskarna int, datum_prevzeti datetime,
  datum_ukonceni datetime, datum_etapa datetime, kategorie int, delka_planu real, zac_plan datetime, konec_plan datetime, opakovani int, kolo_etapy int,
  oprava char(1), pocet_bodu int, vyloucit_z_planovani char(1) default 'N');
create table lcs.uda_expozitura_vlastni (cislo_subjektu integer primary key, planovaci_expozitura int);
create table lcs.kontrola_operace_22 (cislo_subjektu integer primary key, reference_subjektu varchar(40), nazev_subjektu varchar(200),
  potvrzuje_operator char(1), potvrzuje_kontrolor char(1), podminka_kontroly int);
-- positions 0 (zakazka), 6 (polozka), 12 (mnozstvi), 38 (pocet) and 40 (oprava) are read by position (OdvedeniOperaceInst)
create table lcs.evidence (zakazka int, datum datetime, zamestnanec int, operace_postupu int, pracoviste int, separace int, polozka int,
  sirka real, delka real, jednotka varchar(10), plocha char(1), souctovat char(1), mnozstvi real, je_soucet char(1),
  cena_merna_kalk real, cena_kusova_kalk real, cena_kalk real, cena_var real, cena_jednotkova real,
  zamek_ceny char(1), vyuc_fak char(1), vyuc_mzdy char(1), mzdova_slozka int, fakturovat char(1), expedice char(1), kolo_etapy int, opakovani int,
  fakturacni_podminka int, merna_hmotnost real, poznamka varchar(255), cislo_nonsubjektu integer primary key autoincrement,
  faktura int, datum_fakturace datetime, mzdovy_doklad int, datum_mzdy datetime, pocet_bodu real, koeficient real, kategorie int,
  pocet real, utvar int, oprava char(1));
create table lcs.faktura_vydana_hlavicka (cislo_subjektu integer primary key, cislo_poradace int, organizace int, datum_porizeni datetime, datum_splatnosti datetime,
  castka_zaklad real, castka_celkem real, datum_duzp datetime, switch_mena char(1), kod_meny varchar(3), datum_kurzu datetime, obchodni_pripad int,
  typ_uhrady varchar(10), cislo_ban_spoj_vlastni_pp int, cislo_penal_fce int, dodaci_podminky int, stav varchar(2) default '0', zbyva_uhradit real,
  zbyva_uhradit_mena real, castka_skonto real, castka_skonto_mena real, typ_skonta char(1));
create table lcs.faktura_vydana_polozka (cislo_objektu integer primary key autoincrement, cislo_subjektu int, nazev varchar(200), obchodni_pripad int,
  pocet real, cena_jedn real, cena_jedn_mena real, cena_zaklad real, kod_dph varchar(10), sazba_dph real, cena_celkem real,
  kontace int, utvar int, netto real, cislo_radky int);
create table lcs.mzdove_slozky (cislo_nonsubjektu integer primary key autoincrement, zamestnanec int, kalendar int, cms int, koruny real);

-- work recording and pricing
create table lcs.org_odberatel (organizace int, kod_meny varchar(3));
create table lcs.kontaktni_osoby (cislo_subjektu integer primary key, cislo_organizace int, e_mail varchar(100));
create table lcs.subjekt_hledspec (cislo_subjektu int, cislo_selected int);
create table lcs.produkt_hlavicka (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), nazev_subjektu varchar(200), pocet_barev int, datum datetime,
  material varchar(60), soutisk_co varchar(100), soutisk_kde varchar(100), soutisk_co_2 varchar(100), soutisk_kde_2 varchar(100), montaz varchar(60), krabice char(1), kod_typ varchar(20), kod varchar(40),
  zakaznik int, tiskarna int, stroj int, parametry_stroje int, krivka varchar(60), krivka_fcal varchar(60), rastr int, rozliseni real, simulace int, rip int, rucni_rip char(1), vystupni_zarizeni int,
  webflex_template int, tabulka_proof int, tabulka_pdf int, polymer_1 int, polymer_2 int, polymer_3 int, zkraceni_1 real, zkraceni_2 real, zkraceni_3 real, typ_zkr_1 varchar(40), typ_zkr_2 varchar(40),
  rozmer_1 real, rozmer_2 real, rozmer_3 real, raportni_delka real, raportni_delka_pozadovana real, mindot real, poznamka varchar(2000), c_tisku varchar(40), plast varchar(40),
  separace_1 int, sep_barva_1 int, nazev_barvy_1 varchar(100), uhel_separace_1 real, lineatura_1 real, struktura_plochy_1 int, struktura_hrany_1 int, rastr_1 int, zak_oznaceni_1 varchar(40), orez_1 varchar(40), parametry_orezu_1 varchar(60), cislo_stocku_1 varchar(40),
  separace_2 int, sep_barva_2 int, nazev_barvy_2 varchar(100), uhel_separace_2 real, lineatura_2 real, struktura_plochy_2 int, struktura_hrany_2 int, rastr_2 int, zak_oznaceni_2 varchar(40), orez_2 varchar(40), parametry_orezu_2 varchar(60), cislo_stocku_2 varchar(40),
  separace_3 int, sep_barva_3 int, nazev_barvy_3 varchar(100), uhel_separace_3 real, lineatura_3 real, struktura_plochy_3 int, struktura_hrany_3 int, rastr_3 int, zak_oznaceni_3 varchar(40), orez_3 varchar(40), parametry_orezu_3 varchar(60), cislo_stocku_3 varchar(40),
  separace_4 int, sep_barva_4 int, nazev_barvy_4 varchar(100), uhel_separace_4 real, lineatura_4 real, struktura_plochy_4 int, struktura_hrany_4 int, rastr_4 int, zak_oznaceni_4 varchar(40), orez_4 varchar(40), parametry_orezu_4 varchar(60), cislo_stocku_4 varchar(40),
  separace_5 int, sep_barva_5 int, nazev_barvy_5 varchar(100), uhel_separace_5 real, lineatura_5 real, struktura_plochy_5 int, struktura_hrany_5 int, rastr_5 int, zak_oznaceni_5 varchar(40), orez_5 varchar(40), parametry_orezu_5 varchar(60), cislo_stocku_5 varchar(40),
  separace_6 int, sep_barva_6 int, nazev_barvy_6 varchar(100), uhel_separace_6 real, lineatura_6 real, struktura_plochy_6 int, struktura_hrany_6 int, rastr_6 int, zak_oznaceni_6 varchar(40), orez_6 varchar(40), parametry_orezu_6 varchar(60), cislo_stocku_6 varchar(40),
  separace_7 int, sep_barva_7 int, nazev_barvy_7 varchar(100), uhel_separace_7 real, lineatura_7 real, struktura_plochy_7 int, struktura_hrany_7 int, rastr_7 int, zak_oznaceni_7 varchar(40), orez_7 varchar(40), parametry_orezu_7 varchar(60), cislo_stocku_7 varchar(40),
  separace_8 int, sep_barva_8 int, nazev_barvy_8 varchar(100), uhel_separace_8 real, lineatura_8 real, struktura_plochy_8 int, struktura_hrany_8 int, rastr_8 int, zak_oznaceni_8 varchar(40), orez_8 varchar(40), parametry_orezu_8 varchar(60), cislo_stocku_8 varchar(40),
  separace_9 int, sep_barva_9 int, nazev_barvy_9 varchar(100), uhel_separace_9 real, lineatura_9 real, struktura_plochy_9 int, struktura_hrany_9 int, rastr_9 int, zak_oznaceni_9 varchar(40), orez_9 varchar(40), parametry_orezu_9 varchar(60), cislo_stocku_9 varchar(40),
  separace_10 int, sep_barva_10 int, nazev_barvy_10 varchar(100), uhel_separace_10 real, lineatura_10 real, struktura_plochy_10 int, struktura_hrany_10 int, rastr_10 int, zak_oznaceni_10 varchar(40), orez_10 varchar(40), parametry_orezu_10 varchar(60), cislo_stocku_10 varchar(40));
create table lcs.produkt_polozka (cislo_objektu integer primary key autoincrement, cislo_subjektu int, cislo_radky int, pracoviste int, text int, popis varchar(2000));
create table lcs.separace_22 (cislo_nonsubjektu integer primary key autoincrement, barva int, nazev_barvy varchar(100), uhel_separace real, lineatura real, struktura_plochy int, struktura_hrany int,
  rastr int, zak_oznaceni varchar(40), orez varchar(40), orez_vlevo real, orez_vpravo real, orez_nahore real, orez_dole real);
create table lcs.zakazkovy_cenik_hlavicka_22 (cislo_subjektu integer primary key, zakaznik int, polozka int, jednotka varchar(10));
create table lcs.zakazkovy_cenik_polozka_22 (cislo_objektu integer primary key autoincrement, cislo_subjektu int, cislo_radky int, podminka int,
  cena_merna real, cena_kusova real, datum_nove_ceny datetime, nova_cena_merna real, nova_cena_kusova real);
create table lcs.predkalkulace_hlavicka (cislo_subjektu integer primary key, zakaznik int, kod_meny varchar(3), tiskarna int, predano int, predano_kdy datetime,
  predano_jak char(1), objednavka varchar(40), datum datetime, datum_ceny datetime, sleva real, pocet_barev int, pocet_uzitku int,
  nabid_vec varchar(255), nabid_text varchar(2000), stav_fakturace varchar(2), cena_celk real);
create table lcs.predkalkulace_polozka (cislo_objektu integer primary key autoincrement, cislo_subjektu int, pracoviste int, polozka int, podminka int,
  sirka real, delka real, mnozstvi real, pocet real, jednotka varchar(10),
  plocha char(1), souctovat char(1), je_soucet char(1), cena_merna_kalk real, cena_kusova_kalk real, cena_merna real,
  cena_kusova real, cena real);

-- shipping, invoicing and documents
create table lcs.dodaci_list (cislo_subjektu integer primary key);
create table lcs.kody_dph (cislo_subjektu integer primary key, kod_dph varchar(10));
create table lcs.sazby_dph (kod_dph varchar(10), platnost_od datetime, sazba_dph real);
create table lcs.kurzovy_listek (datum_listku datetime, kod_kurzu varchar(4), kod_meny varchar(3), pocet_meny int, kurz real);
create table lcs.saldo (cislo_subjektu integer primary key, organizace int, pocetkc real, pocetmeny real, pz varchar(40), kod_meny varchar(3), cislo_uctu int);
create table lcs.interni_doklad_hlavicka (cislo_subjektu integer primary key, datum_pripadu datetime, poznamka varchar(255), stav char(1));
create table lcs.interni_doklad_polozka (cislo_objektu integer primary key autoincrement, cislo_subjektu int, cislo_organizace int, castka real,
  castka_mena real, castka_celkem_mena real, parovaci_znak varchar(40), kod_meny varchar(3), cislo_ucet int, strana char(1),
  skupina int, datum_pripadu datetime, obchodni_pripad int, cislo_utvar int);
create table lcs.noris_implicit_functions_params (parametry_funkci int, kategorie_nebo_uzivatel char(1), kategorie int, params_function_number int, trida int,
  trida_nebo_poradac char(1), poradac int);
create table lcs.noris_functions_params (cislo_nonsubjektu integer primary key autoincrement, parametry varchar(1000));

-- costing and accounting
create table lcs.karty (cislo_subjektu integer primary key, merna_jednotka int);
create table lcs.prepocet_mj (jednotka_z int, jednotka_na int, karta int, koeficient real);
create table lcs.sk_hlavicka (cislo_subjektu integer primary key, druh_sk_pohyb int, datum datetime);
create table lcs.sk_polozka (cislo_objektu integer primary key autoincrement, cislo_subjektu int, typ char(1), stav char(1), pocet real,
  cena_evid_jedn real, jednotka int, zdroj int);
create table lcs.obdobi (cislo_obdobi integer primary key, druh varchar(20), od datetime, "do" datetime);
create table lcs.objekt_ucetnipohyb (cislo_subjektu int, cislo_objektu int, pripad datetime, obchodni_pripad int, pocetkc real, utvar int, ucet int, strana char(1));
create table lcs.cenik (cislo_subjektu integer primary key, zbozi int, utvar int);
create table lcs.zbozi (cislo_subjektu integer primary key, utvar1 int);

-- product and prepress
create table lcs.artwork (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), nazev_subjektu varchar(200), datum datetime,
  stav char(1), prijal int, schvalil int, datum_schvaleni datetime, vyradil int, datum_vyrazeni datetime);
create table lcs.produkt_artwork_polozka (cislo_objektu integer primary key autoincrement, cislo_subjektu int, cislo_radky int, pracoviste int, text int, popis varchar(2000));
create table lcs.parametry_stroje_22 (cislo_nonsubjektu integer primary key autoincrement, stroj int, stav char(1), struktura_plochy int, struktura_hrany int,
  orez varchar(40), orez_vlevo real, orez_vpravo real, orez_nahore real, orez_dole real, pouzit_tabulkove_zkraceni char(1), polymer1 int, zkraceni real, zkraceni_biefebi real, rozliseni real, lineatura real);
create table lcs.uhel_separace_22 (cislo_nonsubjektu integer primary key autoincrement, uhel real, vychozi_uhel char(1));
create table lcs.simulace_22 (cislo_nonsubjektu integer primary key autoincrement, stav char(1), datum_vytvoreni_profilu datetime, polymer1 int, mindot real, mindot_proof real,
  rozliseni real, lineatura real, inkjet varchar(60), inkjet_medium varchar(60), rip int);
create table lcs.rastr_22 (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), nazev_subjektu varchar(200), mindot real);
create table lcs.template_22 (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), nazev_subjektu varchar(200));
create table lcs.proof_table_22 (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), nazev_subjektu varchar(200));
create table lcs.tabulka_pdf_22 (cislo_subjektu integer primary key, cislo_poradace int, reference_subjektu varchar(40), nazev_subjektu varchar(200));
create table lcs.pomocny_text (cislo_subjektu integer primary key, text varchar(2000), poznamka varchar(2000));
create table lcs.inet_konfig (kod varchar(60) primary key, url varchar(1000));
