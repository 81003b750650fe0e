-- The module's registration in the ERP repository: classes (table, instance type), folders,
-- static relations (column -> class) and dynamic ones, functions (action -> cowley type, parameters), message texts.
create table lcs.tridy (cislo_tridy integer primary key, nazev varchar(100), tabulka varchar(60), subjektova char(1), instance varchar(200), polozky varchar(60));
create table lcs.vztahy (cislo_vztahu integer primary key, nazev varchar(100), trida_z int, trida_do int, sloupec varchar(60));
create table lcs.funkce (cislo_funkce integer primary key, cislo_tridy int, akce varchar(60), nazev varchar(100), typ varchar(200), parametry varchar(400));
create table lcs.hlasky (kod varchar(20) primary key, text varchar(400));
create table lcs.rozsireni (druh char(1), cislo int, typ varchar(200)); -- T class extender, F function extender, P print feature of a class
create table lcs.editstyly (nazev varchar(60), kod varchar(10), text varchar(100));
create table lcs.formulare (sablona varchar(200), datastore varchar(60), poradi int, sloupce varchar(1000));

insert into lcs.tridy values
 (12, 'Organizace', 'organizace', 'A', null, null),
 (13, 'Obecný subjekt', null, 'A', null, null),
 (20, 'Šablona', 'template', 'N', null, null),
 (39, 'Zaměstnanec', 'zamestnanci', 'A', null, null),
 (41, 'Expozitura', null, 'A', null, null),
 (65, 'Faktura vydaná', 'faktura_vydana_hlavicka', 'A', 'Noris.LCS.Invoice.InvoiceDocumentInst, Noris.Stubs', 'faktura_vydana_polozka'),
 (70, 'Dobropis vydaný', 'faktura_vydana_hlavicka', 'A', 'Noris.LCS.Invoice.CreditNoteOutInst, Noris.Stubs', 'faktura_vydana_polozka'),
 (483, 'Mzdová složka', 'mzdove_slozky', 'N', null, null),
 (575, 'Filtr', 'filters', 'N', null, null),
 (22015, 'Operace (pracoviště)', 'pracoviste', 'A', 'Noris.Cyvelin.Synebex.OperaceInst', null),
 (22017, 'Zakázky', 'zakazky', 'A', 'Noris.Cyvelin.Synebex.ZakazkyInst', null),
 (22295, 'Etapa zakázky', 'etapa_zakazky', 'N', 'Noris.Cyvelin.Synebex.EtapaZakazkyInst', null),
 (22296, 'Operace postupu', 'operace_postupu', 'N', 'Noris.Cyvelin.Synebex.OperacePostupuInst', null),
 (22298, 'Kontrola operace', 'kontrola_operace_22', 'A', 'Noris.Cyvelin.Synebex.KontrolaOperaceInst', null),
 (22302, 'Sledování', 'sledovani_22', 'N', null, null),
 (22016, 'Položka skladu', 'polozky_hlavicka', 'A', 'Noris.Cyvelin.Synebex.PolozkyInst', null),
 (22020, 'Stav zakázky', 'stav_zakazky', 'N', 'Noris.Cyvelin.Synebex.StavZakazkyInst', null),
 (22022, 'Konfigurace zakázek', 'zakazky_config', 'N', 'Noris.Cyvelin.Synebex.ZakazkyConfigInst', null),
 (22031, 'Zákazník', 'zakaznik', 'N', 'Noris.Cyvelin.Synebex.ZakaznikInst', null),
 (22034, 'Stroj', 'pstroje', 'A', 'Noris.Cyvelin.Synebex.PstrojeInst', null),
 (22036, 'Den plánovacího kalendáře', 'ceatpd', 'N', 'Noris.Cyvelin.Synebex.CeatpdInst', null),
 (22037, 'Pracovník', 'pracovnik', 'A', 'Noris.Cyvelin.Synebex.PracovnikInst', null),
 (22038, 'Druh dodání', 'dodani', 'A', 'Noris.Cyvelin.Synebex.DodaniInst', null),
 (22039, 'Skupina fakturace', 'skupiny_fakt', 'A', 'Noris.Cyvelin.Synebex.SkupinyFaktInst', null),
 (22040, 'Provize', 'provize', 'N', 'Noris.Cyvelin.Synebex.ProvizeInst', null),
 (22041, 'Ripování', 'ripovani', 'N', 'Noris.Cyvelin.Synebex.RipovaniInst', null),
 (22269, 'Výrobní etapa', 'planovaci_skupina_22', 'A', 'Noris.Cyvelin.Synebex.VyrobniEtapaInst', null),
 (22299, 'Kontrolní list', 'kontrolni_list_22', 'N', 'Noris.Cyvelin.Synebex.KontrolniListInst', null),
 (22279, 'Barva', 'barva_22', 'N', 'Noris.Cyvelin.Synebex.BarvaInst', null),
 (22326, 'Útvar výrobní etapy', 'utvar_vyrobni_etapy', 'N', 'Noris.Cyvelin.Synebex.UtvarVyrobniEtapyInst', null),
 (22411, 'Struktura povrchu', 'struktura_povrchu_22', 'N', 'Noris.Cyvelin.Synebex.StrukturaPovrchuInst', null),
 (22640, 'Struktura plochy', 'struktura_plochy_22', 'N', 'Noris.Cyvelin.Synebex.StrukturaPlochyInst', null),
 (22641, 'Struktura hrany', 'struktura_hrany_22', 'N', 'Noris.Cyvelin.Synebex.StrukturaHranyInst', null),
 (22901, 'Přílohy', 'prilohy', 'N', 'Noris.Cyvelin.Synebex.PrilohyInst', null),
 (22902, 'Soutiskové značky', 'soutisk_znacky', 'A', 'Noris.Cyvelin.Synebex.SoutiskZnackyInst', null),
 (22903, 'Vzorce', 'vzorce', 'N', 'Noris.Cyvelin.Synebex.VzorceInst', null),
 (22904, 'Tabulkové zkrácení', 'tabulkove_zkraceni_22', 'N', 'Noris.Cyvelin.Synebex.TabulkoveZkraceniInst', null),
 (22905, 'Minimální bod', 'mindot_22', 'N', 'Noris.Cyvelin.Synebex.MinDotInst', null),
 (22906, 'Výstupní zařízení', 'vystupni_zarizeni_22', 'N', 'Noris.Cyvelin.Synebex.VystupniZarizeniInst', null),
 (22907, 'Lineatura', 'lineatura_22', 'N', 'Noris.Cyvelin.Synebex.LineaturaInst', null),
 (22908, 'Ceník tisku', 'pcenik', 'N', 'Noris.Cyvelin.Synebex.PcenikInst', null),
 (22909, 'Ořez', 'orez_22', 'N', 'Noris.Cyvelin.Synebex.OrezInst', null),
 (22910, 'Cesty', 'cesty', 'N', 'Noris.Cyvelin.Synebex.CestyInst', null),
 (22911, 'Typ lišty', 'typ_listy', 'N', 'Noris.Cyvelin.Synebex.TypListyInst', null),
 (22912, 'Ceník', 'polozky_ceniku', 'N', 'Noris.Cyvelin.Synebex.PolozkyCenikuInst', null),
 (22913, 'Konfigurace obsahu předkalkulace', 'predkalkulace_config', 'N', 'Noris.Cyvelin.Synebex.PredkalkulaceConfigInst', null),
 (22914, 'Rozlišení', 'rozliseni_22', 'N', 'Noris.Cyvelin.Synebex.RozliseniInst', null),
 (22915, 'Typ desky', 'typ_desky', 'N', 'Noris.Cyvelin.Synebex.TypDeskyInst', null),
 (22916, 'Inkjet', 'inkjet_22', 'N', 'Noris.Cyvelin.Synebex.InkjetInst', null),
 (22917, 'Inkjet médium', 'inkjet_medium_22', 'N', 'Noris.Cyvelin.Synebex.InkjetMediumInst', null),
 (22918, 'Účetní provize Synebex', 'provize_synebex', 'N', 'Noris.Cyvelin.Synebex.ProvizeSynebexInst', null),
 (22919, 'Výchozí struktury povrchu', 'vychozi_struktury_povrchu_22', 'N', 'Noris.Cyvelin.Synebex.VychoziStrukturyPovrchuInst', null);

