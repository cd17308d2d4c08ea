-- Bills of cash desk 1 for trying each payment and storno by hand.
INSERT INTO glava_dnevnih_racuna (sifra_blagajne, arhivski_racun, dnevni_racun, total, dbl_d) VALUES
    ('1', '00001001', '000101', 12.50, 0.00),
    ('1', '00001002', '000102', 48.20, 0.00),
    ('1', '00001003', '000103', 7.00, 0.00),
    ('1', '00001004', '000104', 25.00, 3.00),
    ('1', '00001005', '000105', 99.99, 0.00);

INSERT INTO dnevni_racuni (broj_racuna, sifra_cjenika) VALUES
    ('00001001', 'C1'), ('00001002', 'C1'), ('00001003', 'C1'), ('00001004', 'C1'), ('00001005', 'C1');
