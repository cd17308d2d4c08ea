-- Tables of the cash register's database that Ixletra reads and writes (uttp.XDb*).

CREATE TABLE glava_dnevnih_racuna (
    sifra_blagajne      VARCHAR(10)    NOT NULL,
    arhivski_racun      VARCHAR(20)    NOT NULL,
    dnevni_racun        VARCHAR(20)    NOT NULL DEFAULT '',
    opis_c              VARCHAR(100)   NOT NULL DEFAULT '',
    status_storna       VARCHAR(1)     NOT NULL DEFAULT '',
    total               DECIMAL(15,2)  NOT NULL DEFAULT 0,
    naziv_certifikata   VARCHAR(100)   NOT NULL DEFAULT '',
    dbl_d               DECIMAL(15,2)  NOT NULL DEFAULT 0,
    PRIMARY KEY (sifra_blagajne, arhivski_racun)
);

CREATE TABLE dnevni_racuni (
    broj_racuna         VARCHAR(20)    NOT NULL,
    sifra_cjenika       VARCHAR(10)    NOT NULL DEFAULT ''
);

CREATE TABLE saldo (
    sifra_mjesta_troska    VARCHAR(10)    NOT NULL DEFAULT '',
    izbor_ulaz_izlaz       VARCHAR(10)    NOT NULL DEFAULT '',
    datum_dokumenta        DATETIME       NULL,
    datum_knjizenja        DATETIME       NULL,
    broj_ulaza             VARCHAR(20)    NOT NULL DEFAULT '',
    sifra_vrste_dokumenta  VARCHAR(10)    NOT NULL DEFAULT '',
    sifra_nacina_placanja  VARCHAR(10)    NOT NULL DEFAULT '',
    sifra_vrste_poreza     VARCHAR(10)    NOT NULL DEFAULT '',
    tip_racuna             VARCHAR(10)    NOT NULL DEFAULT '',
    sifra_partnera         VARCHAR(10)    NOT NULL DEFAULT '',
    naziv_partnera         VARCHAR(100)   NOT NULL DEFAULT '',
    porezni_broj           VARCHAR(10)    NOT NULL DEFAULT '',
    mjesto                 VARCHAR(20)    NOT NULL DEFAULT '',
    broj_dostavnice        VARCHAR(40)    NOT NULL DEFAULT '',
    broj_fakture           VARCHAR(40)    NOT NULL DEFAULT '',
    broj_dokumenta_veza    VARCHAR(40)    NOT NULL DEFAULT '',
    napomena               VARCHAR(200)   NOT NULL DEFAULT '',
    text_jedan             VARCHAR(100)   NOT NULL DEFAULT '',
    text_dva               VARCHAR(100)   NOT NULL DEFAULT '',
    operater               VARCHAR(20)    NOT NULL DEFAULT '',
    duguje                 DECIMAL(15,2)  NOT NULL DEFAULT 0,
    potrazuje              DECIMAL(15,2)  NOT NULL DEFAULT 0,
    sifra_operatera        VARCHAR(10)    NOT NULL DEFAULT '',
    gateway_payment_id     VARCHAR(100)   NOT NULL DEFAULT '',
    pos_operation_id       VARCHAR(40)    NOT NULL DEFAULT '',
    status_knjizenja       BIT            NOT NULL DEFAULT 0
);
