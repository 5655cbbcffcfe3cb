-- Schema of the ticketing web service replacement: the columns that the client reads, in its order, plus owner.
CREATE TABLE shows (id INTEGER PRIMARY KEY, dt TEXT, room INTEGER, showname TEXT, prices TEXT, tva TEXT, status TEXT, peoples TEXT, internalid TEXT, dauteur REAL, frais REAL, astpcnv REAL, capacity TEXT, owner INTEGER, dirtycount INTEGER DEFAULT 0);
CREATE TABLE rooms (id INTEGER PRIMARY KEY, name TEXT, shortname TEXT, postaladdress TEXT, owner INTEGER);
CREATE TABLE users (id INTEGER PRIMARY KEY, email TEXT, firstname TEXT, lastname TEXT, titre TEXT, nationalite TEXT, numss TEXT, numcongesspectacle TEXT, datenaissance TEXT, lieunaissance TEXT, postaladd TEXT, owner INTEGER);
CREATE TABLE reserves (id INTEGER PRIMARY KEY, showid INTEGER, date TEXT, firstname TEXT, lastname TEXT, types TEXT, printed TEXT, refunded TEXT, scanned TEXT DEFAULT '', origin TEXT, tpayd TEXT, owner INTEGER);
CREATE TABLE sc (id INTEGER PRIMARY KEY, timestamp TEXT, amount REAL, owner INTEGER);
CREATE TABLE pms (id INTEGER PRIMARY KEY, title TEXT, fixedvalue REAL, owner INTEGER);
CREATE TABLE transactions (id INTEGER PRIMARY KEY, timestamp TEXT, ht REAL, ttva REAL, tva REAL, ttc REAL, mp TEXT, spectacle TEXT, reason TEXT, owner INTEGER);
