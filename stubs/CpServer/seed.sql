-- Stand-in for the CP server: the seed of a new database (run once, when the database file is
-- missing). Declared column types give the query type bytes: TEXT string, INTEGER int, REAL float,
-- DATE date, BOOLEAN bool. Dates are stored as 'yyyy-MM-dd' text.

CREATE TABLE users (
    name     TEXT PRIMARY KEY,
    password TEXT NOT NULL
);
INSERT INTO users VALUES ('worker', 'secret');

CREATE TABLE plants (
    pltno         TEXT PRIMARY KEY,
    pltnme        TEXT,
    genus         TEXT,
    mobile_active BOOLEAN
);
INSERT INTO plants VALUES
    ('P100', 'Hosta Patriot',          'Hosta',      1),
    ('P200', 'Heuchera Palace Purple', 'Heuchera',   1),
    ('P300', 'Lavender Hidcote',       'Lavandula',  1),
    ('P400', 'Boxwood Green Velvet',   'Buxus',      1),
    ('P900', 'Fern Autumn Brilliance', 'Dryopteris', 0);

CREATE TABLE productiontypes (
    productiontype TEXT PRIMARY KEY,
    description    TEXT,
    mobile_active  BOOLEAN
);
INSERT INTO productiontypes VALUES
    ('CT', 'Container',   1),
    ('PL', 'Plug tray',   1),
    ('FG', 'Field grown', 0);

CREATE TABLE trxcategories (
    trxcategory TEXT PRIMARY KEY,
    description TEXT
);
INSERT INTO trxcategories VALUES
    ('CNT', 'Counted'),
    ('SPR', 'Spring ready'),
    ('HLD', 'On hold');

CREATE TABLE ireasons (
    reason TEXT PRIMARY KEY,
    name   TEXT
);
INSERT INTO ireasons VALUES
    ('N', 'New Inventory'),
    ('D', 'Dead plants'),
    ('W', 'Weather damage'),
    ('P', 'Pest damage'),
    ('C', 'Count correction');

CREATE TABLE locsegs (
    locseg TEXT PRIMARY KEY,
    name   TEXT
);
INSERT INTO locsegs VALUES
    ('A', 'North benches'),
    ('B', 'South benches'),
    ('C', 'Outdoor rows');

CREATE TABLE locations (
    source  TEXT PRIMARY KEY,
    sourced TEXT,
    sourcem TEXT,
    title   TEXT
);
INSERT INTO locations VALUES
    ('GH1', 'GH1-01', 'MAIN', 'Greenhouse 1'),
    ('GH2', 'GH2-01', 'MAIN', 'Greenhouse 2'),
    ('FLD', 'FLD-N',  'MAIN', 'Field North');

CREATE TABLE products (
    product   TEXT PRIMARY KEY,
    pltno     TEXT REFERENCES plants (pltno),
    proddesc  TEXT,
    size      TEXT,
    type      TEXT,
    grade     TEXT,
    sizename  TEXT,
    typename  TEXT,
    gradename TEXT,
    upc       TEXT
);
INSERT INTO products VALUES
    ('P100-1G-A', 'P100', 'Hosta Patriot 1 gal',            '1G', 'CT', 'A', '1 Gallon',  'Container', 'Grade A', '081234100011'),
    ('P100-3G-A', 'P100', 'Hosta Patriot 3 gal',            '3G', 'CT', 'A', '3 Gallon',  'Container', 'Grade A', '081234100035'),
    ('P200-1G-A', 'P200', 'Heuchera Palace Purple 1 gal',   '1G', 'CT', 'A', '1 Gallon',  'Container', 'Grade A', '081234200019'),
    ('P200-QT-B', 'P200', 'Heuchera Palace Purple quart',   'QT', 'CT', 'B', 'Quart',     'Container', 'Grade B', '081234200026'),
    ('P300-72-A', 'P300', 'Lavender Hidcote 72-cell plug',  '72', 'PL', 'A', '72 cell',   'Plug tray', 'Grade A', ''),
    ('P300-1G-A', 'P300', 'Lavender Hidcote 1 gal',         '1G', 'CT', 'A', '1 Gallon',  'Container', 'Grade A', '081234300016'),
    ('P400-3G-A', 'P400', 'Boxwood Green Velvet 3 gal',     '3G', 'CT', 'A', '3 Gallon',  'Container', 'Grade A', '081234400037'),
    ('P400-5G-B', 'P400', 'Boxwood Green Velvet 5 gal',     '5G', 'CT', 'B', '5 Gallon',  'Container', 'Grade B', '081234400051');