insert into lcs.poradace values
 (50, 'Organizace', 12), (22147, 'Zákaznická čísla', 13), (39, 'Zaměstnanci', 39),
 (22016, 'Položky skladu', 22016), (22019, 'Stavy zakázek', 22020), (22022, 'Konfigurace zakázek', 22022), (22031, 'Zákazníci', 22031),
 (22034, 'Stroje', 22034), (22035, 'Plánovací kalendář', 22036), (22037, 'Pracovníci', 22037), (22038, 'Druhy dodání', 22038),
 (22039, 'Skupiny fakturace', 22039), (22229, 'Kontrolní listy', 22299), (22269, 'Výrobní etapy', 22269),
 (22032, 'Soutisk co', 22902), (22033, 'Soutisk kde', 22902),
 (41, 'Expozitury', 41), (65, 'Faktury vydané', 65), (70, 'Dobropisy vydané', 70), (483, 'Mzdové složky', 483), (22015, 'Operace', 22015),
 (22017, 'Zakázky', 22017), (22222, 'Etapy zakázek', 22295), (22224, 'Operace postupu', 22296), (22303, 'Kontroly operací', 22298), (22230, 'Sledování', 22302);

insert into lcs.vztahy values
 (22501, 'Zákazník - organizace', 22031, 12, 'organizace'),
 (22502, 'Zákazník - PDF dodacího listu', 22031, 20, 'pdf_dodaci_list'),
 (22503, 'Zákazník - PDF faktury vydané', 22031, 20, 'pdf_faktura_vydana'),
 (22504, 'Zákazník - příloha dodacích listů', 22031, 20, 'priloha_dodacich_listu'),
 (22505, 'Zákazník - příloha faktur vydaných', 22031, 20, 'priloha_faktur_vydanych'),
 (22506, 'Stav zakázky - zaměstnanec', 22020, 39, 'zamestnanec'),
 (22507, 'Pracovník - zaměstnanec', 22037, 39, 'zamestnanec'),
 (22508, 'Provize - organizace', 22040, 12, 'organizace'),
 (22509, 'Kontrolní list - zaměstnanec', 22299, 39, 'zamestnanec'),
 (22517, 'Organizace - zákaznická čísla', 12, 13, null),
 (22932, 'Zakázka - aktuální operace', 22017, 22296, 'aktualni_operace'),
 (22924, 'Etapa zakázky - zakázka', 22295, 22017, 'zakazka'),
 (22925, 'Etapa zakázky - výrobní etapa', 22295, 22269, 'vyrobni_etapa'),
 (22923, 'Etapa zakázky - expozitura', 22295, 41, 'expozitura'),
 (22929, 'Operace - výrobní etapa', 22015, 22269, 'skupina'),
 (22930, 'Operace postupu - operace', 22296, 22015, 'operace'),
 (22931, 'Operace postupu - etapa', 22296, 22295, 'etapa'),
 (22933, 'Kontrola operace - podmínka', 22298, 575, 'podminka_kontroly'),
 (22934, 'Kontrolní list - kontrola', 22299, 22298, 'kontrola'),
 (22935, 'Kontrolní list - operace postupu', 22299, 22296, 'operace_postupu'),
 (22938, 'Kontrola - operace', 22298, 22015, null),
 (22939, 'Dobropis - organizace', 70, 12, 'organizace'),
 (22940, 'Mzdová složka - zaměstnanec', 483, 39, 'zamestnanec');

