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
 (22269, 'Výrobní etapa', 'vyrobni_etapa', 'A', 'Noris.Cyvelin.Synebex.VyrobniEtapaInst', null),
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
 (22918, 'Účetní provize Synebex', 'gat_dealer_provize_synebex', 'N', 'Noris.Cyvelin.Synebex.ProvizeSynebexInst', null),
 (22919, 'Výchozí struktury povrchu', 'vychozi_struktury_povrchu_22', 'N', 'Noris.Cyvelin.Synebex.VychoziStrukturyPovrchuInst', null);

insert into lcs.poradace values
 (50, 'Organizace', 12), (22147, 'Zákaznická čísla', 13), (39, 'Zaměstnanci', 39),
 (22016, 'Položky skladu', 22016), (22019, 'Stavy zakázek', 22020), (22022, 'Konfigurace zakázek', 22022), (22031, 'Zákazníci', 22031),
 (22034, 'Stroje', 22034), (22035, 'Plánovací kalendář', 22036), (22037, 'Pracovníci', 22037), (22038, 'Druhy dodání', 22038),
 (22039, 'Skupiny fakturace', 22039), (22229, 'Kontrolní listy', 22299), (22269, 'Výrobní etapy', 22269),
 (22032, 'Soutisk co', 22902), (22033, 'Soutisk kde', 22902);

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
 (22517, 'Organizace - zákaznická čísla', 12, 13, null);

insert into lcs.funkce values
 (22601, 12, 'create_zakaznika', 'Vytvořit zákazníka', 'Noris.Cyvelin.Synebex.CreateZakaznikaCwl', null),
 (22602, 12, 'ZakaznickaCisla', 'Zákaznická čísla', 'Noris.Cyvelin.Synebex.ZakaznickaCislaCwl', 'vstup,string');

insert into lcs.hlasky values
 ('GatSynebex000008', 'Organizace již má vytvořen záznam zákazníka.'),
 ('GatSynebex000023', 'Stroj může mít nejvýše 10 barev.');