-- The stock of each location: one row per track id.
CREATE TABLE stock (
    trackid        TEXT PRIMARY KEY,
    source         TEXT REFERENCES locations (source),
    product        TEXT REFERENCES products (product),
    pltno          TEXT REFERENCES plants (pltno),
    productiontype TEXT,
    plant_date     DATE,
    selldate       DATE,
    act_end        REAL,
    unsprd         REAL,
    rsvprd         REAL,
    rowseq         INTEGER,
    locseg         TEXT,
    sortstring     TEXT,
    description    TEXT,
    category       TEXT,
    relno          INTEGER,
    notes          TEXT,
    notes1         TEXT,
    notes2         TEXT,
    notes3         TEXT,
    spec01         TEXT,
    lockorderno    TEXT
);
INSERT INTO stock VALUES
    ('T25-0001', 'GH1', 'P100-1G-A', 'P100', 'CT', '2025-01-15', '2025-05-01',  240,  0,   0, 1, 'A', 'A-001', 'Hosta Patriot 1 gal',           'CNT', 10, 'Bench 3, north end', '', '', '', '', ''),
    ('T25-0002', 'GH1', 'P100-3G-A', 'P100', 'CT', '2024-10-02', '2025-04-15',  120,  6,  24, 2, 'A', 'A-002', 'Hosta Patriot 3 gal',           'SPR', 20, '', '', '', '', '', ''),
    ('T25-0003', 'GH1', 'P200-1G-A', 'P200', 'CT', '2025-01-20', '2025-05-10',  180,  0,  60, 3, 'B', 'B-003', 'Heuchera Palace Purple 1 gal',  'HLD', 30, '', '', '', '', '', 'SO-10452'),
    ('T25-0004', 'GH1', 'P200-QT-B', 'P200', 'CT', '2025-02-03', '2025-04-20',  300, 12,   0, 4, 'B', 'B-004', 'Heuchera Palace Purple quart',  'CNT', 40, '', 'Some leaf scorch', '', '', '', ''),
    ('T25-0005', 'GH2', 'P300-72-A', 'P300', 'PL', '2025-02-10', '2025-03-31', 1440,  0,   0, 1, 'A', 'A-001', 'Lavender Hidcote 72-cell plug', 'SPR', 10, '', '', '', '', '', ''),
    ('T25-0006', 'GH2', 'P300-1G-A', 'P300', 'CT', '2024-11-12', '2025-05-01',  210,  0,  36, 2, 'A', 'A-002', 'Lavender Hidcote 1 gal',        'SPR', 20, '', 'Pinch back in March', '', '', '', ''),
    ('T25-0007', 'GH2', 'P100-1G-A', 'P100', 'CT', '2025-01-28', '2025-05-15',   96,  8,   0, 3, 'B', 'B-003', 'Hosta Patriot 1 gal',           'CNT', 30, '', '', '', '', '', ''),
    ('T25-0008', 'GH2', 'P400-3G-A', 'P400', 'CT', '2024-06-05', '2025-04-01',   75,  0,   0, 4, 'B', 'B-004', 'Boxwood Green Velvet 3 gal',    'CNT', 40, '', '', '', '', 'Sheared twice', ''),
    ('T25-0009', 'FLD', 'P400-5G-B', 'P400', 'CT', '2023-09-14', '2025-04-01',  150,  0,   0, 1, 'C', 'C-001', 'Boxwood Green Velvet 5 gal',    'CNT', 10, '', '', 'Check irrigation line', '', '', ''),
    ('T25-0010', 'FLD', 'P400-3G-A', 'P400', 'CT', '2024-05-20', '2025-04-15',   60,  0,  20, 2, 'C', 'C-002', 'Boxwood Green Velvet 3 gal',    'SPR', 20, '', '', '', '', '', ''),
    ('T25-0011', 'FLD', 'P200-1G-A', 'P200', 'CT', '2024-09-30', '2025-05-01',   45, 45,   0, 3, 'C', 'C-003', 'Heuchera Palace Purple 1 gal',  'HLD', 30, 'Frost damage, hold for rework', '', '', 'Do not ship', '', ''),
    ('T25-0012', 'FLD', 'P300-1G-A', 'P300', 'CT', '2024-08-22', '2025-06-01',  130,  0,   0, 4, 'C', 'C-004', 'Lavender Hidcote 1 gal',        'CNT', 40, '', '', '', '', '', '');