insert into lcs.funkce values
 (22601, 12, 'create_zakaznika', 'Vytvořit zákazníka', 'Noris.Cyvelin.Synebex.CreateZakaznikaCwl', null),
 (22602, 12, 'ZakaznickaCisla', 'Zákaznická čísla', 'Noris.Cyvelin.Synebex.ZakaznickaCislaCwl', 'vstup,string'),
 (22003, 22017, 'posli_dal', 'Pošli dál', 'Noris.Cyvelin.Synebex.PosliDalCwl', null),
 (22332, 22017, 'vratit_zpet', 'Vrátit zpět', 'Noris.Cyvelin.Synebex.PosliDalCwl', null),
 (22734, 22017, 'OpakujEtapu', 'Opakovat etapu', 'Noris.Cyvelin.Synebex.PosliDalCwl', 'oprava_na_naklady,string'),
 (22717, 22017, 'GenerujPostup', 'Generovat postup', 'Noris.Cyvelin.Synebex.GenerujPostupCwl', null),
 (22719, 22017, 'UvolnitDoVyroby', 'Uvolnit do výroby', 'Noris.Cyvelin.Synebex.UvolnitDoVyrobyCwl', null),
 (22733, 22017, 'VratitNaPrijem', 'Vrátit na příjem', 'Noris.Cyvelin.Synebex.VratitNaPrijemCwl', null),
 (22721, 22017, 'PozastaveniZakazky', 'Pozastavit zakázku', 'Noris.Cyvelin.Synebex.PozastaveniZakazkyCwl', null),
 (22742, 22296, 'kontrolni_list', 'Kontrolní list', 'Noris.Cyvelin.Synebex.KontrolniListCwl', null),
 (22743, 22017, 'KontrolniList', 'Kontrolní list', 'Noris.Cyvelin.Synebex.KontrolniListZakazkaCwl', null),
 (22744, 22017, 'TechnologickyPostup', 'Technologický postup', 'Noris.Cyvelin.Synebex.TechnologickyPostupCwl', null),
 (22745, 22015, 'PodminkaGenerovani', 'Podmínka generování', 'Noris.Cyvelin.Synebex.PodminkaGenerovaniCwl', null),
 (22746, 22298, 'PodminkaGenerovani', 'Podmínka kontroly', 'Noris.Cyvelin.Synebex.PodminkaGenerovaniCwl', null),
 (22747, 22016, 'PodminkaGenerovani', 'Podmínka paušálu', 'Noris.Cyvelin.Synebex.PodminkaGenerovaniCwl', null),
 (22748, 22017, 'DownloadDodacihoListu', 'PDF dodacího listu', 'Noris.Cyvelin.Synebex.DownloadDodacihoListuCwl', null),
 (22749, 22017, 'DownloadFaktury', 'PDF faktury', 'Noris.Cyvelin.Synebex.DownloadFakturyCwl', null),
 (22750, 483, 'dealer_premie', 'Dealerské prémie', 'Noris.Cyvelin.Synebex.DealerPremieCwl', null),
 (22751, 483, 'duflex_premie', 'Duflex prémie', 'Noris.Cyvelin.Synebex.DuflexPremieCwl', null),
 (22752, 65, 'dobropis_slevy', 'Dobropisování slev', 'Noris.Cyvelin.Synebex.DobropisovaniSlevCwl', null);

insert into lcs.rozsireni values ('P', 22017, 'Noris.Cyvelin.Synebex.PrintRecordFtr');

insert into lcs.editstyly values ('typ_kontroly_22', 'N', 'Operátor'), ('typ_kontroly_22', 'A', 'Kontrolor'), ('typ_kontroly_22', 'Z', 'Zrušeno');

insert into lcs.formulare values
 ('/app/cyvelin/synebex/forms/w_technologicky_postup', 'hlavicka', 0, 'zakazka,int'),
 ('/app/cyvelin/synebex/forms/w_technologicky_postup', 'myDataForm', 1, null),
 ('/app/cyvelin/synebex/forms/w_kontrolni_list', 'myDataForm', 0, null);

insert into lcs.hlasky values
 ('GatSynebex000008', 'Organizace již má vytvořen záznam zákazníka.'),
 ('GatSynebex000023', 'Stroj může mít nejvýše 10 barev.'),
 ('GatPCB000018', 'Vytvořen filtr %0.'),
 ('GatPCB000019', 'Filtr %0 nahrazen filtrem %1.'),
 ('GatPCB000020', 'Podmínka změněna z "%0" na "%1".'),
 ('MnBrwHome', 'Domů');