-- Transactions uploaded by the handhelds: every column the client's INSERT can name.
CREATE TABLE ivtrxd (
    id             INTEGER PRIMARY KEY,
    trackid        TEXT,
    date           DATE,
    countedby      TEXT,
    logname        TEXT,
    origin         TEXT,
    trxcode        TEXT,
    trxtype        TEXT,
    rowseq         INTEGER,
    relno          INTEGER,
    productiontype TEXT,
    category       TEXT,
    pltno          TEXT,
    product        TEXT,
    size           TEXT,
    type           TEXT,
    grade          TEXT,
    locseg         TEXT,
    quantity       REAL,
    rsvprd         REAL,
    unsprd         REAL,
    reason         TEXT,
    source         TEXT,
    sourcem        TEXT,
    sourced        TEXT,
    selldate       DATE,
    plant_date     DATE,
    frmorderno     TEXT,
    frmsource      TEXT,
    frmproduct     TEXT,
    fromsize       TEXT,
    fromtype       TEXT,
    fromgrade      TEXT,
    fromqty        REAL,
    frmselldate    DATE,
    frmplantdate   DATE,
    notes          TEXT,
    notes1         TEXT,
    notes2         TEXT,
    notes3         TEXT,
    spec01         TEXT
);

-- The client writes dates as 'yy/MM/dd' (any one separator): store them as 'yyyy-MM-dd', reading a
-- two-digit year as MySQL does (00-69 is 20xx, 70-99 is 19xx). Other text is left as sent.
CREATE TRIGGER ivtrxd_dates AFTER INSERT ON ivtrxd
BEGIN
    UPDATE ivtrxd SET
        date = iif(date GLOB '[0-9][0-9][^0-9][0-9][0-9][^0-9][0-9][0-9]',
            iif(substr(date, 1, 2) < '70', '20', '19') || substr(date, 1, 2) || '-' || substr(date, 4, 2) || '-' || substr(date, 7, 2), date),
        selldate = iif(selldate GLOB '[0-9][0-9][^0-9][0-9][0-9][^0-9][0-9][0-9]',
            iif(substr(selldate, 1, 2) < '70', '20', '19') || substr(selldate, 1, 2) || '-' || substr(selldate, 4, 2) || '-' || substr(selldate, 7, 2), selldate),
        plant_date = iif(plant_date GLOB '[0-9][0-9][^0-9][0-9][0-9][^0-9][0-9][0-9]',
            iif(substr(plant_date, 1, 2) < '70', '20', '19') || substr(plant_date, 1, 2) || '-' || substr(plant_date, 4, 2) || '-' || substr(plant_date, 7, 2), plant_date),
        frmselldate = iif(frmselldate GLOB '[0-9][0-9][^0-9][0-9][0-9][^0-9][0-9][0-9]',
            iif(substr(frmselldate, 1, 2) < '70', '20', '19') || substr(frmselldate, 1, 2) || '-' || substr(frmselldate, 4, 2) || '-' || substr(frmselldate, 7, 2), frmselldate),
        frmplantdate = iif(frmplantdate GLOB '[0-9][0-9][^0-9][0-9][0-9][^0-9][0-9][0-9]',
            iif(substr(frmplantdate, 1, 2) < '70', '20', '19') || substr(frmplantdate, 1, 2) || '-' || substr(frmplantdate, 4, 2) || '-' || substr(frmplantdate, 7, 2), frmplantdate)
    WHERE id = NEW.id;
END;
